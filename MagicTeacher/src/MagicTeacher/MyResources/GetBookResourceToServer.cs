/*
 * Fetches the resource lists of every book the container marks for update. It sends one request
 * per book without waiting, then applies all replies together once the last one is counted. Each
 * request carries its own ServerReturnResult, keyed by book id, as request state. The data applied
 * is read from those objects, not from the reply argument. A counter under lock(this) compares
 * counted replies with the number sent. When they match, each reply is applied in request order
 * and OnMyResourcesDataEnd is raised once. GetMyResourcesToServer starts a round after its update
 * query and ends the round itself when no book needs fetching.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BraneTor;
using LitJson;

namespace MagicTeacher.MyResources
{
    internal class GetBookResourceToServer : IClientPost
    {
        


       private const string API_Field_Type = "type";
       private const string API_Field_UserID = "userId";
       private const string API_Field_BookID = "bookId";

       /// <summary>
       /// The same operation name RefreshBookToServer uses for a single book.
       /// </summary>
       private const string API_Type = "getUserResListByBookCode";



       private const string Reply_Type = "type";
       private const string Reply_Code = "code";
       private const string Reply_Msg = "msg";
       private const string Reply_Data = "data";
       private const string Reply_UpdatedBookList = "updatedBookList";
       private const string Reply_BookID = "bookId";
       private const string Reply_maxUpdateTime = "maxUpdateTime";


       public delegate void MyResourcesDataEnd();

        
       /// <summary>
       /// Raised at the end of a round, whether or not any book loaded. GetMyResourcesToServer also
       /// raises it through DoResourcesDataEnd.
       /// </summary>
       public event MyResourcesDataEnd OnMyResourcesDataEnd;


     
        
        /// <summary>
        /// One slot per book, in the same order as the ids sent, so index i pairs book i with its
        /// reply.
        /// </summary>
        private List<ServerReturnResult> m_ServerReturnResults = null;
        private MyResourcesContainer m_DataCntr = null;

        /// <summary>
        /// Number of requests sent this round. The round ends when m_ServerResNum reaches it.
        /// </summary>
        private int m_NewBookCount = 0;
        /// <summary>
        /// Replies counted so far this round. It is incremented only inside lock(this).
        /// </summary>
        private int m_ServerResNum = 0;


        private static GetBookResourceToServer s_Instance = null;
        public static GetBookResourceToServer Instance
        {
            get
            {
                if (null == s_Instance)
                {
                    s_Instance = new GetBookResourceToServer();
                }
                return s_Instance;
            }
        }


        private GetBookResourceToServer()
        {
            m_DataCntr = MyResourcesContainer.Instance;
            m_ServerReturnResults = new List<ServerReturnResult>();
        }

       

        public void GetResourcesListFromServer()
        {
            // The ids come from the container, so its update list must already be filled, as
            // GetMyResourcesToServer does before calling. With zero ids nothing is sent and no end
            // event comes from this method. The caller checks the count first.
            List<string> oBookIds = m_DataCntr.GetUpdateBookIds();
            m_NewBookCount = oBookIds.Count;
            // Reset before any request goes out, so every reply in this round is counted from
            // zero.
            m_ServerResNum = 0;
            // Fresh result objects each round, so a failed fetch never brings back the reply an
            // earlier round left in its slot.
            m_ServerReturnResults.Clear();
            for (int i = 0; i < m_NewBookCount; i++)
            {
                ServerReturnResult oTemp = new ServerReturnResult();
                m_ServerReturnResults.Add(oTemp);
            }
            for (int i = 0; i < m_NewBookCount; i++)
            {
                JsonData oJson = new JsonData();
                oJson[API_Field_Type] = API_Type;
                oJson[API_Field_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
                oJson[API_Field_BookID] = oBookIds[i];
                // The key ties the slot to its book id. The slot object itself goes to SendMsg as
                // the request state.
                m_ServerReturnResults[i].key = oBookIds[i];

                string sCode = SignatureCtrl.GetSignature(ref oJson);

                string sUrl = ChangeToServerUrl.GetUrlForMyResourcesUserBook();
                // Requests go out back to back. For example, three book ids give three requests,
                // m_NewBookCount = 3, and the third counted reply runs the final pass.
                ClientToServer.Instance.SendMsg(sUrl, sCode, this, m_ServerReturnResults[i]);
            }  
        }

        /// <summary>
        /// sRes is only checked for emptiness. The data actually applied comes from each result
        /// object's value. An empty reply (a failed fetch) still counts, so the round ends with
        /// the lists at hand.
        /// </summary>
        public void ClientPostResult(string sRes)
        {
            if (String.IsNullOrEmpty(sRes))
            {
                PromptingUser.Instance.ShowImageLine("获取资源失败！", 3f);
            }

            // The lock keeps the increment and the comparison together, so exactly one reply sees
            // the count equal m_NewBookCount and runs the final pass.
            lock (this)
            {
                m_ServerResNum++;
                if (m_ServerResNum == m_NewBookCount)
                {
                    try
                    {

                        // Replies are applied in request order, not arrival order. Slots whose
                        // value is empty or unparsable are skipped quietly.
                        for (int i = 0; i < m_NewBookCount; i++)
                        {
                            string sValue = m_ServerReturnResults[i].value;
                            if (!String.IsNullOrEmpty(sValue))
                            {
                                JsonData oJson = null;
                                try
                                {
                                    oJson = JsonMapper.ToObject(sValue);
                                }
                                catch (Exception)
                                {
                                    oJson = null;
                                }
                                if (oJson!=null)
                                {
                                    // A non-zero code shows that reply's msg and skips only that
                                    // book. Later books in the loop are still applied.
                                    if ((int)oJson[Reply_Code] == 0)
                                    {
                                        string sBookID = (string)oJson[Reply_Data][Reply_BookID];
                                        string sMaxTime = (string)oJson[Reply_Data][Reply_maxUpdateTime];
                                        m_DataCntr.UpdateBookTime(sBookID, sMaxTime);
                                        m_DataCntr.LoadOneBookList(sBookID, oJson);
                                        m_DataCntr.SaveOneBookList(sBookID, oJson);
                                    }
                                    else
                                    {
                                        string sMsg = (string)oJson[Reply_Msg];
                                        PromptingUser.Instance.ShowImageLine(sMsg, 3f);
                                    }
                                }

                            }
                        }
                    }
                    catch
                    { }
                    finally
                    {
                        // The end event fires even when a reply throws, for example on a missing
                        // field. The exception is swallowed by the empty catch, and the books
                        // before it stay applied.
                        DoResourcesDataEnd();
                    }
                }
            }
        }


        /// <summary>
        /// Public so GetMyResourcesToServer can end the round when no book needs fetching or the
        /// update query fails or returns an error code.
        /// </summary>
        public void DoResourcesDataEnd()
        {
            if (null != OnMyResourcesDataEnd)
            {
                OnMyResourcesDataEnd();
            }
        }
    }
}
