/*
 * A singleton that posts a signed "searchByKeyword" request for the current user. When the reply
 * arrives, SearchResultBean parses it and OnSearchRes is raised with the keyword. The keyword is
 * kept in a single field, so when searches overlap, each reply reports the last keyword sent.
 */
using BraneTor;

namespace MagicTeacher
{
    class SearchToServer:IClientPost
    {
        private static SearchToServer s_Instence = null;
        /// <summary>
        /// The keyword of the most recent request; it is passed to OnSearchRes when a reply
        /// arrives.
        /// </summary>
        private string m_Content;
        public static SearchToServer getInstence
        {
            get
            {
                if (s_Instence == null) s_Instence = new SearchToServer();
                return s_Instence;
            }
        }

        public event SearchToServerDelegate OnSearchRes;

        private SearchToServer()
        {
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="sMsg"></param>
        public void SearchToServerPost(string sMsg)
        {
            m_Content = sMsg;
            LitJson.JsonData jData = new LitJson.JsonData();
            //赋值
            jData["type"] = "searchByKeyword";
            jData["userId"] = ClientToServer.Instance.GetUserInfo().appUserID;
            jData["keyword"] = sMsg;
            //加密
            string sDat = SignatureCtrl.GetSignature(ref jData);
            //发送
            string sUrl = ClientToServer.Instance.url + "searchByKeyword";
            ClientToServer.Instance.SendMsg(sUrl, sDat, this);
        }
        /// <summary>
        /// 处理返回的数据
        /// </summary>
        /// <param name="sRes"></param>
        public void ClientPostResult(string sRes)
        {
            // The results are parsed before the event is raised, so handlers can read them from
            // SearchResultBean.
            SearchResultBean.GetInstance().ParseNetJson(sRes);
            if (OnSearchRes != null)
            {
                OnSearchRes(m_Content);
            }
        }
    }
}
