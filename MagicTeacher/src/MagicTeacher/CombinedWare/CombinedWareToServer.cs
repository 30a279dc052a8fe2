/*
 * Syncs combined-courseware data for the user's library and for the open library with the server.
 * PrepareData loads cached data, then sends a book-list request carrying that cache; every reply
 * comes back through ClientPostResult, which dispatches on its type field. A list reply naming
 * changed books triggers one combination-list request per book, and each of those replies is
 * stored in the matching container, raises the refresh event and is counted until the expected
 * total sets isUpdateEnd. The two libraries keep separate counters but share isUpdateEnd.
 */
using System;
using System.Collections.Generic;

using BraneTor;

using MagicTeacher.MyResources;

using LitJson;

namespace MagicTeacher.CombinedWare
{
    public class CombinedWareToServer : IClientPost
    {
        /// <summary>
        /// Request type names; each is sent as the type field and appended to the base URL, and the
        /// reply's type field is matched against them.
        /// </summary>
        private const string API_GetUpdatedBookList = "getUpdatedBookList";
        private const string API_GetUpdatedOpenBookList = "getUpdatedOpenBookList";
        private const string API_GetBookCombinationList = "getBookCombinationList";
        private const string API_GetOpenBookCombinationList = "getOpenBookCombinationList";
        private const string API_AddCourseCombination = "addCourseCombination";
        private const string API_EditCourseCombination = "editCourseCombination";
        private const string API_DelCourseCombination = "delCourseCombination";

        private const string API_Filed_Type = "type";
        private const string API_Filed_UserID = "userId";
        private const string API_Filed_BookInfo = "bookInfo";
        private const string API_Filed_BookID = "bookId";
        private const string API_Filed_JsonData = "jsonData";
        private const string API_Filed_CombinationIds = "combinationIds";

        private const string Reply_Type = "type";
        private const string Reply_Code = "code";
        private const string Reply_Msg = "msg";
        private const string Reply_Data = "data";
        private const string Reply_UpdatedBookList = "updatedBookList";
        private const string Reply_UpdatedOpenBookList = "updatedOpenBookList";
        private const string Reply_BookID = "bookId";
        private const string Reply_maxUpdateTime = "maxUpdateTime";
        private const string Reply_UserResList = "userResList";
        private const string Reply_UnitIds = "unitIds";
        private static CombinedWareToServer m_Instance;

        /// <summary>
        /// Container for the user's own library; the shared containers below hold the open library.
        /// </summary>
        private CombinedWareDataCntr m_DataCntr;

        private CombinedWareDataCntr m_SharedDataCntr;
        /// <summary>
        /// Receives the user-resource part of open-library combination replies.
        /// </summary>
        private MyResourcesContainer m_SharedMyResCntr;

        public event OnUpdateBookwareDelegate OnUpdateBookware;
        public event OnUpdateBookwareDelegate OnUpdateOpenBookware;

        /// <summary>
        /// When true, each combination-list reply counts toward finishing the whole-library pass.
        /// Single-book requests set it false when no pass is pending; otherwise their replies
        /// are added to the pass count.
        /// </summary>
        private bool m_UpdateAllBook = true;
        /// <summary>
        /// Single-book requests sent outside a pass whose replies have not yet arrived.
        /// </summary>
        private int m_UpBookPendingSingle;
        /// <summary>
        /// Same role as m_UpdateAllBook for the open library, with no count of single-book
        /// requests.
        /// </summary>
        private bool m_UpdateAllSharedBook = true;

        /// <summary>
        /// Replies counted so far in the current pass and the number expected; isUpdateEnd is set
        /// when they become equal.
        /// </summary>
        private int m_UpBookSum;
        private int m_UpBookCount;
        private int m_SharedUpBookSum;
        private int m_SharedUpBookCount;

        /// <summary>
        /// Set by both libraries' flows, so it turns true as soon as either reaches its end;
        /// nothing in this class sets it back to false.
        /// </summary>
        public bool isUpdateEnd = false;

        private CombinedWareToServer()
        {
            m_DataCntr = CombinedWareDataCntr.instance;
            m_SharedDataCntr = CombinedWareDataCntr.sharedInstance;
            m_SharedMyResCntr = MyResourcesContainer.sharedInstance;
        }

        /// <summary>
        /// Created on the first call and reused after.
        /// </summary>
        public static CombinedWareToServer GetInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new CombinedWareToServer();
            }

