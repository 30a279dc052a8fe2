/*
 * Asks the server for the page address used to bind books and hands it to the callback given to
 * SendPost. SendPost stores the callback before sending. ClientPostResult, called by
 * ClientToServer with the reply, calls it only when the reply's type is getBindBookUrl and its
 * code is "0"; an empty reply or any other code leaves it uncalled.
 */
using LitJson;

namespace BraneTor
{
    /// <summary>
    /// 获取绑定书籍（解锁）页面地址
    /// </summary>
    public class UserBindBook : IClientPost
    {
        public delegate void ShowBinding(string sUrl);
        private ShowBinding m_ShowBinding;

        public void SendPost(ShowBinding oShowBinding)
        {
            // Each call replaces the stored callback, so with two requests in flight both replies
            // go to the latest callback.
            m_ShowBinding = oShowBinding;
            JsonData jd = new JsonData();
            jd["type"] = "getBindBookUrl";
            jd["userId"] = ClientToServer.Instance.GetUserInfo().appUserID;
            string sMsg = SignatureCtrl.GetSignature(ref jd);
            string sUrl = ClientToServer.Instance.url + "getBindBookUrl";
            ClientToServer.Instance.SendMsg(sUrl, sMsg, this);
        }

        public void ClientPostResult(string sRes)
        {
            if (string.IsNullOrEmpty(sRes))
                return;
            JsonData jd = JsonMapper.ToObject(sRes);
            if (JsonHelpTool.GetJsonDataStringKey(jd, "type") == "getBindBookUrl" && JsonHelpTool.GetJsonDataStringKey(jd, "code") == "0")
            {
                if (m_ShowBinding != null)
                    m_ShowBinding(jd["data"]["url"].ToString());
            }
        }
    }
}
