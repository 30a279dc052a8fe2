/*
 * Loads the logged-in user's profile from the server and sends profile edits back. GetUserInfo and
 * UpdateUserBaseInfoToServer build their requests and post them through the UserMsgToServer given
 * to the constructor, and replies come back into ServerRes, which routes them by "type". A
 * successful getUserInfo reply is kept in m_UserInfoData. Then either the stored callback runs or,
 * when there is none, the profile is built, saved locally and the courseware load starts.
 * SetUserInfo reads the last kept reply, so it is only meaningful after a successful one.
 */
using System;
using System.Collections.Generic;
using LitJson;

namespace BraneTor
{
    public delegate void GetUserInfoRes();

    /// <summary>
    /// 用户基本信息到服务器：登录后获取用户信息、修改用户基本信息
    /// </summary>
    public class UserInfoToServer
    {
        public delegate void UpUserInfoEnd(string sMsg);
        public event UpUserInfoEnd OnUpUserInfoEnd;

        public delegate void GetUserInfoFailed();
        public event GetUserInfoFailed OnGetUserInfoFailed;

        /// <summary>
        /// 获取用户信息后的回调，为空时表示这是登录流程，成功后进入主界面
        /// </summary>
        public GetUserInfoRes m_GetUserInfoRes;

        public bool m_IsCanHavePEPActivity;
        public bool m_IsAldaDexLogin;
        public bool m_IsAldaDexVIP;
        public string m_IsAldaDexHeadStr;
        public DateTime m_VIPEndTime;

        private UserMsgToServer m_UserMsgToServer;

        /// <summary>
        /// 最近一次getUserInfo返回的data.result
        /// </summary>
        private JsonData m_UserInfoData;

