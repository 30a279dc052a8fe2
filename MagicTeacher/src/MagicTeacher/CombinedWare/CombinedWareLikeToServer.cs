/*
 * Sends a like for one combined courseware item and reports the outcome through the OnSuccess and
 * OnFailed events. ThumbUpCombinedWareToServer remembers the bean and posts a signed
 * likeCombination request to GetNewUrl() with the API name appended. ClientPostResult raises
 * OnFailed for an empty reply or a nonzero code. On code 0 it updates the remembered bean's
 * likeNum and raises OnSuccess, but only when the reply's combinationId equals the bean's id. Each
 * instance remembers one bean, so a second like sent before the first reply replaces it.
 */
using BraneTor;

using System;

namespace MagicTeacher.CombinedWare
{
    class CombinedWareLikeToServer : BraneTor.IClientPost
    {
        #region 接口常量
        // 接口字符串
        private const string API_LikeCombination = "likeCombination";

        // 字段
        private const string API_Field_Type = "type";

        private const string API_Field_UserID = "userId";

        private const string API_Filed_CombinationID = "combinationId";

        private const string API_Filed_JsonData = "jsonData";

        // 收到的消息
        private const string Reply_Code = "code";

        private const string Reply_Msg = "msg";

        private const string Reply_Data = "data";

        private const string Reply_CombinationID = "combinationId";

        private const string Reply_LikeNum = "likeNum";
        #endregion

        /// <summary>
        /// 成功回调
        /// </summary>
        public event CombinedWareLike_Success OnSuccess;

        /// <summary>
        /// 失败回调
        /// </summary>
        public event CombinedWareLike_Failed OnFailed;

        /// <summary>
        /// Holds the bean from the latest ThumbUpCombinedWareToServer call; the reply's
        /// combinationId is matched against its id, and both events receive it.
        /// </summary>
        private CombinedWareBean m_CombinedWareBean;

        public CombinedWareLikeToServer()
        {
            m_CombinedWareBean = null;
        }

        public void ClientPostResult(string sRes)
        {
            if (!string.IsNullOrEmpty(sRes))
            {
                LitJson.JsonData gRes = null;
                try
                {
                    gRes = LitJson.JsonMapper.ToObject(sRes);
                }
                catch (Exception)
                {
                    gRes = null;
                }
                // A reply that fails to parse raises neither event.
                if (gRes != null)
                {
                    // The code is read as a JSON number here, not compared as text as in the sync
                    // requests.
                    int nResItemCode = (int)gRes[Reply_Code];
                    if (nResItemCode == 0)
                    {
                        string oWareBeanProtoId = (string)gRes[Reply_Data][Reply_CombinationID];
                        if (m_CombinedWareBean != null
                            && m_CombinedWareBean.id == oWareBeanProtoId)
                        {
                            // likeNum is copied onto the bean only when OnSuccess has a
                            // subscriber.
                            if (OnSuccess != null)
                            {
                                m_CombinedWareBean.likeNum = (int)gRes[Reply_Data][Reply_LikeNum];
                                OnSuccess(m_CombinedWareBean);
                            }
                        }
                    }
                    else
                    {
                        if (OnFailed != null)
                        {
                            OnFailed(m_CombinedWareBean);
                        }
                    }
                }
            }
            else if (OnFailed != null)
            {
                OnFailed(m_CombinedWareBean);
            }
        }

        public void ThumbUpCombinedWareToServer(CombinedWareBean oWareBean)
        {
            // A null bean sends nothing and keeps the previously remembered bean.
            if (oWareBean == null) return;

            m_CombinedWareBean = oWareBean;

            LitJson.JsonData oPostData = new LitJson.JsonData();
            oPostData[API_Field_Type] = API_LikeCombination;
            oPostData[API_Field_UserID] = ClientToServer.Instance.GetUserInfo().appUserID;
            oPostData[API_Filed_CombinationID] = oWareBean.id;

            string PstStrDes = SignatureCtrl.GetSignature(ref oPostData);
            // The endpoint is the base URL from GetNewUrl() followed directly by
            // "likeCombination".
            string sUrl = ChangeToServerUrl.GetNewUrl() + API_LikeCombination;

            ClientToServer.Instance.SendMsg(sUrl, PstStrDes, this, null);
        }
    }
}
