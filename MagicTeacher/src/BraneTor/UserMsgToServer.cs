/*
 * A lazily created singleton that holds the current UserInfo and the helper objects that send
 * account requests. Each public flow first stores the UserInfo and then starts a request, because
 * the helpers read userInfo from here. Old-style posts name this object as receiver, so their
 * replies come to ClientPostResult. It parses each reply and passes it on to the logon,
 * WeChat-bind and user-info handlers.
 */
using System;


namespace BraneTor {
    /// <summary>
    /// 用户客户端到服务器的接口类
    /// </summary>
    public class UserMsgToServer : IClientPost
    {
        /// <summary>
        /// Read from ChangeToServerUrl on every access, not cached.
        /// </summary>
        public string url { get { return ChangeToServerUrl.GetUrlForUser(); } }

        /// <summary>
        /// 手机上的一些信息
        /// </summary>
        public UserInfo userInfo { get; private set; }

        UserLogonToServer m_UserLogonToServer = null;//客户端到服务器的登录类
        public UserLogonToServer userLogonToServer { get { return m_UserLogonToServer; } }
        
        WeChatBindPhoneToServer m_WeChatBuidPhoneToServer = null;//微信账户客户端到服务器的登录类信息
        public WeChatBindPhoneToServer weChatBuidPhoneToServer { get { return m_WeChatBuidPhoneToServer; } }

        public WechatToServer wechatToServer { get; private set; }//客户端到服务器，微信扫码登录

        public UserInfoToServer userInfoToServer { get; private set; }//用户基本信息到服务器

        public UserBindBook userBindBook { get; private set; } 

        /// <summary>
        /// The logon, WeChat-bind and user-info helpers get this instance so they can read userInfo
        /// and post through it. The other two are created without it.
        /// </summary>
        private UserMsgToServer() {
            m_WeChatBuidPhoneToServer = new WeChatBindPhoneToServer(this);
            m_UserLogonToServer = new UserLogonToServer(this);
            userInfoToServer = new UserInfoToServer(this);
            wechatToServer = new WechatToServer();
            userBindBook = new UserBindBook();
        }
        static UserMsgToServer s_Instance = null;

        public static UserMsgToServer Instance {
            get {
                
                // Created on first access and then reused.
                if (s_Instance == null) {
                    s_Instance = new UserMsgToServer();
                }
                return s_Instance;
            }
        }

        #region 接口
        /// <summary>
        /// 设置用户的基本信息
        /// </summary>
        /// <param name="o_UserInfo"></param>
        public void SetUserInfo(UserInfo o_UserInfo)
        {
            userInfo = o_UserInfo;
        }

        /// <summary>
        /// 在微信登录按钮中创建userinfo
        /// </summary>
        /// <param name="o_UserInfo"></param>
        public void SetInitUserInfoWechat(UserInfo o_UserInfo)
        {
            SetUserInfo( o_UserInfo);
            // The WeChat flow starts with "check". The checkWeChatRes reply then makes
            // UserLogonToServer post "login".
            userLogonToServer.WeChatLogon(o_UserInfo, "check");
        }
        /// <summary>
        /// 找回密码
        /// </summary>
        /// <param name="o_UserInfo"></param>
        public void ForgetPass(UserInfo o_UserInfo)
        {
            SetUserInfo(o_UserInfo);
            userLogonToServer.ForgetPasswordPost();
        }

        /// <summary>
        /// 手机号注册
        /// </summary>
        /// <param name="o_UserInfo"></param>
        public void PhoneNumRegisterPost(UserInfo o_UserInfo)
        {
            SetUserInfo(o_UserInfo);
            userLogonToServer.RegisterPost();
        }
        /// <summary>
        /// 手机登录
        /// </summary>
        /// <param name="o_UserInfo"></param>
        public void PhoneNumLogonPost(UserInfo o_UserInfo)
        {
            SetUserInfo(o_UserInfo);
            // Phone login starts with an account check. The signed login request follows only
            // after the check reply reports that the account exists.
            userLogonToServer.CheckAppUserPost();
        }

        /// <summary>
        /// 手机找回密码
        /// </summary>
        /// <param name="o_UserInfo"></param>
        public void PhoneNumFindPassword(UserInfo o_UserInfo)
        {
            SetUserInfo(o_UserInfo);
            userLogonToServer.FindPasswordPost();
        }

        /// <summary>
        /// 微信账户添加手机号注册
        /// </summary>
        /// <param name="s_PhoneNum"></param>
        /// <param name="s_Password"></param>
        public void WeChatAddPhoneNum(string s_PhoneNum, string s_Password)
        {
            // Changes the already stored userInfo in place, so a UserInfo must have been set
            // before this call.
            userInfo.phoneNum = s_PhoneNum;
            userInfo.password = s_Password;
            weChatBuidPhoneToServer.BindPhonePost(userInfo);
        }

        public void GetUserInfoPost(GetUserInfoRes oGetUserInfoRes = null)
        {
            userInfoToServer.GetUserInfo(userInfo, oGetUserInfoRes);
        }

        #endregion



        /// <summary>
        /// Both post methods name this object as receiver. They differ only in using SendMsg or
        /// SendMsgOld.
        /// </summary>
        public void PostMsgToServerV2(string s_Url, string sMsg)
        {
            ClientToServer.Instance.SendMsg(s_Url, sMsg, this);
        }

        public void PostMsgToServer(string s_Url, string sMsg)
        {
            ClientToServer.Instance.SendMsgOld(s_Url, sMsg, this);
        }

        /// <summary>
        /// An unparsable reply is dropped silently. An empty reply only re-enables the button
        /// through PromptingUser.
        /// </summary>
        public void ClientPostResult(string sRes)
        {
            if (!string.IsNullOrEmpty(sRes))
            {
                LitJson.JsonData oJD=null;
                try
                {
                    oJD = LitJson.JsonMapper.ToObject(sRes);
                }
                catch (Exception)
                {
                    oJD = null;
                }
                if (null == oJD)
                    return;
                userLogonToServer.ServerRes(oJD);
                weChatBuidPhoneToServer.ServerRes(oJD);
                // The user-info handler receives the raw string, while the other two receive the
                // parsed JSON.
                userInfoToServer.ServerRes(sRes);
            }
            else
            {
                PromptingUser.Instance.ActiveButton();
            }
        }
    }
}
