/*
 * Sends signed online-status and logout requests for a user and handles their replies. Status
 * requests are throttled: each post clears m_IsUserStatePostReady, and a WaitSecond timer sets it
 * again through WaitTimerEnd. A status reply with code 0 replaces the stored device token; code 2
 * shows the server's quit message.
 */
using System;

using MagicTeacher;

namespace BraneTor
{
    /// <summary>
    /// 客户端到服务器的登录类
    /// </summary>
    public class UserStateToServer:IClientPost
    {
        /// <summary>
        /// 获取用户状态
        /// </summary>
        public void GetUserStatePost(UserInfo oUserInfo)
        {
            // Calls made during the wait are dropped, not queued. For example, calls at 0 and 3
            // seconds send only once, and a call at 6 seconds sends again.
            if (!m_IsUserStatePostReady)
                return;

            LitJson.JsonData jdFirst = new LitJson.JsonData();
            jdFirst["type"] = "getUserOnlineStatus";
            jdFirst["deviceID"] = oUserInfo.deviceID;
            jdFirst["userId"] = oUserInfo.appUserID;
            string sMsg = SignatureCtrl.GetSignature(ref jdFirst);
            string sUrl = ClientToServer.Instance.url + "getUserOnlineStatus";
            ClientToServer.Instance.SendMsg(sUrl, sMsg, this);
            m_IsUserStatePostReady = false;
            // Arms the timer with c_WaitReqTime; the reference is kept in m_CurWaitSecond.
            m_CurWaitSecond = new WaitSecond(c_WaitReqTime, WaitTimerEnd);
        }

        /// <summary>
        /// 等待计时器
        /// </summary>
        private void WaitTimerEnd()
        {
            m_IsUserStatePostReady = true;
        }

        private const float c_WaitReqTime = 5;
        private bool m_IsUserStatePostReady = true;
        private WaitSecond m_CurWaitSecond;

        public void UserQuitPost()
        {
            // Uses the user info held by ClientToServer.
            UserQuitPost(ClientToServer.Instance.GetUserInfo());
        }


        /// <summary>
        /// 用户退出账号
        /// </summary>
        public void UserQuitPost(UserInfo oUserInfo)
        {
            LitJson.JsonData jdFirst = new LitJson.JsonData();
            jdFirst["type"] = "logout";
            jdFirst["deviceID"] = oUserInfo.deviceID;
            jdFirst["userId"] = oUserInfo.appUserID;
            string sMsg = SignatureCtrl.GetSignature(ref jdFirst);
            string sUrl = ClientToServer.Instance.url + "logout";
            ClientToServer.Instance.SendMsg(sUrl, sMsg, this);
        }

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
            // Both handlers receive every reply; each acts only on its own "type".
            UserStateRes(jd);
            UserQuitRes(jd);
        }

        private static void UserStateRes(LitJson.JsonData oJD)
        {
            if (oJD["type"].ToString().Equals("getUserOnlineStatus"))
            {
                string sCode = oJD["code"].ToString();
                if (sCode.Equals("0"))
                {
                    DeviceTokenCtr.SetToken(oJD["data"]["token"].ToString());
                    return;
                }
                
                if(sCode.Equals("2"))
                {
                    string sMsg = oJD["msg"].ToString();
                    // Any other code is ignored.
                    PromptingUser.Instance.UsetQuitMsg(sMsg, true);
                    return;
                }
            }
        }

        private static void UserQuitRes(LitJson.JsonData oJD)
        {
            if (oJD["type"].ToString().Equals("logout"))
            {
                string sCode = oJD["code"].ToString();
                if (sCode.Equals("0"))
                {
                    // Only a code-0 logout reply is logged; nothing else reacts to logout.
                    LogHelper.Log(oJD["msg"].ToString());
                }
            }
        }
    }
}
