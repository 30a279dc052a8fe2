/*
 * Builds and sends the phone and WeChat account requests (check, register, forgetPass, phone
 * login, WeChat check/login) and reacts to their responses. Responses arrive by two paths. The
 * signed phone login is sent with this object as receiver, so its reply comes to ClientPostResult.
 * The other requests go through UserMsgToServer, which parses their replies and passes each one to
 * ServerRes. ServerRes gives every reply to all handlers, and each handler acts only on its own
 * "type". m_CheckUserSource is set when a check is sent and read when the check reply arrives, so
 * it changes what that reply does.
 */
using System;
namespace BraneTor
{
    /// <summary>
    /// 客户端到服务器的信息类
    /// </summary>
    public class UserLogonToServer : IClientPost
    {
        /// <summary>
        /// 登录到服务器
        /// </summary>
        public delegate void LoginFailed();
        public event LoginFailed OnLoginFailedEvent;
        public delegate void ForgetPassResult(string sNumber);
        public event ForgetPassResult OnForgetPassRes;

        /// <summary>
        /// Source tag recorded by the last check request. It stays in effect until the next check
        /// overwrites it.
        /// </summary>
        private string m_CheckUserSource { get; set; }

        /// <summary>
        /// Returns false only for the exact tag "InputPhone"; null, empty or any other tag gives
        /// true. For example, CheckAppUserPost sets "", so an existing account goes straight on to
        /// login.
        /// </summary>
        private bool CheckUserSource()
        {
            if(string.IsNullOrEmpty(m_CheckUserSource))
            {
                return true;
            }

            if(m_CheckUserSource.Equals("InputPhone"))
            {
                return false;
            }

            return true;
        }

        private void CheckAppUserRes(LitJson.JsonData jd)
        {
            if (jd["type"].ToString() == "checkAppUserRes")
            {
                // Compares the exact strings "False" and "True"; any other result value shows
                // nothing. With source "InputPhone", a "False" result shows no prompt at all.
                if (jd["data"]["result"].ToString() == "False" && CheckUserSource())
                {
                    PromptingUser.Instance.ShowImageFrame("账号还没有注册！");
                }
                if (jd["data"]["result"].ToString() == "True")
                {
                    // An existing account leads to login in the normal flow. In the "InputPhone"
                    // flow it leads only to a prompt telling the user to log in.
                    if(CheckUserSource())
                    {
                        LoginInByPhonePost(m_UserMsgToServer.userInfo);
                    }
                    else
                    {
                        PromptingUser.Instance.ShowImageFrame("账号已经注册，请登录！");
                    }
                }
            }
        }
        private void LoginAppUserRes(LitJson.JsonData jd)
        {
            // When the test-server flag is set, every reply is ignored here: no error prompt and
            // no user-info fetch.
            if (ChangeToServerUrl.isForTestServer)
                return;
            if (jd["type"].ToString() == "LoginAppUserRes")
            {
                if (jd["data"]["result"].ToString() == "False")
                {
                    PromptingUser.Instance.ShowImageLine("账号或者密码错误", 3f);
                    PromptingUser.Instance.ShowImageFrame("账号或者密码错误");
                }
                if (jd["data"]["result"].ToString() == "True")
                {
                    m_UserMsgToServer.GetUserInfoPost();
                }
            }
        }
        private void LoginInByPhoneRes(LitJson.JsonData jd)
        {
            bool bLogin = false;
            // bLogin stays false for any other type, for codes 3 and 4, and for unknown codes, so
            // the failure event below fires in each of those cases.
            if (jd["type"].ToString() == "loginInByPhoneV2")
            {
                string sCode = jd["code"].ToString();
                LogHelper.Log(jd["code"].ToString());
                if (sCode.Equals("0"))
                {
                    // The static fields are written before user info is requested, so from here on
                    // UserInfo.appUserID, isPaid and isBindPepOrder return the server's values.
                    string sUserId = jd["data"]["userId"].ToString();
                    UserData.UserStaticData.isPaid = jd["data"]["isPaid"].ToString().Equals("1");
                    UserData.UserStaticData.isBindPepOrder = jd["data"]["isBindPepOrder"].ToString().Equals("1");
                    UserData.UserStaticData.userId = sUserId;

                    m_UserMsgToServer.GetUserInfoPost();
                    // The stored token is sent back with the next LoginInByPhonePost through
                    // DeviceTokenCtr.GetToken.
                    DeviceTokenCtr.SetToken(jd["data"]["token"].ToString());
                    bLogin = true;
                }
                else if (sCode.Equals("3"))
                {
                    PromptingUser.Instance.ShowImageLine("账号或者密码错误", 3f);
                    PromptingUser.Instance.ShowImageFrame("账号或者密码错误");
                }
                else if (sCode.Equals("4"))
                {
                    // Code 4 shows only the timed line prompt, not the frame prompt used for code
                    // 3.
                    PromptingUser.Instance.ShowImageLine("最多可登录3台设备，请移除多余设备", 3f);
                }
            }

            if (!bLogin && null != OnLoginFailedEvent)
            {
                OnLoginFailedEvent();
            }
        }

