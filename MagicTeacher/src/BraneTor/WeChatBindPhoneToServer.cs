/*
 * Binds a phone number to a WeChat account and continues the login when the server accepts.
 * BindPhonePost sends the user's id, phone, password and device id to the bindPhone path of
 * m_UserMsgToServer.url. ServerRes gets the parsed reply and acts only on type bindPhoneRes. A
 * data.result of "true" requests the user info through GetUserInfoPost; any other value shows the
 * already-bound message for 3 seconds.
 */
using LitJson;

namespace BraneTor
{
    /// <summary>
    /// 微信账户绑定手机号
    /// </summary>
    public class WeChatBindPhoneToServer
    {
        private UserMsgToServer m_UserMsgToServer;

        public WeChatBindPhoneToServer(UserMsgToServer oUserMsgToServer)
        {
            m_UserMsgToServer = oUserMsgToServer;
        }

        /// <summary>
        /// 发起绑定手机号
        /// </summary>
        public void BindPhonePost(UserInfo oUserInfo)
        {
            string sType = "bindPhone";
            JsonData jd = new JsonData();
            jd["type"] = sType;
            jd["data"] = new JsonData();
            jd["data"]["userId"] = oUserInfo.appUserID;
            jd["data"]["phoneNum"] = oUserInfo.phoneNum;
            jd["data"]["pass"] = oUserInfo.password;
            jd["data"]["deviceId"] = oUserInfo.deviceID;
            // The type string is both the form field name and the last part of the URL.
            string sSendMsg = sType + "=" + jd.ToJson();
            m_UserMsgToServer.PostMsgToServer(m_UserMsgToServer.url + sType, sSendMsg);
        }

        /// <summary>
        /// 服务器反馈：绑定成功后继续登录
        /// </summary>
        public void ServerRes(JsonData oJd)
        {
            if (JsonHelpTool.GetJsonDataStringKey(oJd, "type") == "bindPhoneRes")
            {
                if (oJd["data"]["result"].ToString() == "true")
                {
                    m_UserMsgToServer.GetUserInfoPost();
                }
                else
                {
                    PromptingUser.Instance.ShowImageLine("该手机号已经绑定其他账号", 3f);
                }
            }
        }
    }
}
