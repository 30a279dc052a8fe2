/*
 * Holds proxy connection settings in static properties that anyone can read but only ReadConfig
 * sets. ReadConfig parses a JSON reply and fills the settings when its code is "0". IsProxyModel
 * decides proxy mode from whether a Proxy.m file exists in the Unity persistent data folder.
 * isReady records that both an IP and a port have been received.
 */
namespace Download
{
    public static class HttpConfig
    {
        /// <summary>
        /// 代理服务器IP
        /// </summary>
        public static string proxyIp { get; private set; }

        /// <summary>
        /// 代理端口
        /// </summary>
        public static string proxyProt { get; private set; }

        /// <summary>
        /// 用户名称
        /// </summary>
        public static string userName { get; private set; }

        /// <summary>
        /// 密码
        /// </summary>
        public static string password { get; private set; }

        /// <summary>
        /// 是否设置完了连接信息
        /// </summary>
        public static bool isReady { get; private set; }

        /// <summary>
        /// 是否是代理模式
        /// </summary>
        /// <returns></returns>
        public static bool IsProxyModel()
        {
            // The file name is joined with a backslash, which is a Windows path separator.
            return FileHelper.FileExists(BraneTor.EnvironmentPath.persistentDataPathUnity + "\\Proxy.m");
        }

        /// <summary>
        /// 读取设置
        /// </summary>
        /// <param name="sMsg"></param>
        /// <returns></returns>
        public static bool ReadConfig(string sMsg)
        {
            // A null or empty message parses nothing and just returns the current isReady.
            if (!string.IsNullOrEmpty(sMsg))
            {
                LitJson.JsonData oJD = null;
                string sAll = sMsg;
                try
                {
                    oJD = LitJson.JsonMapper.ToObject(sAll);
                }
                catch (System.Exception err)
                {
                    oJD = null;
                }

                if (oJD == null)
                {
                    return false;
                }

                // Code "0" copies all four fields. Any other code leaves the earlier values in
                // place.
                if (oJD["code"].ToString() == "0")
                {
                    proxyIp = oJD["data"]["proxyIp"].ToString();
                    proxyProt = oJD["data"]["proxyPort"].ToString();
                    userName = oJD["data"]["userName"].ToString();
                    password = oJD["data"]["password"].ToString();
                   
                    // isReady is set only to true, never back to false. Once a reply with an IP
                    // and port has arrived, a later reply without them still returns true.
                    if(!string.IsNullOrEmpty(proxyIp) && !string.IsNullOrEmpty(proxyProt))
                    {
                        isReady = true;
                    }
                }
            }

            return isReady;
        }


    } //HttpConfig
}
