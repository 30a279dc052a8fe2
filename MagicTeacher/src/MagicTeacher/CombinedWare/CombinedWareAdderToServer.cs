/*
 * Turns a list of course-combination beans into one signed addCourseCombination request per
 * bookId, and handles each reply on a separate adder instance created for that book. The reply
 * handler uses the shared CombinedWareDataCntr.instance. On code 0 it stores the book's
 * maxUpdateTime, reloads and saves that book's list from the reply, removes the batch from the
 * local cache and refreshes; any other outcome only refreshes. Callbacks subscribed on the
 * caller's instance are reached through forwarding handlers attached to each per-book adder, so
 * they fire once per book.
 */
using System;
using System.Collections.Generic;
using LitJson;
using BraneTor;

namespace MagicTeacher.CombinedWare
{
    /// <summary>
    /// Sends added entries with one addCourseCombination request per textbook, then rebuilds the
    /// cache from the reply. The callbacks receive the batch of the book that the reply belongs
    /// to.
    /// </summary>
    public class CombinedWareAdderToServer : IClientPost
    {
        #region 接口定义

        /// <summary>
        /// Serves both as the request's type value and as the path appended to the server base URL.
        /// </summary>
        private const string API_AddCourseCombination = "addCourseCombination";
        #endregion

        
        #region 接口字段

        /// <summary>
        /// Request keys; jsonData carries an array with one converted entry per bean of the book.
        /// </summary>
        private const string API_Filed_Type = "type";
        private const string API_Filed_UserID = "userId";
        private const string API_Filed_BookID = "bookId";
        private const string API_Filed_JsonData = "jsonData";
        #endregion

        #region 服务器返回值

        /// <summary>
        /// Reply keys; a code of 0 marks success, and data holds the bookId and maxUpdateTime of
        /// the book the reply covers.
        /// </summary>
        private const string Reply_Code = "code";
        private const string Reply_Msg = "msg";
        private const string Reply_Data = "data";
        private const string Reply_BookID = "bookId";
        private const string Reply_maxUpdateTime = "maxUpdateTime";
        #endregion

        #region  回调事宜

        public event CombinedWareAdd_Success OnSuccess;
        public event CombinedWareAdd_Failed OnFailed;
        #endregion

        #region 成员变量

        /// <summary>
        /// The batch this instance reports on. The sender fills it on each per-book adder. On
        /// success the reply handler deletes it from the cache, and it is passed to either
        /// callback.
        /// </summary>
        private List<CombinedWareBean> m_WareBeans;
        #endregion

        #region 外部接口
        public CombinedWareAdderToServer()
        {
            m_WareBeans = new List<CombinedWareBean>();

        }

        //实现访问网络返回处理
        #region IClientPost成员

        public void ClientPostResult(string sRes)
        {
            // Stays false for an empty reply or any nonzero code, and both fall through to the
            // failure branch.
            bool bRes = false;
            string sBookID = "";
            // An empty reply skips this block and ends in the failure branch. A reply that does
            // not parse refreshes the view, reports failure and returns early.
            if (!String.IsNullOrEmpty(sRes))
            {
                JsonData oJson = null;
                try
                {
                    oJson = JsonMapper.ToObject(sRes);
                }
                catch (System.Exception)
                {
                    oJson = null;
                }
                if (oJson == null)
                {
                    CombinedWareDataCntr.instance.RefreshData();
                    if (OnFailed != null)
                    {
                        OnFailed(this.m_WareBeans);
                    }
                    return;
                }
                // The cache update runs in a fixed order: the book time first, then the in-memory
                // list is loaded from the reply and written to storage.
                if ((int)oJson[Reply_Code] == 0)
                {
                    bRes = true;
                    sBookID = (String)oJson[Reply_Data][Reply_BookID];
                    string sMaxTime = (String)oJson[Reply_Data][Reply_maxUpdateTime];
                    CombinedWareDataCntr.instance.UpdateBookTime(sBookID, sMaxTime);
                    CombinedWareDataCntr.instance.LoadOneBookList(sBookID, oJson);
                    CombinedWareDataCntr.instance.SaveOneBookList(sBookID, oJson);

                }
            }

            if (bRes)
            {
                // The batch leaves the local cache only after the server's list for the book has
                // been loaded and saved; the refresh then follows.
                CombinedWareDataCntr.instance.cacheData.Delete(this.m_WareBeans);
                CombinedWareDataCntr.instance.RefreshData();

                if (OnSuccess != null)
                {
                    OnSuccess(this.m_WareBeans);
                }
            }
            else
            {
                //添加时，将原数据库重新读取到界面中，去除新添加数据的展示
                CombinedWareDataCntr.instance.RefreshData();

                if (OnFailed != null)
                {
                    OnFailed(this.m_WareBeans);
                }
            }
        }
        #endregion


