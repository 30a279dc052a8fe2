/*
 * Sends four kinds of signed request about course combinations (batch edits per book, design URL,
 * video URL and open status) and receives every reply on the same instance. ClientPostResult
 * parses the reply and dispatches on its type field to one handler per kind; an empty or
 * unparseable reply, or an unknown type, fires no callback. Each setter stores its bean and value
 * in fields that the matching handler reads back, so a second call of the same kind before its
 * reply arrives replaces what the first reply will report. Edits go out as one request per bookId,
 * and m_WareBeans keeps the sent beans until each book's reply removes its share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using BraneTor;


namespace MagicTeacher.CombinedWare
{
    /// <summary>
    /// 处理资料的信息的网络接口
    /// </summary>
    public class CombinedWareEditorToServer : IClientPost
    {
        #region 服务端接口定义
        /// <summary>
        /// Each name is both the request type and the path appended to the server base URL; the
        /// reply's type field must echo one of them for ClientPostResult to route it.
        /// </summary>
        private const string API_EditCourseCombination = "editCourseCombination";
        private const string API_SetCombinationDesign = "setCombinationDesign";
        private const string API_SetCombinationVideo = "setCombinationVideo";
        private const string API_SetCombinationStatus = "setCombinationStatus";
        #endregion

        #region 服务端接口字段
        private const string API_Field_Type = "type";
        private const string API_Field_UserID = "userId";
        private const string API_Field_BookID = "bookId";
        private const string API_Field_CombinationId = "combinationId";
        private const string API_Field_Design = "design";
        private const string API_Field_Vedio = "video";
        private const string API_Field_IsOpen = "isOpen";
        private const string API_Field_JsonData = "jsonData";
        /// <summary>
        /// A reply carrying auditMsg equal to 1 is reported to the success callbacks as needing
        /// audit; an absent key or any other value means false.
        /// </summary>
        private const string API_Field_AuditMsg = "auditMsg";
        #endregion

        #region 接口返回值

        private const string Reply_Code = "code";
        private const string Reply_Msg = "msg";
        private const string Reply_Data = "data";
        private const string Reply_BookID = "bookId";
        private const string Reply_maxUpdateTime = "maxUpdateTime";
        #endregion

        #region 回调事宜
        /// <summary>
        /// 资料修改成功外部回调
        /// </summary>
        public event CombinedWareEdit_Success OnSuccess;
        /// <summary>
        /// 资料修改失败外部回调
        /// </summary>
        public event CombinedWareEdit_Failed OnFailed;
        /// <summary>
        /// 资料设置成功回调
        /// </summary>
        public event AfterSetCombinedwareFileOK OnSetSuccess;
        /// <summary>
        /// Receives the bean plus either the URL that was sent or, for open status, a failure
        /// message.
        /// </summary>
        public event AfterSetCombinedwareFile OnSetFailed;
        #endregion

        #region 成员变量
        /// <summary>
        /// 当前发送的智汇备课信息
        /// </summary>
        private List<CombinedWareBean> m_WareBeans;
        /// <summary>
        /// 视频信息
        /// </summary>
        private CombinedWareBean m_VedioBean;
        /// <summary>
        /// 电子教案信息
        /// </summary>
        private CombinedWareBean m_DesignBean;
        /// <summary>
        /// 公开状态信息
        /// </summary>
        private CombinedWareBean m_StatusBean;
        #endregion

        #region 私有变量
        /// <summary>
        /// Kept so the reply handlers can hand the sent URL back through the callbacks.
        /// </summary>
        private string m_DesignUrl = "";
        private string m_VedioUrl = "";
        #endregion

        #region 外部接口
        public CombinedWareEditorToServer()
        {
            this.m_WareBeans = new List<CombinedWareBean>();
        }

        #region 内部函数接口

        /// <summary>
        /// Success needs both the echoed type and a code of 0. Neither callback fires if no design
        /// bean has been set.
        /// </summary>
        private void DoOnSetDesign(JsonData oJson)
        {
            bool bOk = false;
            if (oJson[API_Field_Type].ToString() == API_SetCombinationDesign
                && (int)oJson[Reply_Code] == 0)
            {
                bOk = true;
            }

            if (bOk)
            {
                if (m_DesignBean != null && OnSetSuccess != null)
                {
                    // Example: a reply with auditMsg 1 passes true; one without the key passes
                    // false.
                    bool IsNeedAudit = (oJson.Contains(API_Field_AuditMsg) && (int)oJson[API_Field_AuditMsg] == 1) ? true : false;
                    OnSetSuccess(m_DesignBean, m_DesignUrl, IsNeedAudit);
                }
            }
            else
            {
                if (m_DesignBean != null && OnSetFailed != null)
                {
                    OnSetFailed(m_DesignBean, m_DesignUrl);
                }
            }
        }

        /// <summary>
        /// Mirrors the design handler for the video request, reporting m_VedioBean and m_VedioUrl.
        /// </summary>
        private void DoOnSetVedio(JsonData oJson)
        {
            bool bOk = false;
            if (oJson[API_Field_Type].ToString() == API_SetCombinationVideo
                && (int)oJson[Reply_Code] == 0)
            {
                bOk = true;
            }

            if (bOk)
            {
                if (m_VedioBean != null && OnSetSuccess != null)
                {
                    bool IsNeedAudit = (oJson.Contains(API_Field_AuditMsg) && (int)oJson[API_Field_AuditMsg] == 1) ? true : false;
                    OnSetSuccess(m_VedioBean, m_VedioUrl,IsNeedAudit);
                }
            }
            else
            {
                if (m_VedioBean != null && OnSetFailed != null)
                {
                    OnSetFailed(m_VedioBean, m_VedioUrl);
                }
            }
        }

        /// <summary>
        /// On success the bean's openFlag is overwritten with the server's isOpen value. The
        /// success callback then gets a fixed message and no audit flag rather than anything from
        /// the reply.
        /// </summary>
        private void DoOnSetStatus(JsonData oJson)
        {
            bool bOk = false;
            string sMsg = "智汇备课设置公开失败";
            if (oJson[API_Field_Type].ToString() == API_SetCombinationStatus
                && (int)oJson[Reply_Code] == 0)
            {
                bOk = true;
                // Example: SetOpenStatus2Server(bean, 1) sends "1" as a string; a reply whose
                // data.isOpen is 1 sets openFlag to 1.
                m_StatusBean.openFlag = (int)oJson[Reply_Data][API_Field_IsOpen];
                sMsg = oJson[Reply_Msg].ToString();
            }
            if (bOk)
            {
                if (m_StatusBean != null && OnSetSuccess != null)
                {
                    OnSetSuccess(m_StatusBean, "感谢辛勤的园丁！审核通过后其他老师可见", false);
                }
            }
            else
            {
                if (m_StatusBean != null && OnSetFailed != null)
                {
                    // On failure the callback carries a fixed failure text in place of a URL.
                    OnSetFailed(m_StatusBean, sMsg);
                }
            }
        }

        /// <summary>
        /// Handles one book's edit reply. On code 0 the book time, the in-memory list and the
        /// stored list are updated from the reply before that book's beans are taken out of the
        /// pending list and the cache.
        /// </summary>
        private void DoOnEditCombinedware(JsonData oJson)
        {
            bool bRes = false;
            string sBookID = "";
            if ((int)oJson[Reply_Code] == 0)
            {
                bRes = true;
                sBookID = (String)oJson[Reply_Data][Reply_BookID];
                string sMaxTime = (String)oJson[Reply_Data][Reply_maxUpdateTime];
                CombinedWareDataCntr.instance.UpdateBookTime(sBookID, sMaxTime);
                CombinedWareDataCntr.instance.LoadOneBookList(sBookID, oJson);
                CombinedWareDataCntr.instance.SaveOneBookList(sBookID, oJson);
            }

            if (bRes)
            {
                // Example: pending A1, A2, B1 and a reply for book B give oBookBeans = [B1] and
                // leave [A1, A2] pending; only B1 is deleted from the cache.
                List<CombinedWareBean> oBookBeans = m_WareBeans.Where(b => b.bookId == sBookID).ToList();
                m_WareBeans.RemoveAll(b => b.bookId == sBookID);
                CombinedWareDataCntr.instance.cacheData.Delete(oBookBeans);
                CombinedWareDataCntr.instance.RefreshData();
                if (OnSuccess != null)
                {
                    bool IsNeedAudit = (oJson.Contains(API_Field_AuditMsg) && (int)oJson[API_Field_AuditMsg] == 1) ? true : false;
                    // The success callback gets only this book's beans.
                    OnSuccess(oBookBeans, IsNeedAudit);
                }
            }
            else
            {
                //修改失败时，将原数据库重新读取到界面中
                CombinedWareDataCntr.instance.RefreshData();

                if (OnFailed != null)
                {
                    // The failure callback receives every bean still pending, which can include
                    // books whose replies have not yet arrived.
                    OnFailed(this.m_WareBeans);
                }
            }
        }
        #endregion

        //实现访问网络返回处理
        #region IClientPost成员

        public void ClientPostResult(string sRes)
        {
            JsonData oJson = null;
            if (!String.IsNullOrEmpty(sRes))
            {
                try
                {
                    oJson = JsonMapper.ToObject(sRes);
                }
                catch (System.Exception)
                {
                    oJson = null;
                }
            }
            if (oJson == null)
            {
                return;
            }

            // Types not listed here are ignored.
            string sType = oJson[API_Field_Type].ToString();
            if (sType == API_EditCourseCombination)
            {
                DoOnEditCombinedware(oJson);
            }
            else if (sType == API_SetCombinationDesign)
            {
                DoOnSetDesign(oJson);
            }
            else if (sType == API_SetCombinationVideo)
            {
                DoOnSetVedio(oJson);
            }
            else if (sType == API_SetCombinationStatus)
            {
                DoOnSetStatus(oJson);
            }
        }

        #endregion
        /// <summary>
        /// 发送一件智汇备课到服务器
        /// </summary>
        /// <param name="oWareBean">智汇备课ITEM</param>
        /// <param name="bNeedSave">是否先保存到缓存</param>
        public void PublishCombinedWareToServer(CombinedWareBean oWareBean, Boolean bNeedSave)
        {
            //先保存一份
            if (bNeedSave)
            {
                // With bNeedSave the bean enters the cache first; a successful edit reply deletes
                // it from the cache again.
                CombinedWareDataCntr.instance.cacheData.Add(oWareBean);
            }

            List<CombinedWareBean> oWareBeans = new List<CombinedWareBean>();
            oWareBeans.Add(oWareBean);
            this.PublishCombinedWaresToServer(oWareBeans);
        }

        /// <summary>
        /// 发送多件智汇备课到服务器
        /// </summary>
        /// <param name="oWareBeans">智汇备课item数组</param>
        public void PublishCombinedWaresToServer(List<CombinedWareBean> oWareBeans)
        {
            //先构建一个Book为键的Dic，而Dic的Data是List型数据
            Dictionary<string, List<JsonData>> oDic_Book2Combined = new Dictionary<string, List<JsonData>>();
            Dictionary<string, List<CombinedWareBean>> oDic_Book2CombinedBeans = new Dictionary<string, List<CombinedWareBean>>();
            // Grouping by bookId keeps input order within a book; an empty list clears the pending
            // list and sends nothing.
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
            m_WareBeans.Clear();
            // The pending list was reset just above, so it holds only this call's beans; beans
            // from an earlier call are no longer tracked.
            foreach (KeyValuePair<string, List<JsonData>> oItemData in oDic_Book2Combined)
            {
                //构造整个要传送的json数据信息
                JsonData oData = new JsonData();
                oData[API_Field_Type] = API_EditCourseCombination;
                oData[API_Field_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
                oData[API_Field_BookID] = oItemData.Key;

                // Adding items to a fresh JsonData turns jsonData into an array, one entry per
                // bean of the book.
                oData[API_Field_JsonData] = new JsonData();
                foreach (JsonData oJsonItem in oItemData.Value)
                {
                    oData[API_Field_JsonData].Add(oJsonItem);
                }

                //进行消息串的签名并发送
                string sSend = SignatureCtrl.GetSignature(ref oData);
                // Signing takes oData by reference; the URL is the server base from
                // ChangeToServerUrl plus the request name.
                string sHttp = ChangeToServerUrl.GetNewUrl() + API_EditCourseCombination;

                //需要记录当前的json对象信息
                // Each book's beans are kept until its reply picks them out by bookId.
                m_WareBeans.AddRange(oDic_Book2CombinedBeans[oItemData.Key]);
                // All book requests share this instance as receiver, which is why the edit handler
                // picks beans out by bookId.
                ClientToServer.Instance.SendMsg(sHttp, sSend, this, null);
            }
        }

        /// <summary>
        /// 修改视频链接到服务器
        /// </summary>
        /// <param name="oWareBean">智汇备课信息</param>
        /// <param name="sUrl">视频链接</param>
        public void SetVideoUrl2Server(CombinedWareBean oWareBean, string sUrl)
        {
            // A null bean sends nothing and fires no callback; the same holds for the other
            // setters.
            if (oWareBean == null)
            {
                return;
            }
            m_VedioBean = oWareBean;

            JsonData oData = new JsonData();
            oData[API_Field_Type] = API_SetCombinationVideo;
            oData[API_Field_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
            oData[API_Field_CombinationId] = m_VedioBean.id;
            oData[API_Field_Vedio] = sUrl;
            // The URL is remembered for the reply; both it and the bean are overwritten by each
            // call.
            m_VedioUrl = sUrl;

            //进行消息串的签名并发送
            string sSend = SignatureCtrl.GetSignature(ref oData);
            string sHttp = ChangeToServerUrl.GetNewUrl() + API_SetCombinationVideo;

            ClientToServer.Instance.SendMsg(sHttp, sSend, this, null);
        }

        /// <summary>
        /// 修改电子教案到服务器
        /// </summary>
        /// <param name="oWareBean">智汇备课信息</param>
        /// <param name="sUrl">电子教案链接</param>
        public void SetDesignUrl2Server(CombinedWareBean oWareBean, string sUrl)
        {
            if (oWareBean == null)
            {
                return;
            }
            m_DesignBean = oWareBean;

            JsonData oData = new JsonData();
            oData[API_Field_Type] = API_SetCombinationDesign;
            oData[API_Field_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
            oData[API_Field_CombinationId] = m_DesignBean.id;
            oData[API_Field_Design] = sUrl;
            m_DesignUrl = sUrl;

            //进行消息串的签名并发送
            string sSend = SignatureCtrl.GetSignature(ref oData);
            string sHttp = ChangeToServerUrl.GetNewUrl() + API_SetCombinationDesign;

            ClientToServer.Instance.SendMsg(sHttp, sSend, this, null);
        }

        /// <summary>
        /// 修改公开状态
        /// </summary>
        /// <param name="oWareBean">智汇备课信息</param>
        /// <param name="nOpenFlag">公开标志</param>
        public void SetOpenStatus2Server(CombinedWareBean oWareBean, int nOpenFlag)
        {
            if (oWareBean == null)
            {
                return;
            }
            m_StatusBean = oWareBean;

            JsonData oData = new JsonData();
            oData[API_Field_Type] = API_SetCombinationStatus;
            oData[API_Field_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
            oData[API_Field_CombinationId] = m_StatusBean.id;
            // The open flag goes out as its decimal string, while the reply's isOpen is read back
            // as an int.
            oData[API_Field_IsOpen] = nOpenFlag.ToString();

            //进行消息串的签名并发送
            string sSend = SignatureCtrl.GetSignature(ref oData);
            string sHttp = ChangeToServerUrl.GetNewUrl() + API_SetCombinationStatus;

            ClientToServer.Instance.SendMsg(sHttp, sSend, this, null);
        }
        #endregion
    }
}
