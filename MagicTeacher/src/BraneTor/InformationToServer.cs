namespace BraneTor
{
    /// <summary>
    /// Fetches the message list for the message centre. The reply is read by
    /// InformationManager.ReadMsg, and OnInformationServerRes gets "1" when new unread messages came
    /// in and "0" otherwise.
    /// </summary>
    public class InformationToServer : IClientPost
    {
        public delegate void InformationServerRes(string sMsg);
        public event InformationServerRes OnInformationServerRes;

        public void GetUserMsgList()
        {
            LitJson.JsonData jd = new LitJson.JsonData();
            jd["type"] = "getUserMsgList";
            jd["userId"] = ClientToServer.Instance.GetUserInfo().appUserID;
            jd["maxDate"] = InformationManager.maxDate;
            string sMsg = SignatureCtrl.GetSignature(ref jd);
            string sUrl = ClientToServer.Instance.url + "getUserMsgList";
            ClientToServer.Instance.SendMsg(sUrl, sMsg, this);
        }

        public void ClientPostResult(string sRes)
        {
            if (string.IsNullOrEmpty(sRes))
                return;
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(sRes);
            bool bNew = InformationManager.ReadMsg(jd) && InformationManager.HasUnreadMsg();
            if (OnInformationServerRes != null)
                OnInformationServerRes(bNew ? "1" : "0");
        }
    }
}
