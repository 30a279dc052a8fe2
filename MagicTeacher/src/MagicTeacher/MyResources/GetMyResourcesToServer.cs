/*
 * Starts a refresh of the user's resources. It loads the locally cached data into the container,
 * then posts the container's book info to the server to learn which books changed. A successful
 * reply's updated list goes back into the container. If the container then has any book to fetch,
 * control passes to GetBookResourceToServer, which raises the end event when its round finishes.
 * On every other path shown here, DoResourcesDataEnd is called directly so OnMyResourcesDataEnd
 * listeners learn the round is over.
 */
using System;
using System.Windows;
using BraneTor;
using LitJson;

namespace MagicTeacher.MyResources
{
    internal class GetMyResourcesToServer : IClientPost
    {


       private const string API_Field_Type = "type";
       private const string API_Field_UserID = "userId";
       private const string API_Field_BookInfo = "bookInfo";
       private const string API_Type = "getUpdateBooksList";


       private const string Reply_Code = "code";
       private const string Reply_Msg = "msg";
       private const string Reply_Data = "data";
       private const string Reply_UpdatedBookList = "updatedBookList";


        
        private string m_Url = null;
        private MyResourcesContainer m_DataCntr = null;


        private static GetMyResourcesToServer s_Instance = null;
        public static GetMyResourcesToServer Instance
        {
            get
            {
                if (null == s_Instance)
                {
                    s_Instance = new GetMyResourcesToServer();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// Entry point. Loading must come first, because the update query is built from the
        /// container's book info.
        /// </summary>
        public void PrepareData()
        {
            m_DataCntr.LoadAllLocalCachedData();
            //请求数据
            GetUpdateInfoFromServer();
        }
        private GetMyResourcesToServer()
        {
            m_DataCntr = MyResourcesContainer.Instance;
        }


        private void GetUpdateInfoFromServer()
        {
            JsonData oJson = new JsonData();
            oJson[API_Field_Type] = API_Type;
            oJson[API_Field_UserID] = UserMsgToServer.Instance.userInfo.appUserID;
            // Copies only the bookInfo member of the container's JSON into the request, under the
            // same key.
            oJson[API_Field_BookInfo] = m_DataCntr.GetBookInfoJson()[API_Field_BookInfo];
            string sCode = SignatureCtrl.GetSignature(ref oJson);
            m_Url = ChangeToServerUrl.GetUrlForMyResourcesUpdateList();
            ClientToServer.Instance.SendMsg(m_Url, sCode, this, null);
        }

        /// <summary>
        /// An empty reply prompts and ends the round. A reply that fails to parse prompts here,
        /// then ends the round at the null check.
        /// </summary>
        public void ClientPostResult(string sRes)
        {
            if (String.IsNullOrEmpty(sRes))
            {
                PromptingUser.Instance.ShowImageLine("获取资源失败！", 3f);
                GetBookResourceToServer.Instance.DoResourcesDataEnd();
                return;
            }
            JsonData oJson = null;
            try
            {
                oJson = JsonMapper.ToObject(sRes);
            }
            catch (Exception)
            {
                PromptingUser.Instance.ShowImageLine("获取资源失败！", 3f);
                oJson = null;
            }
            if (null == oJson)
            {
                GetBookResourceToServer.Instance.DoResourcesDataEnd();
                return;
            }

            UpdatedBookList(oJson);
        }

        private void UpdatedBookList(JsonData oJson)
        {
            // Requires code to be present. On success, data.updatedBookList goes to the container
            // as a whole.
            if ((int)oJson[Reply_Code] == 0)
            {
                m_DataCntr.UpdateBookInfoFromServer(oJson[Reply_Data][Reply_UpdatedBookList]);
                // The count is read after the update, so it reflects the list the server just
                // returned.
                if (m_DataCntr.GetUpdateBookIds().Count > 0)
                {
                    GetBookResourceToServer.Instance.GetResourcesListFromServer();
                }
                else
                {
                    GetBookResourceToServer.Instance.DoResourcesDataEnd();
                }
            }
            else
            {
                string sMsg = (string)oJson[Reply_Msg];
                PromptingUser.Instance.ShowImageLine(sMsg, 3f);
                GetBookResourceToServer.Instance.DoResourcesDataEnd();
            }
        }


    }

}
