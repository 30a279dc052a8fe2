using System;

/// <summary>
/// Unix time stamps (seconds) for request signatures and expiry checks.
/// </summary>
public static class TimeStampCtrl
{
    private static readonly DateTime s_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long GetCurSystemTimeStamp()
    {
        return (long)(DateTime.UtcNow - s_Epoch).TotalSeconds;
    }

    /// <summary>
    /// True while dtEnd is still to come.
    /// </summary>
    public static bool CompareEfficacySystemTime(DateTime dtEnd)
    {
        return dtEnd > DateTime.Now;
    }
}
