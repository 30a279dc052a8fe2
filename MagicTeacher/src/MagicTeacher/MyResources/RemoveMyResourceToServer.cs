/*
 * Deletes resources from one book on the server. On success, it replaces the container's copy of
 * that book with the server's reply and raises OnSuccess. DeleteUpdateInfoFromServer posts the
 * request, and ClientPostResult on the same instance handles the reply. The resource ids are sent
 * as a single string under userResIds, exactly as the caller passes them.
 */
using System;
using System.Windows;
using BraneTor;
using LitJson;

namespace MagicTeacher.MyResources
{
    internal class RemoveMyResourceToServer : IClientPost
    {
        private const string API_Field_Type = "type";
        private const string API_Field_UserID = "userId";
        private const string API_Field_BookID = "bookId";
        /// <summary>
        /// The ids go under this key as one string value, not as a JSON array.
        /// </summary>
        private const string API_Field_ResIds = "userResIds";


        private const string API_Type = "delUsersRes";


        private const string Reply_Type = "type";
        private const string Reply_Code = "code";
        private const string Reply_Msg = "msg";
        private const string Reply_Data = "data";
        private const string Reply_BookID = "bookId";
        private const string Reply_maxUpdateTime = "maxUpdateTime";

        private const string Prompt_Success = "删除资源成功！";
        private const string Prompt_Failure = "删除资源失败！";



        public delegate void RemoveMyResourceSuccess();
        public event RemoveMyResourceSuccess OnSuccess;

        private string m_Url = null;
        private MyResourcesContainer m_DataCntr = null;
        /// <summary>
        /// Created on first access to Instance, with no locking.
        /// </summary>
        private static RemoveMyResourceToServer s_Instance = null;


        public static RemoveMyResourceToServer Instance
        {
            get
            {
                if (null == s_Instance)
                {
                    s_Instance = new RemoveMyResourceToServer();
                }
                return s_Instance;
            }
        }


        private RemoveMyResourceToServer()
        {
            m_DataCntr = MyResourcesContainer.Instance;

        }

        /// <summary>
        /// sDelResId is placed in the request unchanged.
        /// </summary>
        public void DeleteUpdateInfoFromServer(string sDelResId, string sBookId)
        {
            JsonData oJson = new JsonData();
            oJson[API_Field_Type] = API_Type;
            oJson[API_Field_BookID] = sBookId;
            oJson[API_Field_UserID] = UserMsgToServer.Instance.userInfo.appUserID;
            oJson[API_Field_ResIds] = sDelResId;
            string sCode = SignatureCtrl.GetSignature(ref oJson);
            m_Url = ChangeToServerUrl.GetUrlForMyResourcesDelect();
            ClientToServer.Instance.SendMsg(m_Url, sCode, this, null);
        }

        /// <summary>
        /// OnSuccess is raised only on code 0. Every failure, including a non-zero code, shows the
        /// same fixed failure prompt rather than the server message, and drops the caller's
        /// OnSuccess handlers, so a later success does not run them.
        /// </summary>
        public void ClientPostResult(string sRes)
        {
            if (String.IsNullOrEmpty(sRes))
            {
                PromptingUser.Instance.ShowImageLine(Prompt_Failure, 3f);
                OnSuccess = null;
                return;
            }

            // A non-empty reply first closes any prompt still on screen, before it is parsed.
            PromptingUser.Instance.Close();
            JsonData oJson = null;
            try
            {
                oJson = JsonMapper.ToObject(sRes);
            }
            catch (Exception)
            {
                // The null check below then also handles this case: it drops OnSuccess and
                // returns.
                PromptingUser.Instance.ShowImageLine(Prompt_Failure, 3f);
                oJson = null;
            }
            if (null == oJson)
            {
                PromptingUser.Instance.ShowImageLine(Prompt_Failure, 3f);
                OnSuccess = null;
                return;
            }

            if ((int)oJson[Reply_Code] == 0)
            {
                // ToString is used instead of a string cast, so a numeric bookId or maxUpdateTime
                // still yields text instead of throwing.
                string sBookID = oJson[Reply_Data][Reply_BookID].ToString();
                string sMaxTime = oJson[Reply_Data][Reply_maxUpdateTime].ToString();
                // The book is stored from this reply in the order time, load, save, before
                // OnSuccess runs.
                m_DataCntr.UpdateBookTime(sBookID, sMaxTime);
                m_DataCntr.LoadOneBookList(sBookID, oJson);
                m_DataCntr.SaveOneBookList(sBookID, oJson);
                if (null != OnSuccess)
                {
                    OnSuccess();
                }
            }
            else
            {
                string sMsg = (string)oJson[Reply_Msg];
                PromptingUser.Instance.ShowImageLine(Prompt_Failure, 3f);
                OnSuccess = null;
            }
        }
    }
}
