namespace MagicTeacher.MyResources
{
    /// <summary>
    /// Kind of a resource: GetElementType maps a file extension to it, GetResourcesType maps the
    /// server's type code to it (1 video, 2 PPT).
    /// </summary>
    public enum MyResourcesElementType
    {
        None,
        Microlecture,
        CompanionPPT
    }

    /// <summary>
    /// Type code sent with an upload picked through GetUploadInfoByDialog; 2 is the document (PPT) code.
    /// </summary>
    public enum MyResourcesType
    {
        docComponent = 2
    }

    /// <summary>
    /// Open flag sent with an upload; "2" is what every upload sends.
    /// </summary>
    public enum ResIsOpen
    {
        yes = 2
    }

    /// <summary>
    /// Result keys of Uploader.UploadFile: 1 holds the URL, 2 the rejection text.
    /// </summary>
    class HttpUploader
    {
        public enum RetCode
        {
            Success = 1,
            Fail = 2
        }
    }
}
