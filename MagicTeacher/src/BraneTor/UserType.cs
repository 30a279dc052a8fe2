namespace BraneTor
{
    /// <summary>
    /// The account kind sent as app_user_flag.
    /// </summary>
    public enum UserType
    {
        utCommon = 0,
        utVIP = 1,
        utBusiness = 3
    }
}
