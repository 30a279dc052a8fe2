using System;

using BraneTor.UserData;

namespace BraneTor
{
    /// <summary>
    /// 微信登录的类
    /// </summary>
    public class WechatToServer:IClientPost
    {
        string sDeviceID = "";
        string sDeviceName = "";

        string m_Uunid = "";

        public delegate void WeChatLoginSuccess(bool bHasBind);
        public event WeChatLoginSuccess OnWeChatLoginSuccess;
        /// <summary>
        /// 微信登录接口
        /// </summary>
        public void LoginInByWechatPcPost(string sUuid)
        {
            UserInfo oUserInfo = UserMsgToServer.Instance.userInfo;
            if(string.IsNullOrEmpty(sDeviceID))
            {
                sDeviceID = ApplicationInfo.deviceUniqueIdentifier;
#if WINDOWS_PHONE8
            sDeviceName = "WP" + ApplicationInfo.deviceName + "-Pad";
#else
            sDeviceName = ApplicationInfo.deviceName + "-PC";
#endif
            }
            if (!string.IsNullOrEmpty(sUuid))
                m_Uunid = sUuid;

            LitJson.JsonData jdFirst = new LitJson.JsonData();
            jdFirst["type"] = "loginInByWechatPcV2";
            jdFirst["uuid"] = m_Uunid;
            jdFirst["deviceID"] = sDeviceID;
            jdFirst["deviceName"] = sDeviceName;
            jdFirst["token"] = DeviceTokenCtr.GetToken();
            string sMsg = SignatureCtrl.GetSignature(ref jdFirst);
            string sUrl = ClientToServer.Instance.url + "loginInByWechatPcV2";
            ClientToServer.Instance.SendMsg(sUrl, sMsg, this);
            
        }

        /// <summary>
        /// 扫码登录接口反馈
        /// </summary>
        /// <param name="sRes"></param>
        public void ClientPostResult(string sRes)
        {
            if (string.IsNullOrEmpty(sRes))
                return;
            LitJson.JsonData jd = null;
            try
            {
                jd = LitJson.JsonMapper.ToObject(sRes);
            }
            catch (Exception)
            {
                jd = null;
            }

            if (null == jd )
                return;
            if (jd["type"].ToString().Equals("loginInByWechatPcV2"))
            {
                string sCode = jd["code"].ToString();
                if (sCode.Equals("0"))
                {
                    LoginWeChatRes(jd);
                }
                else if (sCode.Equals("4"))
                {
                    PromptingUser.Instance.ShowImageLine(jd["msg"].ToString(), 3f);
                    DoWeChatLoginSuccess(true);
                }
            }
        }


        private void DoWeChatLoginSuccess(bool bHasBind)
        {
            if (null != OnWeChatLoginSuccess)
                OnWeChatLoginSuccess(bHasBind);
        }

        private void LoginWeChatRes(LitJson.JsonData jd)
        {
            if (jd["type"].ToString() == "loginInByWechatPcV2")
            {
                UserData.UserStaticData.isPaid = jd["data"]["isPaid"].ToString().Equals("1");
                UserData.UserStaticData.isBindPepOrder = jd["data"]["isBindPepOrder"].ToString().Equals("1");

                string sUserID = jd["data"]["userId"].ToString();                
                UserData.UserStaticData.userId = sUserID;

                UserInfo userInfoWeChat = new UserInfo("", "", "");
                UserMsgToServer.Instance.SetUserInfo(userInfoWeChat);
                if (jd["data"]["isBindPhone"].ToString() == "2")
                {
                    UserMsgToServer.Instance.GetUserInfoPost(GetUserInfoRes);
                    return;
                }
                else if(jd["data"]["isBindPhone"].ToString() == "1")
                {
                    UserMsgToServer.Instance.GetUserInfoPost();
                }
                else
                {
                    PromptingUser.Instance.ShowImageLine("服务器信息错误！", 3f);
                }

                DoWeChatLoginSuccess(true);
            }
        }

        private void GetUserInfoRes()
        {
            UserMsgToServer.Instance.userInfoToServer.SetUserInfo();
            DoWeChatLoginSuccess(false);
        }
    }
}
