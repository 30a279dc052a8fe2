/*
 * Builds the SDK upload settings. The static constructor fills one shared Zone with fixed hosts.
 * Each instance then copies that zone into a Config with HTTPS, CDN upload hosts and 128 KB
 * chunks, and callers read it through GetConfig.
 */
using Qiniu.Storage;
using Qiniu.RSF;
using Qiniu.Util;

namespace UploadManage
{
    class QiniuConfigs
    {
        /// <summary>
        /// Shared by every instance. It is assigned once, in the static constructor.
        /// </summary>
        public static Zone oTls1SouthZone;

        Config m_Config = new Config();
        public QiniuConfigs()
        {
             // The static constructor runs before the first instance is built, so SetConfig
             // already sees a filled oTls1SouthZone.
             SetConfig();
        }

        //http://developer.qiniu.com/kodo/sdk/1238/c-sharp#upload
        private void SetConfig()
        {
            m_Config.UseHttps = true; //如果需要使用https请求
            m_Config.Zone = oTls1SouthZone;
            m_Config.UseCdnDomains = true;
            // Resumable uploads send the file in pieces of this size.
            m_Config.ChunkSize = ChunkUnit.U128K;
        }
        public Config GetConfig()
        {
            return m_Config;
        }

        static QiniuConfigs()
        {
            Zone typeSouth = new Zone();
            typeSouth.RsHost = "rs-z2.qbox.me";
            typeSouth.RsfHost = "rsf-z2.qbox.me";
            typeSouth.ApiHost = "api-z2.qiniu.com";
            typeSouth.IovipHost = "iovip-z2.qbox.me";
            typeSouth.SrcUpHosts = new string[] { "upload-gzh.qiniup.com" };
            typeSouth.CdnUpHosts = new string[] { "upload-gzh.qiniup.com" };

            oTls1SouthZone = typeSouth;
        }
    }
}