        private void RegisterAppUserRes(LitJson.JsonData jd)
        {
            // This reply is matched in lowercase ("true"/"false"), unlike the check and login
            // replies above.
            if (jd["type"].ToString() == "registerRes")
            {
                if (jd["data"]["result"].ToString() == "false")
                    PromptingUser.Instance.ShowImageFrame("账号已经注册");
                if (jd["data"]["result"].ToString() == "true")
                {
                    PromptingUser.Instance.ShowImageLine("注册成功！", 3f);
                    // After a successful registration, login starts at once with the same phone
                    // number and password held in userInfo.
                    LoginInByPhonePost(m_UserMsgToServer.userInfo);
                }
            }
        }

        private void ForgetPassRes(LitJson.JsonData jd)
        {
            if (jd["type"].ToString() == "forgetPassRes")
            {
                if (jd["data"]["result"].ToString() == "false")
                {
                    LogHelper.LogError("forgetPassRes" + jd["data"]["result"].ToString());
                    PromptingUser.Instance.ShowImageLine("请求失败，稍后重试", 3f);
                }
                if (jd["data"]["result"].ToString() == "true")
                {
                    // Subscribers receive the phone number of the current userInfo, not a value
                    // from the reply.
                    if (null != OnForgetPassRes)
                        OnForgetPassRes(m_UserMsgToServer.userInfo.phoneNum);
                }
            }
        }

        private void CheckWeChatRes(LitJson.JsonData jd)
        {
            if (jd["type"].ToString() == "checkWeChatRes")
            {
                // Any checkWeChatRes reply, whatever its content, triggers a WeChat "login" post
                // with the stored userInfo.
                WeChatLogon(m_UserMsgToServer.userInfo, "login");
            }
        }
        /// <summary>
        /// 客户端到服务器得信息
        /// </summary>
        /// <param name="userInfo"></param>
        private void UserMsgPost(UserInfo userInfo, string s_Type)
        {
            // The type doubles as the URL suffix and the form key. For example, s_Type "check"
            // posts to url + "check" with the body "check={...json...}".
            string sendUrl = m_UserMsgToServer.url + s_Type;
            LogHelper.Log(sendUrl);
            LitJson.JsonData jdFirst = new LitJson.JsonData();
            jdFirst["type"] = s_Type;
            jdFirst["data"] = new LitJson.JsonData();
            jdFirst["data"]["phoneNum"] = userInfo.phoneNum;
            jdFirst["data"]["deviceId"] = userInfo.deviceID;
            jdFirst["data"]["pass"] = userInfo.password;
            // registerType is added only for "register" and "check"; forgetPass sends just phone,
            // device and pass.
            if (s_Type.Equals("register") || s_Type.Equals("check"))
            {
                jdFirst["data"]["registerType"] = "1";
            }

            string sSendMsg = s_Type + "=" + jdFirst.ToJson();
            // Sent through SendMsgOld with UserMsgToServer as receiver, so the reply comes back
            // through UserMsgToServer.ClientPostResult into ServerRes.
            m_UserMsgToServer.PostMsgToServer(sendUrl, sSendMsg);
        }

        public void LoginInByPhonePost()
        {
            LoginInByPhonePost(m_UserMsgToServer.userInfo);
        }

