/*
 * Removes one object by key from the bucket named in QiniuEnv. The request is signed with that key
 * pair, and the method returns true only for an HTTP 200 result.
 */
using System;
using Qiniu.Http;
using Qiniu.RS;
using Qiniu.Storage;
using Qiniu.Util;

namespace UploadManage
{
    class QiniuDelete
    {
        private string m_Bucket;
        private string m_Key;
        /// <summary>
        /// A fresh QiniuEnv per instance, so the keys and bucket are always the fixed constructor
        /// values.
        /// </summary>
        QiniuEnv m_QiniuParam = new QiniuEnv();
        QiniuConfigs m_QiniuConfig = new QiniuConfigs();

        /// <summary>
        /// Expects a bare object key. Uploader.DeleteFile strips the link prefix before calling.
        /// This uses a new default Config with no zone set, not the shared QiniuConfigs settings.
        /// </summary>
        public bool DeleteFile(string sFileURL)
        {
            Config config = new Config();

            Mac mac = new Mac(m_QiniuParam.AccessKey, m_QiniuParam.SecretKey);
            BucketManager bucket = new BucketManager(mac, config);
            m_Bucket = m_QiniuParam.Bucket;

            // Kept in a field that is overwritten on every call.
            m_Key = sFileURL;
            HttpResult delResult = bucket.Delete(m_Bucket, m_Key);
            Console.WriteLine("delete error: " + delResult.ToString());
            // Any status other than 200 returns false, and the result is written to the console on
            // both paths.
            if (delResult.Code != (int)HttpCode.OK) //200 是清理成功
            {
                Console.WriteLine("delete error: " + delResult.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works the same as DeleteFile, but takes the key as url and sets the North zone.
        /// </summary>
        public bool TestDel(string url)
        {
            Config config = new Config();
            config.Zone = Zone.ZONE_CN_North;
            Mac mac = new Mac(m_QiniuParam.AccessKey, m_QiniuParam.SecretKey);
            BucketManager bucket = new BucketManager(mac, config);
            m_Bucket = m_QiniuParam.Bucket;

            HttpResult delResult = bucket.Delete(m_Bucket, url);
            Console.WriteLine("delete error: " + delResult.ToString());
            if (delResult.Code != (int)HttpCode.OK)
            {
                Console.WriteLine("delete error: " + delResult.ToString());
                return false;
            }
            return true;
        }
    }
}
