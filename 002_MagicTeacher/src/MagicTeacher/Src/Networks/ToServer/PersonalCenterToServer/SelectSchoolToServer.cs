namespace MagicTeacher.Src.Networks.ToServer.PersonalCenterToServer
{
    /// <summary>
    /// Holds only an empty constructor and does not implement IClientPost.
    /// </summary>
    class SelectSchoolToServer
    {
        public SelectSchoolToServer()
        {
        }
    }
}
