/*
 * Sends a request that assigns existing resources to a book and unit, then brings every affected
 * book up to date. ChangeInfoFromServer records the top-level book id and each entry's book id in
 * m_BookIDs before posting. ClientPostResult applies the book returned in the reply to the
 * container. It then asks RefreshBookToServer to re-fetch each other recorded book. m_BookIDs is
 * instance state shared by the two calls, so calling ChangeInfoFromServer again before a reply
 * arrives replaces the set that reply will refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BraneTor;
using LitJson;

namespace MagicTeacher.MyResources
{
    internal class ChangeMyResourceToServer : IClientPost
    {


        private const string API_Field_Type = "type";
        private const string API_Field_UserID = "userId";
        private const string API_Field_BookID = "bookId";
        private const string API_Field_JsonData = "jsonData";

        /// <summary>
        /// Per-entry keys: the resource id, and the book and unit given for it.
        /// </summary>
        private const string API_Field_JsonData_ResourcesID = "resId";

        private const string API_Field_JsonData_BookID = "bookId";
        private const string API_Field_JsonData_UnitId = "unitId";

        /// <summary>
        /// The value placed in the type field to name this request.
        /// </summary>
        private const string API_Type = "changeUsersRes";

        private const string Reply_Type = "type";
        private const string Reply_Code = "code";
        private const string Reply_Msg = "msg";
        private const string Reply_Data = "data";
        private const string Reply_BookID = "bookId";
        private const string Reply_maxUpdateTime = "maxUpdateTime";

        public delegate void ChangeMyResourceSuccess();

        public event ChangeMyResourceSuccess OnSuccess;
        private string m_Url = null;
        private MyResourcesContainer m_DataCntr = null;
        private static ChangeMyResourceToServer s_Instance = null;
        /// <summary>
        /// Distinct book ids touched by the current request. It is rebuilt by each
        /// ChangeInfoFromServer call and read by ClientPostResult.
        /// </summary>
        private List<string> m_BookIDs = null;


        public static ChangeMyResourceToServer Instance
        {
            get
            {
                if (null == s_Instance)
                {
                    s_Instance = new ChangeMyResourceToServer();
                }
                return s_Instance;
            }
        }


        private ChangeMyResourceToServer()
        {
            m_DataCntr = MyResourcesContainer.Instance;
            m_BookIDs = new List<string>();
        }

        /// <summary>
        /// sBookId defaults to an empty string. It is always the first id in m_BookIDs and is sent
        /// as the top-level bookId.
        /// </summary>
        public void ChangeInfoFromServer(List<ChangeInfo> oList, string sBookId = "")
        {

            // Clearing first keeps ids from an earlier request out of this request's refresh set.
            m_BookIDs.Clear();
            m_BookIDs.Add(sBookId);
            JsonData oJson = new JsonData();
            oJson[API_Field_Type] = API_Type;
            oJson[API_Field_BookID] = sBookId;
            oJson[API_Field_UserID] = UserMsgToServer.Instance.userInfo.appUserID;
            oJson[API_Field_JsonData] = new JsonData();
            foreach (ChangeInfo oInfo in oList)
            {
                JsonData oTemp = new JsonData();
                oTemp[API_Field_JsonData_ResourcesID] = oInfo.sResId;
                oTemp[API_Field_JsonData_BookID] = oInfo.sBookId;
                oTemp[API_Field_JsonData_UnitId] = oInfo.sUnitId;

                oJson[API_Field_JsonData].Add(oTemp);

                // Keeps each book id once. For example, a top-level B plus three entries from book
                // A leaves [B, A], so A is refreshed only once.
                if (!m_BookIDs.Contains(oInfo.sBookId))
                {
                    m_BookIDs.Add(oInfo.sBookId);
                }
            }
            // Signs the built JSON and posts the returned string. The reply comes back through
            // ClientPostResult on this instance.
            string sCode = SignatureCtrl.GetSignature(ref oJson);
            m_Url = ChangeToServerUrl.GetUrlForMyResourcesChangeUserResChapter();
            ClientToServer.Instance.SendMsg(m_Url, sCode, this, null);
        }

        /// <summary>
        /// Empty, unparsable and null replies all show the same edit-failed prompt and raise
        /// nothing. OnSuccess is raised only on code 0; every failure drops the caller's OnSuccess
        /// handlers, so a later success does not run them.
        /// </summary>
        public void ClientPostResult(string sRes)
        {
            if (String.IsNullOrEmpty(sRes))
            {
                PromptingUser.Instance.ShowImageLine("编辑资源失败！", 3f);
                OnSuccess = null;
                return;
            }
            JsonData oJson = null;
            try
            {
                oJson = JsonMapper.ToObject(sRes);
            }
            catch (Exception)
            {
                PromptingUser.Instance.ShowImageLine("编辑资源失败！", 3f);
                oJson = null;
                OnSuccess = null;
                return;
            }
            if (oJson == null)
            {
                PromptingUser.Instance.ShowImageLine("编辑资源失败！", 3f);
                OnSuccess = null;
                return;
            }
            // Requires code to be present. On success, data must hold bookId and maxUpdateTime as
            // strings.
            if ((int)oJson[Reply_Code] == 0)
            {
                PromptingUser.Instance.ShowImageLine("编辑保存成功！", 3f);
                string sBookID = (string)oJson[Reply_Data][Reply_BookID];
                string sMaxTime = (string)oJson[Reply_Data][Reply_maxUpdateTime];
                // The returned book is stored from this reply in the order time, load, save.
                m_DataCntr.UpdateBookTime(sBookID, sMaxTime);
                m_DataCntr.LoadOneBookList(sBookID, oJson);
                m_DataCntr.SaveOneBookList(sBookID, oJson);
                // Each other recorded book gets its own refresh request. With [B, A] and a reply
                // for B, only A is re-fetched. With a reply for C, both B and A are.
                foreach (string sId in m_BookIDs)
                {
                    if (!sId.Equals(sBookID))
                    {
                        RefreshBookToServer.Instance.RefreshPrimalBookInfoFromServer(sId);
                    }
                }
                if (null != OnSuccess)
                {
                    OnSuccess();
                }
            }
            else
            {
                string sMsg = (string)oJson[Reply_Msg];
                PromptingUser.Instance.ShowImageLine(sMsg, 3f);
                OnSuccess = null;
            }
        }
    }
}
