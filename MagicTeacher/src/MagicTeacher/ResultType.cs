namespace MagicTeacher
{
    /// <summary>
    /// Kinds of search hits; keys of SearchResultBean.result.
    /// </summary>
    public enum ResultType
    {
        Courseware,
        Microlecture,
        MyResource,
        PPT
    }

    public delegate void SearchToServerDelegate(string sContent);
}
