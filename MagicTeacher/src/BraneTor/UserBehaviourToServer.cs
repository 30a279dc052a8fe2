/*
 * Uploads the usage record built by UserBehaviourDataCtr and, on a confirming reply, tells that
 * singleton to discard its cached copy. SendUserData flattens the record into LitJson JsonData and
 * posts it through ClientToServer with this object as the reply target. ClientPostResult then
 * parses the reply.
 */
using LitJson;

namespace BraneTor
{
    /// <summary>
    /// 全局日志统计
    /// </summary>
    public class UserBehaviourToServer : IClientPost
    {
        #region 异步取数

        /// <summary>
        /// 用户行为数据发送
        /// </summary>
        /// <param name="sessionDataRoot"></param>
        public void SendUserData(UserBehaviourData sessionDataRoot)
        {
            JsonData jd = new JsonData();
            jd["type"] = "addCourseUsage";
            jd["userId"] = sessionDataRoot.userId;
            jd["clientId"] = sessionDataRoot.clientId;
            jd["deviceId"] = sessionDataRoot.deviceId;
            jd["pressId"] = sessionDataRoot.pressId;
            jd["versionId"] = sessionDataRoot.versionId;
            // sessionData is built as a JSON object keyed by index strings, not as an array. For
            // example, two entries give {"0":{...},"1":{...}}.
            jd["sessionData"] = new JsonData();
            var sessionDataList = sessionDataRoot.sessionDataList;
            // Needs a non-null sessionDataList. DealLocalData checks this before sending.
            for (int i = 0; i < sessionDataList.Count; i++)
            {
                var index = i.ToString();
                jd["sessionData"][index] = new JsonData();
                jd["sessionData"][index]["book"] = sessionDataList[i].book;
                jd["sessionData"][index]["chapter"] = sessionDataList[i].chapter;
                jd["sessionData"][index]["courseCode"] = sessionDataList[i].courseCode;
                jd["sessionData"][index]["courseTitle"] = sessionDataList[i].courseTitle;
                jd["sessionData"][index]["pageClickTimes"] = sessionDataList[i].pageClickTimes;
                jd["sessionData"][index]["playTimes"] = sessionDataList[i].playTimes;
                jd["sessionData"][index]["cumulativeUsageTime"] = sessionDataList[i].cumulativeUsageTime;
                // The date field is sent under the name using_date.
                jd["sessionData"][index]["using_date"] = sessionDataList[i].date;
            }

            string sData = jd.ToJson().ToString();
            ClientToServer.Instance.SendMsg(ChangeToServerUrl.UserBehaviourUrl(), sData, this);
        }

        public void ClientPostResult(string sRes)
        {
            LogHelper.Log(sRes);
            // An empty or unparsable reply returns silently and leaves the cache to be resent
            // later.
            if (string.IsNullOrEmpty(sRes))
            {
                return;
            }
            JsonData oJObject = null;
            try
            {
                oJObject = JsonMapper.ToObject(sRes);
            }
            catch (System.Exception err)
            {
                oJObject = null;
            }

            if (oJObject == null)
            {
                return;
            }

            // Clear runs only when the reply type is addUserBehavior and code is "0". Any other
            // reply keeps the data, so it goes out again with the next qualifying update.
            if (oJObject["type"].ToString() == "addUserBehavior" && oJObject["code"].ToString() == "0")
            {
                UserBehaviourDataCtr.Instence.Clear();
            }
        }

        #endregion 异步取数
    }
}
