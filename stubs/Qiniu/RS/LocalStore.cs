// Stand-in for the Qiniu cloud storage SDK, which is not served here: a small working replacement
// that keeps the "bucket" in a local folder (setting QINIU_LOCAL_ROOT, default <temp>/QiniuLocal),
// with the types and members UploadManage uses.
using System;
using System.IO;

namespace Qiniu.RS
{
    /// <summary>
    /// Where a bucket's files live: <root>/<bucket>/<key>, each "/" of the key a sub-folder.
    /// </summary>
    internal static class LocalStore
    {
        public const string RootSetting = "QINIU_LOCAL_ROOT";

        public static string Root
        {
            get
            {
                string sRoot = Environment.GetEnvironmentVariable(RootSetting);
                return string.IsNullOrEmpty(sRoot) ? Path.Combine(Path.GetTempPath(), "QiniuLocal") : sRoot;
            }
        }

        /// <summary>
        /// The file path of bucket/key, or null with sError set when either names no place inside
        /// the bucket's folder (empty, absolute, "." or ".." or empty segments, or
        /// characters a file name cannot hold).
        /// </summary>
        public static string GetPath(string sBucket, string sKey, out string sError)
        {
            sError = null;
            if (!IsSegment(sBucket))
            {
                sError = "invalid bucket name";
                return null;
            }
            if (string.IsNullOrEmpty(sKey))
            {
                sError = "invalid key";
                return null;
            }
            string sPath = Path.Combine(Root, sBucket);
            foreach (string sSegment in sKey.Split('/'))
            {
                if (!IsSegment(sSegment))
                {
                    sError = "invalid key";
                    return null;
                }
                sPath = Path.Combine(sPath, sSegment);
            }
            return sPath;
        }

        private static bool IsSegment(string sName)
        {
            return !string.IsNullOrEmpty(sName) && sName != "." && sName != ".."
                && sName.IndexOf('\\') < 0 && sName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }
}
