using System.IO;
using BraneTor.UserData;
using LitJson;

namespace BraneTor
{
    /// <summary>
    /// The user saved on this machine after the last online login: it prefills the login form and lets the program start offline.
    /// </summary>
    public class LocalUserInfoController
    {
        private static LocalUserInfoController s_Instance;
        public static LocalUserInfoController Instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = new LocalUserInfoController();
                return s_Instance;
            }
        }

        /// <summary>
        /// Never null: with nothing saved its phone number is "".
        /// </summary>
        public UserInfo localUserInfo { get; private set; }

        public bool hasUserData { get; private set; }

        private string m_UserId = "";

        private string m_Path
        {
            get { return Path.Combine(EnvironmentPath.persistentUserPath, "LocalUser.m"); }
        }

        private LocalUserInfoController()
        {
            localUserInfo = new UserInfo("", "", "");
            string sData = FileHelper.ReadText(m_Path);
            if (string.IsNullOrEmpty(sData))
                return;
            JsonData oJD = JsonMapper.ToObject(sData);
            m_UserId = (string)oJD["appUserID"];
            localUserInfo = new UserInfo((string)oJD["nickName"], (string)oJD["mUrl"], (string)oJD["unionID"],
                (string)oJD["phoneNum"], (string)oJD["password"], m_UserId);
            hasUserData = true;
        }

        /// <summary>
        /// Keeps the user who has just logged in.
        /// </summary>
        public void SaveUserData(UserInfo oUserInfo)
        {
            JsonData oJD = new JsonData();
            oJD["nickName"] = oUserInfo.nickName;
            oJD["mUrl"] = oUserInfo.mUrl;
            oJD["unionID"] = oUserInfo.unionID;
            oJD["phoneNum"] = oUserInfo.phoneNum;
            oJD["password"] = oUserInfo.password;
            oJD["appUserID"] = oUserInfo.appUserID;
            FileHelper.CreatDirectory(EnvironmentPath.persistentUserPath);
            FileHelper.WriteText(m_Path, oJD.ToJson());
            m_UserId = oUserInfo.appUserID;
            localUserInfo = oUserInfo;
            hasUserData = true;
        }

        /// <summary>
        /// Makes the saved user the current one, for a start without the server.
        /// </summary>
        public void SetLocalModeUserData()
        {
            if (!hasUserData)
                return;
            UserStaticData.userId = m_UserId;
            UserMsgToServer.Instance.SetUserInfo(localUserInfo);
        }
    }
}
