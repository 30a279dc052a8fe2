/*
 * Holds the client id and the two server addresses used for the textbook platform, as fixed
 * assembly-internal values.
 */
namespace MagicTeacher.PepSDK
{
    /// <summary>
    /// 数字教材平台常量
    /// </summary>
    internal class AppConstants
    {
        internal static readonly string CLIENT_ID = "YOUR_CLIENT_ID";
        internal static readonly string SERVER_URL = "https://textbook-platform.example/jxw-sdk-web/saas";
        internal static readonly string LOGIN_URL = "https://textbook-platform.example/jxw-sdk-access-demo/LoginServlet";
    }
}
