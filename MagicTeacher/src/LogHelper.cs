using System;
using System.IO;

/// <summary>
/// The program's log: one line a message, to the console and to MagicTeacher.log in the temp folder.
/// </summary>
public static class LogHelper
{
    private static readonly object s_Lock = new object();

    private static void Write(string sLevel, object oMsg)
    {
        string sLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + sLevel + "] " + oMsg;
        Console.WriteLine(sLine);
        lock (s_Lock)
        {
            try
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "MagicTeacher.log"), sLine + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }
    }

    public static void Log(object oMsg)
    {
        Write("info", oMsg);
    }

    public static void LogWarning(object oMsg)
    {
        Write("warning", oMsg);
    }

    public static void LogError(object oMsg)
    {
        Write("error", oMsg);
    }
}
