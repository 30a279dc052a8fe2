namespace Download
{
    /// <summary>
    /// State of one HttpConnect. The names are handed to DownloadEnd callbacks as text.
    /// </summary>
    public enum HttpConnectState
    {
        Downloading,
        Success,
        Error,
        Stopped,
        NotFound
    }
}
