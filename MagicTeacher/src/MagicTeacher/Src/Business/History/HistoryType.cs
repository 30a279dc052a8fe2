namespace MagicTeacher.Src.Business.History
{
    /// <summary>
    /// The history lists; the names are the keys of the history files and of the server's reply.
    /// </summary>
    public enum HistoryType
    {
        course,
        microCourse,
        ppt,
        userResources
    }
}