        public UserInfoToServer(UserMsgToServer oUserMsgToServer)
        {
            m_UserMsgToServer = oUserMsgToServer;
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        public void GetUserInfo(UserInfo oUserInfo, GetUserInfoRes oGetUserInfoRes)
        {
            // A null callback marks the login path in GetUserInfoServerRes; a later call replaces
            // the callback for whichever reply comes next.
            m_GetUserInfoRes = oGetUserInfoRes;

            JsonData jd = new JsonData();
            jd["type"] = "getUserInfo";
            jd["userId"] = oUserInfo.appUserID;
            string sMsg = SignatureCtrl.GetSignature(ref jd);
            string sUrl = ClientToServer.Instance.url + "getUserInfo";
            m_UserMsgToServer.PostMsgToServerV2(sUrl, sMsg);
        }

        /// <summary>
        /// 修改用户基本信息
        /// </summary>
        public void UpdateUserBaseInfoToServer()
        {
            // The values sent are whatever userInfo holds at this moment; the reply reaches
            // ServerRes as addAppUserInfoRes, and its data.result text goes to OnUpUserInfoEnd.
            UserInfo oUserInfo = m_UserMsgToServer.userInfo;
            JsonData jd = new JsonData();
            jd["type"] = "addAppUserInfo";
            jd["data"] = new JsonData();
            jd["data"]["userId"] = oUserInfo.appUserID;
            jd["data"]["nickName"] = oUserInfo.nickName;
            jd["data"]["realName"] = oUserInfo.realName;
            jd["data"]["sex"] = oUserInfo.sexStr;
            jd["data"]["grade"] = oUserInfo.gradeInfoStr;
            jd["data"]["schoolName"] = oUserInfo.schoolName;
            jd["data"]["inviteCode"] = oUserInfo.schoolInviteCode;
            // Unlike getUserInfo, this is posted as the form field addAppUserInfo=<json> through
            // PostMsgToServer, to the URL from ChangeToServerUrl.
            string sMsg = "addAppUserInfo=" + jd.ToJson();
            m_UserMsgToServer.PostMsgToServer(ChangeToServerUrl.GetUrlForUpUserBaseInfo(), sMsg);
        }

        /// <summary>
        /// 服务器反馈
        /// </summary>
        public void ServerRes(string sRes)
        {
            JsonData jd = JsonMapper.ToObject(sRes);
            // Replies of any other type are ignored.
            string sType = JsonHelpTool.GetJsonDataStringKey(jd, "type");
            if (sType == "getUserInfo")
            {
                GetUserInfoServerRes(jd);
            }
            else if (sType == "addAppUserInfoRes")
            {
                if (OnUpUserInfoEnd != null)
                    OnUpUserInfoEnd(jd["data"]["result"].ToString());
            }
        }

        private void GetUserInfoServerRes(JsonData jd)
        {
            // Any code other than "0", a missing code included, shows the failure line for 3
            // seconds, gives the submit button back and raises OnGetUserInfoFailed; the result
            // kept from an earlier reply is left in place.
            if (JsonHelpTool.GetJsonDataStringKey(jd, "code") != "0")
            {
                PromptingUser.Instance.ShowImageLine("获取用户信息失败！", 3f);
                PromptingUser.Instance.ActiveButton();
                if (OnGetUserInfoFailed != null)
                    OnGetUserInfoFailed();
                return;
            }

            // Kept before the callback runs, so a callback that calls SetUserInfo sees this reply.
            m_UserInfoData = jd["data"]["result"];
            if (m_GetUserInfoRes != null)
            {
                m_GetUserInfoRes();
                return;
            }

            //=== 登录：设置用户信息，保存到本地，进入主界面
            SetUserInfo();
            LocalUserInfoController.Instance.SaveUserData(m_UserMsgToServer.userInfo);
            PromptingUser.Instance.Close();
            StartNetworkingSorting.Instance.GetCoursewareMsg();
        }

        /// <summary>
        /// 把最近一次获取的用户信息设置到 UserMsgToServer.userInfo
        /// </summary>
        public void SetUserInfo()
        {
            JsonData r = m_UserInfoData;
            UserInfo oOld = m_UserMsgToServer.userInfo;

            // The nickname falls back to app_user_wechatname when user_info_nickname is empty or
            // missing. The phone falls back to the number already held, and the password is always
            // carried over from the old UserInfo.
            string sNickName = Read(r, "user_info_nickname");
            if (string.IsNullOrEmpty(sNickName))
                sNickName = Read(r, "app_user_wechatname");
            string sHeadUrl = Read(r, "app_user_headUrl");
            string sPhone = Read(r, "app_user_phone");
            if (string.IsNullOrEmpty(sPhone))
                sPhone = oOld.phoneNum;

            List<BindInfo> bindInfoList = new List<BindInfo>();
            if (JsonHelpTool.JsonDataContainsKey(r, "bindInfo"))
            {
                for (int i = 0; i < r["bindInfo"].Count; i++)
                {
                    // Each bindInfo entry becomes one BindInfo of book code and end time, in reply
                    // order.
                    bindInfoList.Add(new BindInfo(r["bindInfo"][i]["ac_book_code"].ToString(), r["bindInfo"][i]["ac_endTime"].ToString()));
                }
            }

            UserInfo oUserInfo = new UserInfo(sNickName, sHeadUrl, Read(r, "app_user_unionID"), sPhone, oOld.password, Read(r, "app_user_id"), bindInfoList);

            string sSex = Read(r, "user_info_sex");
            // "1" becomes 男, "2" becomes 女, and any other value, missing included, becomes "".
            sSex = sSex == "1" ? "男" : sSex == "2" ? "女" : "";
            oUserInfo.ChangeUserBaseInfo(sNickName, Read(r, "app_user_name"), sSex, Read(r, "user_info_grade"), Read(r, "user_info_school"), Read(r, "user_info_invite_code"));
            oUserInfo.SetAppUserType(Read(r, "app_user_flag"), Read(r, "app_user_is_internal"));
            oUserInfo.SetBindBookState(Read(r, "app_user_isbind"));
            oUserInfo.SetVipInfo(Read(r, "vip_start_time"), Read(r, "vip_end_time"));
            oUserInfo.SetPEPValue(Read(r, "is_using_pep") == "1");
            oUserInfo.points = Read(r, "user_points");

            // The new object replaces the one held rather than changing it in place.
            m_UserMsgToServer.SetUserInfo(oUserInfo);
        }

        private static string Read(JsonData jd, string sKey)
        {
            // Gives "" for a missing or null key, so absent fields become empty strings.
            return JsonHelpTool.GetJsonDataStringKey(jd, sKey);
        }
    }
}
