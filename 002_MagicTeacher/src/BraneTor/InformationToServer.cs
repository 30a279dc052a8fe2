using LitJson;

namespace BraneTor
{
    /// <summary>
    /// 消息中心：获取用户消息列表
    /// </summary>
    public class InformationToServer : IClientPost
    {
        public delegate void InformationServerRes(string sMsg);
        public event InformationServerRes OnInformationServerRes;

        public void GetUserMsgList()
        {
            JsonData jd = new JsonData();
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
            JsonData jd = JsonMapper.ToObject(sRes);
            if (JsonHelpTool.GetJsonDataStringKey(jd, "type") == "getUserMsgList" && JsonHelpTool.GetJsonDataStringKey(jd, "code") == "0")
            {
                string sCount = "0";
                if (InformationManager.ReadMsg(jd))
                {
                    InformationManager.SaveMsg();
                    sCount = jd["data"]["count"].ToString();
                }
                if (OnInformationServerRes != null)
                    OnInformationServerRes(sCount);
            }
        }
    }
}