            return m_Instance;
        }
        //bPrepareOpen 是否连公开库
        public void PrepareData(bool bPrepareOpen = false)
        {
            // Cached data is loaded first because GetBookInfoFromServer copies the cached book
            // info into its request.
            m_DataCntr.LoadAllLocalCachedData();
            GetBookInfoFromServer();

            if (bPrepareOpen)
            {
                // The open library loads both of its containers before its own list request, which
                // reads m_SharedDataCntr's book info.
                m_SharedDataCntr.LoadAllLocalCachedData();
                m_SharedMyResCntr.LoadAllLocalCachedData();

                GetOpenBookInfoFromServer();
            }
        }

        public void ClientPostResult(string sRes)
        {
            //解释Json包
            JsonData oJson = null;
            try
            {
                oJson = JsonMapper.ToObject(sRes);
            }
            catch (Exception e)
            {
                oJson = null;
            }
            // An unparseable reply is dropped without advancing any counter, so a pass waiting on
            // it does not reach isUpdateEnd.
            if (oJson == null)
            {
                return;
            }

            // Reply types other than the four handled are ignored.
            string sType = (string)oJson[Reply_Type];//回应类型
            if (sType.Equals(API_GetUpdatedBookList))
            {
                UpdateBookList(oJson);
            }
            else if (sType.Equals(API_GetUpdatedOpenBookList))
                {
                    UpdateOpenBookList(oJson);
                }
                else if (sType.Equals(API_GetBookCombinationList))
                {
                    // Stored before listeners are told, so the refresh handlers see the new book.
                    UpdateCombinedWareList(oJson, m_DataCntr);
                    //刷新列表
                    if (this.OnUpdateBookware != null)
                    {
                        this.OnUpdateBookware();
                    }

                    // During a pass each reply advances m_UpBookSum. Example: three changed books
                    // plus one single-book request still pending when the pass began give
                    // m_UpBookCount 4, and the fourth reply sets isUpdateEnd. Outside a pass a
                    // reply only lowers m_UpBookPendingSingle.
                    if (m_UpdateAllBook)
                    {
                        //检测全部更新完成
                        m_UpBookSum++;
                        if (m_UpBookSum == m_UpBookCount)
                        {
                            LogHelper.Log("更新结束");

                            isUpdateEnd = true;
                        }
                    }
                    else if (m_UpBookPendingSingle > 0)
                    {
                        m_UpBookPendingSingle--;
                    }
                }
                else if (sType.Equals(API_GetOpenBookCombinationList))
                {
                    // Both containers take the same reply: the combined-ware one gets a copy
                    // without userResList, the resource one a copy without unitIds.
                    UpdateCombinedWareList(oJson, m_SharedDataCntr);

                    //刷新列表
                    if (this.OnUpdateOpenBookware != null)
                    {
                        this.OnUpdateOpenBookware();
                    }

                    // Runs after the listeners are notified, so they see the combined-ware update
                    // but not yet the resource update.
                    UpdateMyResourceList(oJson, m_SharedMyResCntr);

                    // Once GetOpenCombinedwaresByBook clears this flag, shared replies stop
                    // counting until UpdateOpenBookList sets it again.
                    if (m_UpdateAllSharedBook)
                    {
                        //检测全部更新完成
                        m_SharedUpBookSum++;

                        if (m_SharedUpBookSum == m_SharedUpBookCount)
                        {
                            LogHelper.Log("更新结束");

                            isUpdateEnd = true;
                        }
                    }
                }
        }

        /// <summary>
        /// Asks for the open library's updated book list, sending the shared container's cached
        /// book info; the reply arrives in ClientPostResult because this object is passed as the
        /// callback.
        /// </summary>
        private void GetOpenBookInfoFromServer()
        {
            JsonData jsonData = new JsonData();
            jsonData[API_Filed_Type] = API_GetUpdatedOpenBookList;
            jsonData[API_Filed_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
            JsonData bookInfoJson = m_SharedDataCntr.GetBookInfoJson();
            jsonData[API_Filed_BookInfo] = bookInfoJson[API_Filed_BookInfo];
            // The string returned by GetSignature is what gets sent as the body.
            string JsonStr = SignatureCtrl.GetSignature(ref jsonData);
            string sUrl = ChangeToServerUrl.GetNewUrl() + API_GetUpdatedOpenBookList;
            ClientToServer.Instance.SendMsg(sUrl, JsonStr, this);
        }
        //获取bookware
        private void GetBookInfoFromServer()
        {

            // Same request as the open-library one, for the user's library and its container.
            JsonData jsonData = new JsonData();
            jsonData[API_Filed_Type] = API_GetUpdatedBookList;
            jsonData[API_Filed_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
            JsonData bookInfoJson = m_DataCntr.GetBookInfoJson();
            jsonData[API_Filed_BookInfo] = bookInfoJson[API_Filed_BookInfo];
            string JsonStr = SignatureCtrl.GetSignature(ref jsonData);
            string sUrl = ChangeToServerUrl.GetNewUrl() + API_GetUpdatedBookList;
            ClientToServer.Instance.SendMsg(sUrl, JsonStr, this);

        }
        /// <summary>
        /// 解析公开库返回的数据
        /// </summary>
        /// <param name="oJson"></param>
        private void UpdateOpenBookList(JsonData oJson)
        {
            // Both shared containers get the updated list before the changed-book ids are read.
            if ((int)oJson[Reply_Code] == 0)
            {
                m_SharedDataCntr.UpdateBookInfoFromServer(oJson[Reply_Data][Reply_UpdatedOpenBookList]);
                m_SharedMyResCntr.UpdateBookInfoFromServer(oJson[Reply_Data][Reply_UpdatedOpenBookList]);

                // Changed books start a counted pass; with none, the update ends here and the
                // prompt window is closed.
                if (m_SharedDataCntr.GetUpdateBookIds().Count > 0)
                {
                    m_UpdateAllSharedBook = true;

                    GetOpenCombinedWareListFromServer();
                }
                else
                {
                    this.isUpdateEnd = true;
                    //刷新列表
                    PromptingUser.Instance.OpenWindowHit(true);
                    PromptingUser.Instance.Close();

                    LogHelper.Log("更新结束");
                }
            }
            else
            {
                // A non-zero code shows the server message and ends the update with the lists at
                // hand.
                this.isUpdateEnd = true;
                string sMsg = (string)oJson[Reply_Msg];
                PromptingUser.Instance.ShowImageLine(sMsg, 3);
            }
        }
        /// <summary>
        /// 解析返回的数据
        /// </summary>
        /// <param name="oJson"></param>
        private void UpdateBookList(JsonData oJson)
        {
            // Same flow as UpdateOpenBookList for the user's library, with one container.
            if ((int)oJson[Reply_Code] == 0)
            {
                m_DataCntr.UpdateBookInfoFromServer(oJson[Reply_Data][Reply_UpdatedBookList]);

                if (m_DataCntr.GetUpdateBookIds().Count > 0)
                {
                    m_UpdateAllBook = true;

                    GetCombinedWareListFromServer();
                }
                else
                {
                    this.isUpdateEnd = true;
                    //刷新列表
                    PromptingUser.Instance.OpenWindowHit(true);
                    PromptingUser.Instance.Close();

                    LogHelper.Log("更新结束");
                }
            }
            else
            {
                this.isUpdateEnd = true;
                string sMsg = (string)oJson[Reply_Msg];
                PromptingUser.Instance.ShowImageLine(sMsg, 3);
            }
        }

        /// <summary>
        /// Requests one book's combination list outside the batch sent by
        /// GetCombinedWareListFromServer.
        /// </summary>
        public void GetCombinedwaresByBook(string sBookId)
        {
            // While a pass is pending this reply is counted with it. Otherwise the flag stays
            // false until a full update finds changed books again.
            if (m_UpdateAllBook && m_UpBookSum < m_UpBookCount)
            {
                // Example: a pass expecting 3 with 1 reply in gives m_UpBookCount 4, so
                // isUpdateEnd waits for this reply too.
                m_UpBookCount++;
            }
            else
            {
                // Before any pass both counters are 0, so the first call lands here; its reply
                // then only lowers m_UpBookPendingSingle.
                m_UpdateAllBook = false;
                m_UpBookPendingSingle++;
            }

            JsonData jsonData = new JsonData();
            jsonData[API_Filed_Type] = API_GetBookCombinationList;
            jsonData[API_Filed_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
            jsonData[API_Filed_BookID] = sBookId;//更新课件
            string JsonStr = SignatureCtrl.GetSignature(ref jsonData);
            string sUrl = ChangeToServerUrl.GetNewUrl() + API_GetBookCombinationList;
            ClientToServer.Instance.SendMsg(sUrl, JsonStr, this);
        }
        private void GetCombinedWareListFromServer()
        {
            // Called only when this list is non-empty, so m_UpBookCount is at least 1.
            List<string> updateBookIds = m_DataCntr.GetUpdateBookIds();

            // Counters are reset before any request is sent, since replies come back through
            // ClientPostResult. Count is the number of ids plus outstanding single-book requests.
            m_UpBookSum = 0;
            m_UpBookCount = updateBookIds.Count + m_UpBookPendingSingle;
            // Pending single-book requests are now counted by the pass, so their own counter
            // starts over.
            m_UpBookPendingSingle = 0;

            for (int i = 0; i < updateBookIds.Count; ++i)
            {
                JsonData jsonData = new JsonData();
                jsonData[API_Filed_Type] = API_GetBookCombinationList;
                jsonData[API_Filed_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
                jsonData[API_Filed_BookID] = updateBookIds[i];
                string JsonStr = SignatureCtrl.GetSignature(ref jsonData);
                string sUrl = ChangeToServerUrl.GetNewUrl() + API_GetBookCombinationList;
                ClientToServer.Instance.SendMsg(sUrl, JsonStr, this);
            }
        }

        /// <summary>
        /// Unlike GetCombinedwaresByBook, no counter records this request.
        /// </summary>
        public void GetOpenCombinedwaresByBook(string sBookId)
        {
            m_UpdateAllSharedBook = false;

            JsonData jsonData = new JsonData();
            jsonData[API_Filed_Type] = API_GetOpenBookCombinationList;
            jsonData[API_Filed_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
            jsonData[API_Filed_BookID] = sBookId;//更新课件
            string JsonStr = SignatureCtrl.GetSignature(ref jsonData);
            string sUrl = ChangeToServerUrl.GetNewUrl() + API_GetOpenBookCombinationList;
            ClientToServer.Instance.SendMsg(sUrl, JsonStr, this);
        }
        private void GetOpenCombinedWareListFromServer()
        {
            List<string> updateBookIds = m_SharedDataCntr.GetUpdateBookIds();

            // Reset before any request goes out, as in GetCombinedWareListFromServer.
            m_SharedUpBookSum = 0;
            m_SharedUpBookCount = updateBookIds.Count;

            for (int i = 0; i < updateBookIds.Count; ++i)
            {
                JsonData jsonData = new JsonData();
                jsonData[API_Filed_Type] = API_GetOpenBookCombinationList;
                jsonData[API_Filed_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
                jsonData[API_Filed_BookID] = updateBookIds[i];
                string JsonStr = SignatureCtrl.GetSignature(ref jsonData);
                string sUrl = ChangeToServerUrl.GetNewUrl() + API_GetOpenBookCombinationList;
                ClientToServer.Instance.SendMsg(sUrl, JsonStr, this);
            }
        }

        /// <summary>
        /// Copies the reply by serialising and re-parsing it, then nulls data[sKey] in the copy, so
        /// the original reply stays whole for the other container. Returns null when data or the
        /// key is missing; both callers check the key first.
        /// </summary>
        private JsonData RemoveInvalidKeys(JsonData oJson, string sKey)
        {
            JsonData oJsonData = null;

            if (oJson.Contains(Reply_Data) && oJson[Reply_Data].Contains(sKey))
            {
                oJsonData = JsonMapper.ToObject(oJson.ToJson());
                oJsonData[Reply_Data][sKey] = null;
            }

            return oJsonData;
        }

        private void UpdateCombinedWareList(JsonData oJson, CombinedWareDataCntr oDataCntr)
        {
            if ((int)oJson[Reply_Code] == 0)
            {
                string sBookId = (string)oJson[Reply_Data][Reply_BookID];
                string sMaxUpdateTime = (string)oJson[Reply_Data][Reply_maxUpdateTime];
                JsonData oJsonData = oJson;
                if (oJson[Reply_Data].Contains(Reply_UserResList))
                {
                    oJsonData = RemoveInvalidKeys(oJson, Reply_UserResList);
                }
                // The book's time is recorded, then the stripped reply is loaded into memory and
                // saved.
                oDataCntr.UpdateBookTime(sBookId, sMaxUpdateTime);
                oDataCntr.LoadOneBookList(sBookId, oJsonData);
                oDataCntr.SaveOneBookList(sBookId, oJsonData);
            }
            else
            {
                string sMsg = (string)oJson[Reply_Msg];
                PromptingUser.Instance.ShowImageLine(sMsg, 3);
            }
        }

        private void UpdateMyResourceList(JsonData oJson, MyResourcesContainer oDataCntr)
        {
            // A non-zero code is ignored here; UpdateCombinedWareList already showed its message
            // for the same reply.
            if ((int)oJson[Reply_Code] == 0)
            {
                string sBookId = (string)oJson[Reply_Data][Reply_BookID];
                string sMaxUpdateTime = (string)oJson[Reply_Data][Reply_maxUpdateTime];
                JsonData oJsonData = oJson;
                if (oJson[Reply_Data].Contains(Reply_UnitIds))
                {
                    oJsonData = RemoveInvalidKeys(oJson, Reply_UnitIds);
                }
                oDataCntr.UpdateBookTime(sBookId, sMaxUpdateTime);
                oDataCntr.LoadOneBookList(sBookId, oJsonData);
                oDataCntr.SaveOneBookList(sBookId, oJsonData);
            }
        }
    }
}
