/*
 * Models for a demo login exchange with the textbook platform. DemoResultModel maps the JSON
 * reply's msg, state and result fields through Newtonsoft.Json attributes, and DemoLoginModel
 * holds its code, ticket and userid. DemoLoginEventArgs carries that login data to event handlers.
 */
namespace MagicTeacher.PepSDK
{
    /// <summary>
    /// 演示登录事件参数
    /// </summary>
    public class DemoLoginEventArgs : System.EventArgs
    {
        public DemoLoginModel LoginData { get; set; }
    }

    /// <summary>
    /// 演示登录事件请求模型
    /// </summary>
    public class DemoResultModel
    {
        /// <summary>
        /// The attribute string, not the property name, fixes the JSON key. Renaming the property
        /// leaves the mapping as it is.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("msg")]
        public string Message { get; set; }
        [Newtonsoft.Json.JsonProperty("state")]
        public string State { get; set; }
        [Newtonsoft.Json.JsonProperty("result")]
        public DemoLoginModel LoginData { get; set; }
    }

    /// <summary>
    /// 演示登录数据
    /// </summary>
    public class DemoLoginModel
    {
        /// <summary>
        /// 授权码
        /// </summary>
        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }
        /// <summary>
        /// 登录ticket
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ticket")]
        public string Ticket { get; set; }
        /// <summary>
        /// 用户Id
        /// </summary>
        [Newtonsoft.Json.JsonProperty("userid")]
        public string UserId { get; set; }
    }
}
