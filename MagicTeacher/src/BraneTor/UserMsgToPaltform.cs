/*
 * Sends a signed "connectToPlatform" request carrying the current user's app user ID to the
 * platform URL. Any response is received and ignored.
 */
namespace BraneTor {
    public class UserMsgToPaltform : IClientPost {
        public void SendMsgToPaltform()
        {
            UserInfo oUserinfo = UserMsgToServer.Instance.userInfo;
            LitJson.JsonData oJD = new LitJson.JsonData();
            oJD["type"] = "connectToPlatform";
            oJD["userId"] = oUserinfo.appUserID;
            string sMsg = SignatureCtrl.GetSignature(ref oJD);
            string sUrl = ChangeToServerUrl.userToPlatformUrl;
            ClientToServer.Instance.SendMsg(sUrl, sMsg, this);
        }

        public void ClientPostResult(string sRes)
        {
        }
    }
}
