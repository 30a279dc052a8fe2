namespace Download
{
    /// <summary>
    /// Called when a download has ended, with the saved path or the downloaded text.
    /// </summary>
    public delegate void DownloadEnd(string sMsg);

    /// <summary>
    /// What a download brings: text kept in memory, or a data file, video or image saved to disk.
    /// </summary>
    public enum DownloadType
    {
        Str,
        DataFile,
        Video,
        Img
    }
}

namespace MagicTeacher
{
    public enum DownloadState
    {
        Ready,
        Downloading,
        Finished
    }

    /// <summary>
    /// The kind of resource a download belongs to.
    /// </summary>
    public enum DownloadResType
    {
        ARCourseware,
        Microlecture,
        PPT,
        MyResources,
        CombinedWare,
        Video,
        PDF
    }
}
