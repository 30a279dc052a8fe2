// Stand-in for the Qiniu cloud storage SDK, which is not served here: a small working replacement
// that keeps the "bucket" in a local folder (setting QINIU_LOCAL_ROOT, default <temp>/QiniuLocal),
// with the types and members UploadManage uses.

namespace Qiniu.Storage
{
    /// <summary>
    /// Chunk size of a resumable upload, in units of 128 KB.
    /// </summary>
    public enum ChunkUnit
    {
        U128K = 1,
        U256K = 2,
        U512K = 4,
        U1024K = 8,
        U2048K = 16,
        U4096K = 32
    }

    /// <summary>
    /// The hosts of a storage region. The local store reaches no host, so they are only kept.
    /// </summary>
    public class Zone
    {
        public static readonly Zone ZONE_CN_North = new Zone();

        public string RsHost { get; set; }

        public string RsfHost { get; set; }

        public string ApiHost { get; set; }

        public string IovipHost { get; set; }

        public string[] SrcUpHosts { get; set; }

        public string[] CdnUpHosts { get; set; }
    }

    public class Config
    {
        public Config()
        {
            ChunkSize = ChunkUnit.U2048K;
        }

        public Zone Zone { get; set; }

        public bool UseHttps { get; set; }

        public bool UseCdnDomains { get; set; }

        public ChunkUnit ChunkSize { get; set; }
    }
}
