/*
 * Keeps an offset between the local clock and a network clock so callers can read corrected time.
 * GetTimeDifference fetches an HTTP Date header through GetNetDateTime and stores network time
 * minus local time in a static field. GetNowTime adds that offset to DateTime.Now. Until
 * GetTimeDifference has run, the offset is the default zero, so GetNowTime returns plain local
 * time.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;

namespace BraneTor
{
    class NetTimeCtr
    {
        private static TimeSpan s_TimeDifference;
        public static TimeSpan timeDifference
        {
            get { return s_TimeDifference; }
        }

        /// <summary>
        /// 获取当前本地时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetNowTime()
        {
            // Example: with a stored offset of +5 s, a local clock reading 10:00:00 yields
            // 10:00:05.
            return DateTime.Now.Add(timeDifference);
        }

        /// <summary>
        /// 获取本地和网络时间时间差
        /// </summary>
        public static void GetTimeDifference()
        {
            // When the request fails, GetNetDateTime returns the local time as a string, so the
            // offset comes out close to zero.
            s_TimeDifference = Convert.ToDateTime(GetNetDateTime()).Subtract(DateTime.Now);
        }

        /// <summary>
        /// 获取当前网络时间
        /// </summary>
        /// <returns></returns>
        public static string GetNetDateTime()
        {
            WebRequest request = null;
            WebResponse response = null;
            WebHeaderCollection headerCollection = null;
            string datetime = string.Empty;
            try
            {
                // 设置 MAGICTEACHER_TIME_SERVER 时从它读取网络时间（例如本机测试服务器）
                string sTimeUrl = Environment.GetEnvironmentVariable("MAGICTEACHER_TIME_SERVER");
                // Falls back to a fixed public site when the environment variable is unset or
                // empty. Only the response headers are read, never the body.
                request = WebRequest.Create(string.IsNullOrEmpty(sTimeUrl) ? "https://www.baidu.com" : sTimeUrl);
                // Request timeout in milliseconds.
                request.Timeout = 3000;
                request.Credentials = CredentialCache.DefaultCredentials;
                response = request.GetResponse();
                headerCollection = response.Headers;
                foreach (var h in headerCollection.AllKeys)
                {
                    // The header name is matched exactly. If the response has no Date header, the
                    // empty string set above is returned.
                    if (h == "Date")
                    {
                        datetime = headerCollection[h];
                    }
                }
                return datetime;
            }
            catch (Exception)
            {
                // Any failure, including a timeout, returns the local clock formatted with the
                // current culture, which Convert.ToDateTime can parse back.
                return DateTime.Now.ToString();
            }
            finally
            {
                // finally runs after the return value is chosen, so the request and response are
                // released on both the success path and the failure path.
                if (request != null)
                { request.Abort(); }
                if (response != null)
                { response.Close(); }
                if (headerCollection != null)
                { headerCollection.Clear(); }
            }
        }
    }
}