        /// <summary>
        /// 发布一件智汇备课缓存数据到服务器
        /// </summary>
        /// <param name="oWareBean">智汇备课信息</param>
        /// <param name="bNeedSave">是否先保存到缓存</param>
        public void PublishCombinedWareToServer(CombinedWareBean oWareBean, Boolean bNeedSave)
        {
            //先保存一份
            if (bNeedSave)
            {
                // With bNeedSave the bean enters the cache before sending; a successful reply
                // later deletes it again as part of the batch.
                CombinedWareDataCntr.instance.cacheData.Add(oWareBean);
            }

            List<CombinedWareBean> oWareBeans = new List<CombinedWareBean>();
            oWareBeans.Add(oWareBean);
            this.PublishCombinedWareToServer(oWareBeans);
        }

        public void PublishCombinedWareToServer(List<CombinedWareBean> oWareBeans)
        {
            //先构建一个Book为键的Dic，而Dic的Data是List型数据
            Dictionary<string, List<JsonData>> oDic_Book2Combined = new Dictionary<string, List<JsonData>>();
            Dictionary<string, List<CombinedWareBean>> oDic_Book2CombinedBeans = new Dictionary<string, List<CombinedWareBean>>();
            // Groups beans by bookId, keeping input order within each book. Example: books A, A, B
            // yield two requests, A with two entries and B with one; an empty list sends nothing.
            for (int i = 0; i < oWareBeans.Count; i++)
            {
                string sBookID = oWareBeans[i].bookId;
                JsonData oWareJson = CombinedWareDataCntr.instance.ConvertToJson(oWareBeans[i]);

                if (oDic_Book2Combined.ContainsKey(sBookID))
                {
                    oDic_Book2Combined[sBookID].Add(oWareJson);
                    oDic_Book2CombinedBeans[sBookID].Add(oWareBeans[i]);
                }
                else
                {
                    List<JsonData> oJsons = new List<JsonData>();
                    oJsons.Add(oWareJson);
                    oDic_Book2Combined.Add(sBookID, oJsons);

                    List<CombinedWareBean> oDataBeans = new List<CombinedWareBean>();
                    oDataBeans.Add(oWareBeans[i]);
                    oDic_Book2CombinedBeans.Add(sBookID, oDataBeans);
                }
            }

            //再遍历Dic进行打包发送
            foreach (KeyValuePair<string, List<JsonData>> oItemData in oDic_Book2Combined)
            {
                //构造整个要传送的json数据信息
                JsonData oData = new JsonData();
                oData[API_Filed_Type] = API_AddCourseCombination;
                oData[API_Filed_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
                oData[API_Filed_BookID] = oItemData.Key;

                // Adding items to a fresh JsonData makes jsonData a JSON array.
                oData[API_Filed_JsonData] = new JsonData();
                foreach (JsonData oJsonItem in oItemData.Value)
                {
                    oData[API_Filed_JsonData].Add(oJsonItem);
                }

                //进行消息串的签名并发送
                string sSend = SignatureCtrl.GetSignature(ref oData);
                // Signing takes oData by reference and returns the string to send; the URL is the
                // server base plus the request name.
                string sHttp = ChangeToServerUrl.GetNewUrl() + API_AddCourseCombination;

                //需要记录当前的json对象信息
                // Each book's reply goes to its own adder, which holds that book's beans and
                // passes its callbacks on to this one.
                CombinedWareAdderToServer oAdder = new CombinedWareAdderToServer();
                oAdder.m_WareBeans.AddRange(oDic_Book2CombinedBeans[oItemData.Key]);
                // The forwarders read this instance's events only when a reply arrives, so
                // handlers added after sending are still reached.
                oAdder.OnSuccess += (oBeans) => { if (OnSuccess != null) OnSuccess(oBeans); };
                oAdder.OnFailed += (oBeans) => { if (OnFailed != null) OnFailed(oBeans); };
                // The per-book adder, not this instance, receives the reply.
                ClientToServer.Instance.SendMsg(sHttp, sSend, oAdder, null);
            }
        }

        #endregion
    }
}
