/*
 * Re-fetches one book's resource list. On success, it stores the list in the shared container and
 * tells the main resources view about the change. ChangeMyResourceToServer calls it for each other
 * book a change touched. It passes no state object, so each reply is handled on its own from its
 * own string.
 */
using System;
using System.Windows;
using BraneTor;
using LitJson;
using MagicTeacher.Views.MyResources;

namespace MagicTeacher.MyResources
{
    internal class RefreshBookToServer : IClientPost
    {

        private const string API_Field_Type = "type";
        private const string API_Field_UserID = "userId";
        private const string API_Field_BookID = "bookId";


        /// <summary>
        /// The same operation that GetBookResourceToServer uses, here for a single book.
        /// </summary>
        private const string API_Type = "getUserResListByBookCode";



        private const string Reply_Type = "type";
        private const string Reply_Code = "code";
        private const string Reply_Msg = "msg";
        private const string Reply_Data = "data";
        private const string Reply_UpdatedBookList = "updatedBookList";
        private const string Reply_BookID = "bookId";
        private const string Reply_maxUpdateTime = "maxUpdateTime";


        private MyResourcesContainer m_DataCntr = null;
        private static RefreshBookToServer s_Instance = null;
        public static RefreshBookToServer Instance
        {
            get
            {
                if (null == s_Instance)
                {
                    s_Instance = new RefreshBookToServer();
                }
                return s_Instance;
            }
        }


        private RefreshBookToServer()
        {
            m_DataCntr = MyResourcesContainer.Instance;
        }

        /// <summary>
        /// Fire-and-forget: the outcome is shown only through prompts and the view update in
        /// ClientPostResult.
        /// </summary>
        public void RefreshPrimalBookInfoFromServer(string sBookId)
        {

            JsonData oJson = new JsonData();

            LogHelper.Log(oJson.ToJson());

            oJson[API_Field_Type] = API_Type;
            // Here the user id comes from ClientToServer, while the add, change and remove
            // requests read it from UserMsgToServer.
            oJson[API_Field_UserID] =  ClientToServer.Instance.GetUserInfo().appUserID;
            oJson[API_Field_BookID] = sBookId;

            string sCode = SignatureCtrl.GetSignature(ref oJson);

            string sUrl = ChangeToServerUrl.GetUrlForMyResourcesUserBook();
            ClientToServer.Instance.SendMsg(sUrl, sCode, this, null);

        }

        public void ClientPostResult(string sRes)
        {
            if (String.IsNullOrEmpty(sRes))
            {
                PromptingUser.Instance.ShowImageLine("刷新书本失败！", 3f);
                return;
            }

            JsonData oJson = null;
            try
            {
                oJson = JsonMapper.ToObject(sRes);
            }
            catch (Exception)
            {
                PromptingUser.Instance.ShowImageLine("刷新书本失败！", 3f);
                oJson = null;
            }
            // Empty and unparsable replies stop after a prompt. Nothing is stored and the view is
            // not told.
            if (null == oJson)
            {
                return;
            }

            // On code 0, data must hold bookId and maxUpdateTime as strings. Any other code just
            // shows the server's msg.
            if ((int)oJson[Reply_Code] == 0)
            {
                string sBookID = (string)oJson[Reply_Data][Reply_BookID];
                string sMaxTime = (string)oJson[Reply_Data][Reply_maxUpdateTime];
                m_DataCntr.UpdateBookTime(sBookID, sMaxTime);
                m_DataCntr.LoadOneBookList(sBookID, oJson);
                m_DataCntr.SaveOneBookList(sBookID, oJson);
                // Called only after the save, so the view is told once the container holds the new
                // list.
                MyResourcesMainView.GetInstance().UploadBookChange();

            }
            else
            {
                string sMsg = (string)oJson[Reply_Msg];
                PromptingUser.Instance.ShowImageLine(sMsg, 3f);
            }
        }
    }
}
