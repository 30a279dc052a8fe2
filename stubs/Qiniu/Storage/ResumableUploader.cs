// Stand-in for the Qiniu cloud storage SDK, which is not served here: a small working replacement
// that keeps the "bucket" in a local folder (setting QINIU_LOCAL_ROOT, default <temp>/QiniuLocal),
// with the types and members UploadManage uses.
using System;
using System.IO;
using System.Text;
using Qiniu.Http;
using Qiniu.RS;
using Qiniu.Util;

namespace Qiniu.Storage
{
    public delegate void UploadProgressHandler(long uploadedBytes, long totalBytes);

    public class PutExtra
    {
        /// <summary>
        /// Kept only: the local store writes each upload in one pass, so there is nothing to
        /// resume and no record file is written.
        /// </summary>
        public string ResumeRecordFile { get; set; }

        public UploadProgressHandler ProgressHandler { get; set; }
    }

    public class ResumeHelper
    {
        /// <summary>
        /// "QiniuRU_" + MD5 (hex) of the local file path and the key.
        /// </summary>
        public static string GetDefaultRecordKey(string localFile, string key)
        {
            using (System.Security.Cryptography.MD5 oMd5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] oHash = oMd5.ComputeHash(Encoding.UTF8.GetBytes(localFile + key));
                return "QiniuRU_" + BitConverter.ToString(oHash).Replace("-", "").ToLowerInvariant();
            }
        }
    }

    public class ResumableUploader
    {
        private readonly Config m_Config;

        public ResumableUploader(Config config)
        {
            m_Config = config;
        }

        /// <summary>
        /// Stores the stream under key in the token's bucket, reading it to the end in chunks of
        /// Config.ChunkSize and reporting progress after each chunk. A token scoped to
        /// "bucket:key" replaces what the key holds; a bucket-only token refuses an existing key
        /// (614). A token that is malformed or scoped to another key is refused (401), a
        /// key that names no file in the bucket too (400). The stream is closed in every case.
        /// </summary>
        public HttpResult UploadStream(Stream stream, string key, string upToken, PutExtra putExtra)
        {
            try
            {
                string sError;
                PutPolicy oPolicy = ReadToken(upToken, out sError);
                if (oPolicy == null)
                {
                    return new HttpResult((int)HttpCode.AUTHENTICATION_FAILED, sError);
                }
                string sBucket = oPolicy.Scope;
                int nColon = sBucket.IndexOf(':');
                bool bReplace = nColon >= 0;
                if (bReplace)
                {
                    if (sBucket.Substring(nColon + 1) != key)
                    {
                        return new HttpResult((int)HttpCode.AUTHENTICATION_FAILED, "key doesn't match with scope");
                    }
                    sBucket = sBucket.Substring(0, nColon);
                }
                string sPath = LocalStore.GetPath(sBucket, key, out sError);
                if (sPath == null)
                {
                    return new HttpResult((int)HttpCode.BAD_REQUEST, sError);
                }
                if (!bReplace && File.Exists(sPath))
                {
                    return new HttpResult((int)HttpCode.FILE_EXISTS, "file exists");
                }
                Directory.CreateDirectory(Path.GetDirectoryName(sPath));
                string sTempPath = sPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
                long lTotal = stream.CanSeek ? stream.Length - stream.Position : -1;
                long lDone = 0;
                byte[] oBuffer = new byte[(int)m_Config.ChunkSize * 128 * 1024];
                UploadProgressHandler oProgress = putExtra != null ? putExtra.ProgressHandler : null;
                using (FileStream oFile = File.Create(sTempPath))
                {
                    int nRead;
                    while ((nRead = ReadChunk(stream, oBuffer)) > 0)
                    {
                        oFile.Write(oBuffer, 0, nRead);
                        lDone += nRead;
                        oProgress?.Invoke(lDone, lTotal);
                    }
                }
                if (lDone == 0)
                {
                    oProgress?.Invoke(0, lTotal);
                }
                if (File.Exists(sPath))
                {
                    File.Delete(sPath);
                }
                File.Move(sTempPath, sPath);
                return new HttpResult((int)HttpCode.OK, "{\"hash\":\"" + BucketManager.Hash(sPath) + "\",\"key\":\"" + key.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}");
            }
            finally
            {
                stream.Close();
            }
        }

        private static int ReadChunk(Stream oStream, byte[] oBuffer)
        {
            int nTotal = 0;
            int nRead;
            while (nTotal < oBuffer.Length && (nRead = oStream.Read(oBuffer, nTotal, oBuffer.Length - nTotal)) > 0)
            {
                nTotal += nRead;
            }
            return nTotal;
        }

        /// <summary>
        /// The policy of an "AccessKey:Sign:EncodedPolicy" token, or null with sError set.
        /// </summary>
        private static PutPolicy ReadToken(string sToken, out string sError)
        {
            sError = "invalid token";
            string[] sParts = (sToken ?? "").Split(':');
            if (sParts.Length != 3 || sParts[0].Length == 0)
            {
                return null;
            }
            PutPolicy oPolicy;
            try
            {
                oPolicy = PutPolicy.FromJsonString(Encoding.UTF8.GetString(Base64.UrlSafeDecode(sParts[2])));
            }
            catch (Exception)
            {
                return null;
            }
            if (string.IsNullOrEmpty(oPolicy.Scope))
            {
                return null;
            }
            sError = null;
            return oPolicy;
        }
    }
}