        /// <summary>
        /// Uses flat top-level fields instead of a "data" object, and is signed and sent with this
        /// object as receiver. Its reply is therefore handled only by ClientPostResult.
        /// </summary>
        private void LoginInByPhonePost(UserInfo oUserInfo)
        {
            LitJson.JsonData jdFirst = new LitJson.JsonData();
            jdFirst["type"] = "loginInByPhoneV2";
            jdFirst["password"] = oUserInfo.password;
            jdFirst["deviceID"] = oUserInfo.deviceID;
            jdFirst["deviceName"] = oUserInfo.deviceName;
            jdFirst["endType"] = "1";
            jdFirst["phoneNum"] = oUserInfo.phoneNum;
            jdFirst["token"] = DeviceTokenCtr.GetToken();
            // GetSignature adds appid, expires and signature to jdFirst and returns the resulting
            // JSON text.
            string sMsg = SignatureCtrl.GetSignature(ref jdFirst);
            string sUrl = ClientToServer.Instance.url + "loginInByPhoneV2";
            ClientToServer.Instance.SendMsg(sUrl, sMsg, this);
        }

        /// <summary>
        /// 判断账号是否可以注册
        /// </summary>
        public void CheckAppUserPost()
        {
            // Clears the source so that an existing account proceeds to login.
            m_CheckUserSource = "";
            UserMsgPost(m_UserMsgToServer.userInfo, "check");
        }
        /// <summary>
        /// With sSource "InputPhone", an existing number gives an "already registered, please log
        /// in" prompt and an unknown number gives no prompt.
        /// </summary>
        public void CheckUserPhonePost(UserInfo userInfo, string sSource = "")
        {
            m_CheckUserSource = sSource;
            UserMsgPost(userInfo,"check");
        }
        
        /// <summary>
        /// 发起注册
        /// </summary>
        public void RegisterPost()
        {
            UserMsgPost(m_UserMsgToServer.userInfo, "register");
        }
        /// <summary>
        /// 发起找回密码
        /// </summary>
        public void FindPasswordPost()
        {
            UserMsgPost(m_UserMsgToServer.userInfo, "forgetPass");
        }
        /// <summary>
        /// Sends the same forgetPass request as FindPasswordPost.
        /// </summary>
        public void ForgetPasswordPost()
        {
            UserMsgPost(m_UserMsgToServer.userInfo, "forgetPass");
        }

        /// <summary>
        /// Goes through the same old-style post path as UserMsgPost. The "check" reply then causes
        /// a "login" post through CheckWeChatRes.
        /// </summary>
        public void WeChatLogon(UserInfo userInfo, string s_Type)
        {
            string sendUrl = m_UserMsgToServer.url + s_Type;
            LitJson.JsonData jdFirst = new LitJson.JsonData();
            jdFirst["type"] = s_Type;
            jdFirst["data"] = new LitJson.JsonData();
            jdFirst["data"]["unionID"] = userInfo.unionID;
            jdFirst["data"]["weChatName"] = userInfo.nickName;
            jdFirst["data"]["headUrl"] = userInfo.mUrl;

            string sSendMsg = s_Type + "=" + jdFirst.ToJson();
            m_UserMsgToServer.PostMsgToServer(sendUrl, sSendMsg);
        }

        public UserLogonToServer(UserMsgToServer userMsgToServer)
        {
            m_UserMsgToServer = userMsgToServer;
        }
        
        UserMsgToServer m_UserMsgToServer = null;

        /// <summary>
        /// An empty or unparsable reply counts as a failed login. Only the phone-login handler runs
        /// on replies that arrive here.
        /// </summary>
        public void ClientPostResult(string sRes)
        {
            if (string.IsNullOrEmpty(sRes))
            {
                if (null != OnLoginFailedEvent)
                {
                    OnLoginFailedEvent();
                }
                return;
            }
            LitJson.JsonData jd = null;
            try
            {
                jd = LitJson.JsonMapper.ToObject(sRes);
            }
            catch (Exception)
            {
                jd = null;
            }

            if (null == jd)
            {
                if (null != OnLoginFailedEvent)
                {
                    OnLoginFailedEvent();
                }
                return;
            }
            LoginInByPhoneRes(jd);
        }

        /// <summary>
        /// 服务器反馈
        /// </summary>
        public void ServerRes(LitJson.JsonData oJd)
        {
            // Every parsed reply is offered to all five handlers; only the one whose "type"
            // matches does anything.
            LoginAppUserRes(oJd);
            RegisterAppUserRes(oJd);
            CheckAppUserRes(oJd);
            ForgetPassRes(oJd);
            CheckWeChatRes(oJd);
        }
    }
}
