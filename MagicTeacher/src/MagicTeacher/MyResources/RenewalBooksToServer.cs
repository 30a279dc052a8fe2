/*
 * A singleton that sends a user's edited resource list for one book as a signed "editUsersRes"
 * request and applies the reply. GetUpdateInfoFromServer builds the payload with one jsonData
 * entry per UpLoadInfo and posts it through ClientToServer, which calls ClientPostResult with the
 * reply. A numeric code of zero makes it update the book's time, reload and save that book's list
 * in MyResourcesContainer, and raise OnSuccess. An empty or unparsable reply, or a non-zero code,
 * raises OnFailure; a non-zero code also shows the server's message first.
 */
using BraneTor;
using System;
using System.Collections.Generic;

namespace MagicTeacher.MyResources
{
    /// <summary>
    /// 我的资源修改书本上传服务器
    /// </summary>
    class RenewalBooksToServer : IClientPost
    {  

        public delegate void RenewSuccess();
        public event RenewSuccess OnSuccess;

        public delegate void RenewFail();
        public event RenewFail OnFailure;

        /// <summary>
        /// Request field names; the nested names describe each element of the jsonData array.
        /// </summary>
        private const string API_Field_Type = "type";
        private const string API_Field_UserID = "userId";
        private const string API_Field_BookID = "bookId";
        private const string API_Field_JsonData = "jsonData";
        private const string API_Field_JsonData_ResourceId = "resId";
        private const string API_Field_JsonData_Url = "url";
        private const string API_Field_JsonData_Size = "size";
        private const string API_Field_JsonData_ResType = "resType";


        private const string API_Type = "editUsersRes";




        //返回的消息数据
        private const string Reply_Type = "type";
        private const string Reply_Code = "code";
        private const string Reply_Msg = "msg";
        private const string Reply_Data = "data";
        private const string Reply_UpdatedBookList = "updatedBookList";
        private const string Reply_BookID = "bookId";
        private const string Reply_maxUpdateTime = "maxUpdateTime";


        private string m_Url;

        private MyResourcesContainer m_DataCntr;

        public static RenewalBooksToServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new RenewalBooksToServer();
                }
                return s_Instance;
            }
        }
        private static RenewalBooksToServer s_Instance = null;


        private RenewalBooksToServer()
        {
            // The shared container is captured once, so every reply updates the same
            // MyResourcesContainer instance.
            m_DataCntr = MyResourcesContainer.Instance;
        }

        /// <summary>
        /// 修改书本上传服务器，获取更新后的书本数据
        /// </summary>
        public void GetUpdateInfoFromServer(List<UpLoadInfo> oList, string sBookId = "")
        {
            LitJson.JsonData jData = new LitJson.JsonData();
            jData[API_Field_Type] = API_Type;
            jData[API_Field_BookID] = sBookId;
            // The user id is read from UserMsgToServer's current user info, so a user must be
            // logged in before this is called.
            jData[API_Field_UserID] = UserMsgToServer.Instance.userInfo.appUserID;

            jData[API_Field_JsonData] = new LitJson.JsonData();
            foreach (UpLoadInfo one in oList)
            {
                LitJson.JsonData jTemp = new LitJson.JsonData();
                jTemp[API_Field_JsonData_ResourceId] = one.sResId;
                jTemp[API_Field_JsonData_Url] = one.sUrl;
                jTemp[API_Field_JsonData_ResType] = one.sResType;
                jTemp[API_Field_JsonData_Size] = one.sSize;
                // Adding turns jsonData into an array, with one object per UpLoadInfo in list
                // order.
                jData[API_Field_JsonData].Add(jTemp);
            }

            string sSendData = SignatureCtrl.GetSignature(ref jData);

            m_Url = ChangeToServerUrl.GetUrlForMyResourcesUpdateUserRes();
            // The reply is delivered to ClientPostResult through the IClientPost interface.
            ClientToServer.Instance.SendMsg(m_Url, sSendData, (IClientPost)this);
        }

        /// <summary>
        /// 获取更新后的书本数据, 处理书本数据
        /// </summary>
        /// <param name="sRes"></param>
        public void ClientPostResult(string sRes)
        {
            bool bIsSuccess = false;
            // An empty reply, or one that fails to parse, skips straight to raising OnFailure.
            if (!string.IsNullOrEmpty(sRes))
            {
                LitJson.JsonData jSonRes = null;
                try
                {
                    jSonRes = LitJson.JsonMapper.ToObject(sRes);

                }
                catch (Exception)
                {
                    jSonRes = null;
                }

                if (jSonRes != null)
                {
                    // The cast expects code to be a number; data.bookId and data.maxUpdateTime are
                    // read as text whether sent as strings or numbers. A code of another type
                    // throws here, outside the parse try block.
                    int iCode = (int)jSonRes[Reply_Code];
                    if (iCode == 0)
                    {
                        //=== 修改本地的书本的最新时间
                        string sBookId = jSonRes[Reply_Data][Reply_BookID].ToString();
                        string sMaxUpdateTime = jSonRes[Reply_Data][Reply_maxUpdateTime].ToString();
                        // The stored update time is changed first. The book list is then reloaded
                        // in memory and saved locally, both from the whole reply.
                        m_DataCntr.UpdateBookTime(sBookId, sMaxUpdateTime);

                        //=== 处理 脚本数据 :=== 更新资源内存数据
                        m_DataCntr.LoadOneBookList(sBookId, jSonRes);

                        //=== 处理 脚本数据 ：=== 保存数据到本地
                        m_DataCntr.SaveOneBookList(sBookId, jSonRes);

                        bIsSuccess = true;
                    }
                    else
                    {
                        // The server's msg is shown to the user before OnFailure is raised.
                        string sMsg = (string)jSonRes[Reply_Msg];
                        BraneTor.PromptingUser.Instance.ShowImageLine(sMsg, 3);
                    }                    
                }
            }

            // Each reply that gets this far raises exactly one of the two events.
            if (bIsSuccess)
            {
                if (OnSuccess != null)
                {
                    OnSuccess();
                }
            }
            else
            {
                if (OnFailure != null)
                {
                    OnFailure();
                }
            }
            
        }
    }
}
