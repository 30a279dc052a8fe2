// Stand-in for the Qiniu cloud storage SDK, which is not served here: a small working replacement
// that keeps the "bucket" in a local folder (setting QINIU_LOCAL_ROOT, default <temp>/QiniuLocal),
// with the types and members UploadManage uses.
using System.IO;
using System.Security.Cryptography;
using Qiniu.Http;
using Qiniu.RS;
using Qiniu.RS.URL;
using Qiniu.Util;

namespace Qiniu.Storage
{
    /// <summary>
    /// What Stat tells of a stored file. (Not named FileInfo: UploadManage also imports
    /// System.IO.)
    /// </summary>
    public class StatInfo
    {
        public string Hash { get; set; }

        public long Fsize { get; set; }

        public string MimeType { get; set; }

        /// <summary>
        /// 0 is standard storage, the only kind the local store has.
        /// </summary>
        public int FileType { get; set; }
    }

    public class StatResult : HttpResult
    {
        public StatResult(int code, string text, StatInfo result)
            : base(code, text)
        {
            Result = result;
        }

        public StatInfo Result { get; private set; }
    }

    public class BucketManager
    {
        private readonly Mac m_Mac;
        private readonly Config m_Config;

        public BucketManager(Mac mac, Config config)
        {
            m_Mac = mac;
            m_Config = config;
        }

        /// <summary>
        /// Removes the stored file: 200, or 612 when the key holds nothing. A key naming no file
        /// in the bucket is refused (400).
        /// </summary>
        public HttpResult Delete(string bucket, string key)
        {
            string sError;
            string sPath = LocalStore.GetPath(bucket, key, out sError);
            if (sPath == null)
            {
                return new HttpResult((int)HttpCode.BAD_REQUEST, sError);
            }
            if (!File.Exists(sPath))
            {
                return new HttpResult((int)HttpCode.FILE_NOT_EXIST, "no such file or directory");
            }
            File.Delete(sPath);
            return new HttpResult((int)HttpCode.OK, "");
        }

        /// <summary>
        /// Reads the stored file's size, hash and type: 200, or 612 when the key holds
        /// nothing (Result is then null).
        /// </summary>
        public StatResult Stat(string bucket, string key)
        {
            string sError;
            string sPath = LocalStore.GetPath(bucket, key, out sError);
            if (sPath == null)
            {
                return new StatResult((int)HttpCode.BAD_REQUEST, sError, null);
            }
            if (!File.Exists(sPath))
            {
                return new StatResult((int)HttpCode.FILE_NOT_EXIST, "no such file or directory", null);
            }
            System.IO.FileInfo oFile = new System.IO.FileInfo(sPath);
            StatInfo oInfo = new StatInfo();
            oInfo.Hash = Hash(sPath);
            oInfo.Fsize = oFile.Length;
            oInfo.MimeType = MimeType(sPath);
            return new StatResult((int)HttpCode.OK, "", oInfo);
        }

        /// <summary>
        /// URL-safe Base64 of the file's SHA-1.
        /// </summary>
        internal static string Hash(string sPath)
        {
            using (SHA1 oSha1 = SHA1.Create())
            using (FileStream oStream = File.OpenRead(sPath))
            {
                return Base64.UrlSafeEncode(oSha1.ComputeHash(oStream));
            }
        }

        private static string MimeType(string sPath)
        {
            switch (Path.GetExtension(sPath).ToLowerInvariant())
            {
                case ".mp4": return "video/mp4";
                case ".avi": return "video/x-msvideo";
                case ".wmv": return "video/x-ms-wmv";
                case ".ppt": return "application/vnd.ms-powerpoint";
                case ".pptx": return "application/vnd.openxmlformats-officedocument.presentationml.presentation";
                case ".jpg": return "image/jpeg";
                case ".png": return "image/png";
                case ".pdf": return "application/pdf";
                default: return "application/octet-stream";
            }
        }
    }

    public class DownloadManager
    {
        /// <summary>
        /// The unsigned public link of a key: domain + "/" + key.
        /// </summary>
        public static string CreatePublishUrl(string domain, string fileName)
        {
            return PublicUrl.Create(domain, fileName);
        }
    }
}
