/*
 * Uploads a batch of new resource entries for one book unit to the server. When the server accepts
 * them, the container's copy of that book is replaced with the server's reply. A caller takes the
 * shared instance, subscribes to OnSuccess or OnFailure, and then calls AddResourceInfoFromServer.
 * The reply arrives later through ClientPostResult, because this object is handed to
 * ClientToServer as the reply handler. The reply handler never looks back at the request. It
 * updates whichever book id the server returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BraneTor;
using LitJson;

namespace MagicTeacher.MyResources
{
    internal class AdditionMyResourceToServer : IClientPost
    {
        /// <summary>
        /// Top-level request keys. The entries themselves go in an array under jsonData.
        /// </summary>
        private const string API_Field_Type = "type";
        private const string API_Field_UserID = "userId";
        private const string API_Field_BookID = "bookId";
        private const string API_Field_JsonData = "jsonData";

        /// <summary>
        /// Keys set on each entry inside jsonData.
        /// </summary>
        private const string API_Field_JsonData_Title = "title";
        private const string API_Field_JsonData_Url = "url";
        private const string API_Field_JsonData_UnitId = "unitId";
        private const string API_Field_JsonData_Size = "size";
        private const string API_Field_JsonData_IsOpen = "isOpen";
        private const string API_Field_JsonData_ResType = "resType";
        
        /// <summary>
        /// The value placed in the type field to name this request.
        /// </summary>
        private const string API_Type = "addUsersRes";

        private const string Reply_Type = "type";
        private const string Reply_Code = "code";
        private const string Reply_Msg = "msg";
        private const string Reply_Data = "data";
        private const string Reply_BookID = "bookId";
        private const string Reply_maxUpdateTime = "maxUpdateTime";

        public delegate void AddResourceSuccess();
        public event AddResourceSuccess OnSuccess;
        public delegate void AddResourceFail();
        public event AddResourceFail OnFailure;

        private string m_Url = null;
        private MyResourcesContainer m_DataCntr = null;
        /// <summary>
        /// Created on first access to Instance, with no locking.
        /// </summary>
        private static AdditionMyResourceToServer s_Instance = null;


        public static AdditionMyResourceToServer Instance
        {
            get
            {
                if (null == s_Instance)
                {
                    s_Instance = new AdditionMyResourceToServer();
                }
                return s_Instance;
            }
        }


        private AdditionMyResourceToServer()
        {
            // Every reply below writes into this shared container, the same one the other request
            // classes use.
            m_DataCntr = MyResourcesContainer.Instance;
            
        }

        /// <summary>
        /// Every entry gets the same sUnitId, and the other entry fields come from each UpLoadInfo.
        /// The outcome is reported through the events, not returned here.
        /// </summary>
        public void AddResourceInfoFromServer(List<UpLoadInfo> oInfo, string sBookId, string sUnitId)
        {
            //组织成json数据，然后发送到服务器,并修改数据

            JsonData oJson = new JsonData();
            oJson[API_Field_Type] = API_Type;
            oJson[API_Field_UserID] = UserMsgToServer.Instance.userInfo.appUserID;
            oJson[API_Field_BookID] = sBookId;
            // Starts as an untyped JsonData. With LitJson, the first Add below turns it into an
            // array.
            oJson[API_Field_JsonData] = new JsonData();
            foreach (UpLoadInfo uInfo in oInfo)
            {
                JsonData oTemp = new JsonData();
                oTemp[API_Field_JsonData_Title] = uInfo.sTitle;
                oTemp[API_Field_JsonData_Url] = uInfo.sUrl;
                oTemp[API_Field_JsonData_UnitId] = sUnitId;
                oTemp[API_Field_JsonData_Size] = uInfo.sSize;
                oTemp[API_Field_JsonData_IsOpen] = uInfo.sIsOpen;
                oTemp[API_Field_JsonData_ResType] = uInfo.sResType;
                oJson[API_Field_JsonData].Add(oTemp);
            }

            // GetSignature takes the built JSON by ref and returns the string that is actually
            // posted.
            string sCode = SignatureCtrl.GetSignature(ref oJson);
            m_Url = ChangeToServerUrl.GetUrlForMyResourcesUpload();
            // Passes this object as the reply handler and null as the extra state, so the reply is
            // handled by ClientPostResult with no per-request data.
            ClientToServer.Instance.SendMsg(m_Url, sCode, this, null);
        }

        /// <summary>
        /// Only a reply that parses and has code 0 counts as success. Empty or unparsable replies
        /// raise OnFailure with no prompt. A non-zero code shows the server's msg and then raises
        /// OnFailure. Handlers stay subscribed after a failure.
        /// </summary>
        public void ClientPostResult(string sRes)
        {
            Boolean bSuccess = false;
            if (!String.IsNullOrEmpty(sRes))
            {
                JsonData oJson = null;
                try
                {
                    oJson = JsonMapper.ToObject(sRes);
                }
                catch (Exception)
                {
                    oJson = null;
                }
                if (oJson != null)
                {
                    // On success, data must hold bookId and maxUpdateTime as strings. The whole
                    // reply, not just data, goes to the container.
                    if ((int)oJson[Reply_Code] == 0)
                    {
                        string sBookID = (string)oJson[Reply_Data][Reply_BookID];
                        string sMaxTime = (string)oJson[Reply_Data][Reply_maxUpdateTime];
                        // The book time is updated first. The same reply is then passed to the
                        // container's load call and its save call, in that order.
                        m_DataCntr.UpdateBookTime(sBookID, sMaxTime);
                        m_DataCntr.LoadOneBookList(sBookID, oJson);
                        m_DataCntr.SaveOneBookList(sBookID, oJson);
                        bSuccess = true;
                    }
                    else
                    {
                        string sMsg = (string)oJson[Reply_Msg];
                        PromptingUser.Instance.ShowImageLine(sMsg, 3f);
                    }
                }
            }

            if (bSuccess)
            {
                if (null != OnSuccess)
                {
                    OnSuccess();
                }
            }
            else
            {
                if (null != OnFailure)
                {
                    OnFailure();
                }
            }
        }
    }
}
