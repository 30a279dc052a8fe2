/*
 * Deletes one course combination on the server by sending a signed delCourseCombination request
 * with the bean's bookId and id, and handles the reply on the same instance. On code 0 it stores
 * the book's maxUpdateTime, reloads and saves that book's list from the reply, deletes the
 * remembered bean from the local cache, refreshes and raises OnSuccess. An empty reply, a parse
 * error or a nonzero code raises OnFailed. The callbacks carry no arguments, so m_WareBean, set by
 * the send and read on success, is the only link between request and reply.
 */
using System;
using LitJson;
using BraneTor;

namespace MagicTeacher.CombinedWare
{
    /// <summary>
    /// 处理资料的信息的网络接口
    /// </summary>
    public class CombinedWareRemoverToServer : IClientPost
    {
        #region 服务端接口定义
        private const string API_DelCourseCombination = "delCourseCombination";
        #endregion

        #region 服务端接口字段
        private const string API_Filed_Type = "type";
        private const string API_Filed_UserID = "userId";
        private const string API_Filed_BookID = "bookId";
        /// <summary>
        /// Receives the id of a single bean, not a list.
        /// </summary>
        private const string API_Filed_CombinationIds = "combinationIds";
        #endregion

        #region 接口返回值

        private const string Reply_Code = "code";
        private const string Reply_Msg = "msg";
        private const string Reply_Data = "data";
        private const string Reply_BookID = "bookId";
        private const string Reply_maxUpdateTime = "maxUpdateTime";
        #endregion

        #region 回调事宜
        public event CombinedWareDelete_Success OnSuccess;
        public event CombinedWareDelete_Failed OnFailed;
        #endregion

        #region 成员变量
        /// <summary>
        /// The bean of the last delete sent; a second send before the first reply replaces it.
        /// </summary>
        private CombinedWareBean m_WareBean;
        #endregion

        #region 外部接口
        public CombinedWareRemoverToServer()
        {
            m_WareBean = null;
        }

        //实现访问网络返回处理
        #region IClientPost成员

        public void ClientPostResult(string sRes)
        {
            bool bRes = false;
            string sBookID = "";
            // An empty reply reports failure. A reply that does not parse also reports failure.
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
                    if (OnFailed != null)
                    {
                        OnFailed();
                    }
                    return;
                }
                // If parsing yields null without an exception, neither callback fires.
                if (oJson == null)
                {
                    return;
                }
                // The cache update order is the book time, then loading the list from the reply,
                // then saving it.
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
                // The bean leaves the local cache only after the server's list for its book has
                // been stored.
                CombinedWareDataCntr.instance.cacheData.Delete(this.m_WareBean);
                CombinedWareDataCntr.instance.RefreshData();

                if (OnSuccess != null)
                {
                    OnSuccess();
                }
            }
            else
            {
                if (OnFailed != null)
                {
                    OnFailed();
                }
            }
        }
        #endregion


        /// <summary>
        /// 发送删除智汇备课到服务器
        /// </summary>
        /// <param name="oWareBean">智汇备课信息</param>
        public void DeleteCombinedWareToServer(CombinedWareBean oWareBean)
        {
            // A null bean returns without sending or raising any callback.
            if (oWareBean == null)
            {
                return;
            }
            this.m_WareBean = oWareBean;

            //构造整个要传送的json数据信息
            JsonData oData = new JsonData();
            oData[API_Filed_Type] = API_DelCourseCombination;
            oData[API_Filed_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
            // bookId goes with the request, and the reply's data.bookId selects which book's list
            // gets reloaded.
            oData[API_Filed_BookID] = oWareBean.bookId;
            oData[API_Filed_CombinationIds] = oWareBean.id;

            //进行消息串的签名并发送
            string sSend = SignatureCtrl.GetSignature(ref oData);
            string sHttp = ChangeToServerUrl.GetNewUrl() + API_DelCourseCombination;
            ClientToServer.Instance.SendMsg(sHttp, sSend, this, null);
        }

        #endregion
    }
}
