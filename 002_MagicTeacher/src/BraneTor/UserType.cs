namespace BraneTor
{
    /// <summary>
    /// The account kind sent as app_user_flag.
    /// </summary>
    public enum UserType
    {
        utCommon = 0,
        utVIP = 1,
        utTest = 2,
        utBusiness = 3
    }
}
