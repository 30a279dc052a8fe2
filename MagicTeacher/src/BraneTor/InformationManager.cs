/*
 * Keeps the server's message list in memory, merges new server batches into it, and saves and
 * restores it per phone number as a JSON file. ReadMsg ignores a batch whose maxDate equals the
 * last stored one. Otherwise it puts the batch's messages from the last 30 days in front of the
 * existing ones. SaveMsg writes the list with its read flags, and ReadSaveMsg restores it, again
 * dropping messages older than 30 days. All state is static, so every caller shares one list and
 * one maxDate.
 */
using System;
using System.Collections.Generic;
using LitJson;

namespace BraneTor
{
    #region InformationManager["消息数据管理类"]
    public class InformationManager
    {
        /// <summary>
        /// Newest send time reported by the server, kept as the raw string and compared by exact
        /// text in ReadMsg. It stays null until a batch or a saved file sets it, and the getter
        /// then returns a fixed fallback date string.
        /// </summary>
        private static string s_MaxDate;

        public static string maxDate
        {
            get
            {
                if (s_MaxDate == null)
                    return "2010-01-30 10:30:55";
                return s_MaxDate;
            }
        }

        static List<ServerMsg> s_ServerMsg = new List<ServerMsg>();

        public static List<ServerMsg> serverMsg
        {
            get { return s_ServerMsg; }
        }

        /// <summary>
        /// 服务器传过来的数据
        /// </summary>
        /// <param name="oJD"></param>
        /// <returns></returns>
        public static bool ReadMsg(JsonData oJD)
        {
            int nCount = int.Parse(oJD["data"]["count"].ToString());
            LogHelper.Log("ReadMsg"+nCount);
            // 表示是否允许更新版本
            bool bAllowUpdateVersion = true;
            if (nCount > 0)
            {
                string sMaxDate = oJD["data"]["maxDate"].ToString();
                // Exact string match: the same maxDate twice means no new messages, so the list is
                // left untouched and false is returned.
                if (s_MaxDate == sMaxDate)
                {
                    bAllowUpdateVersion = false;
                    return false;
                }
                s_MaxDate = sMaxDate;    //将服务器传过来的时间保存 用于比较
                //当前时间减去30天的时间，剩余的为只需要的数据
                DateTime oDateTime = DateTime.Now.AddDays(-30);
                // A maxDate older than 30 days means the whole batch is stale; s_MaxDate has
                // already been updated by this point, but the list is kept.
                bool bInsertTimeResult = CompareTime(oDateTime, s_MaxDate);
                if (!bInsertTimeResult)
                    return false;
                // The old messages are copied out before clearing so that the new batch can go
                // first; e.g. old [A,B] plus a batch with recent X,Y gives [X,Y,A,B]. Nothing
                // removes a resent message from the copy, so it would appear twice.
                ServerMsg[] oTempServerMsg = s_ServerMsg.ToArray();
                s_ServerMsg.Clear();
                for (int i = 0; i < oJD["data"]["list"].Count; i++)
                {
                    string title = oJD["data"]["list"][i]["title"].ToString();
                    string content = oJD["data"]["list"][i]["content"].ToString();
                    string picUrl = oJD["data"]["list"][i]["picUrl"].ToString();
                    string linkUrl = oJD["data"]["list"][i]["linkUrl"].ToString();
                    string sendTime = oJD["data"]["list"][i]["sendTime"].ToString();
                    //将服务器传过来的一个月数据，根据时间判断，再次排除不需要的
                    bool bSendTimeResult = CompareTime(oDateTime, sendTime);
                    if (bSendTimeResult == true)
                    {
                        ServerMsg msg = new ServerMsg(title, content, picUrl, linkUrl, sendTime);
                        s_ServerMsg.Add(msg);
                    }
                }
                //将原数据放到服务器数据后端
                s_ServerMsg.AddRange(oTempServerMsg);

            }
            // True when the count is zero or the batch was merged; false only for a repeated or
            // stale maxDate.
            return bAllowUpdateVersion;
        }
        /// <summary>
        /// 保存数据到本地---[路径为:数据目录/手机号/Information/Information.m]
        /// </summary>
        /// <returns></returns>
        private static string GetPath()
        {
            // Each phone number gets its own file, so a change of user changes which saved list is
            // read and written.
            return EnvironmentPath.persistentDataPath + "/" + ClientToServer.Instance.GetUserInfo().phoneNum + "/Information/Information.m";
        }

        public static string GetPathWithoutFileName()
        {
            return EnvironmentPath.persistentDataPath + "/" + ClientToServer.Instance.GetUserInfo().phoneNum + "/Information/";
        }

        public static void SaveMsg()
        {
            // An empty list is never written, so any earlier file stays on disk unchanged.
            if (s_ServerMsg.Count == 0)
                return;

            JsonData oJWriter = new JsonData();
            oJWriter["maxDate"] = s_MaxDate;
            oJWriter["msg"] = new JsonData();
            for (int i = 0; i < s_ServerMsg.Count; i++)
            {
                string sIndex = i.ToString();
                // Messages are stored as an object keyed by the index strings "0", "1" and so on,
                // rather than as an array.
                oJWriter["msg"][sIndex] = new JsonData();
                oJWriter["msg"][sIndex]["title"] = s_ServerMsg[i].title;
                oJWriter["msg"][sIndex]["content"] = s_ServerMsg[i].content;
                oJWriter["msg"][sIndex]["picUrl"] = s_ServerMsg[i].picUrl;
                oJWriter["msg"][sIndex]["linkUrl"] = s_ServerMsg[i].linkUrl;
                oJWriter["msg"][sIndex]["sendTime"] = s_ServerMsg[i].sendTime.ToString();
                oJWriter["msg"][sIndex]["isRead"] = s_ServerMsg[i].isRead;
            }
            LogHelper.Log(GetPath());
            FileHelper.WriteText(GetPath(), oJWriter.ToJson());
        }

        public static void ReadSaveMsg()
        {
            string strJson = FileHelper.ReadText(GetPath());
            LogHelper.Log(GetPath());
            if (!string.IsNullOrEmpty(strJson))
            {
                // Unlike the server path in ReadMsg, parse errors here are not caught and
                // propagate to the caller.
                JsonData jd = LitJson.JsonMapper.ToObject(strJson);
                s_ServerMsg.Clear();
                s_MaxDate = jd["maxDate"].ToString();
                DateTime oDateTime = DateTime.Now.AddDays(-30);
                for (int i = 0; i < jd["msg"].Count; i++)
                {
                    string title = jd["msg"][i]["title"].ToString();
                    string content = jd["msg"][i]["content"].ToString();
                    string picUrl = jd["msg"][i]["picUrl"].ToString();
                    string linkUrl = jd["msg"][i]["linkUrl"].ToString();
                    string sendTime = jd["msg"][i]["sendTime"].ToString();
                    // isRead was written from a bool, whose text form is True or False, so only an
                    // exact True restores a message as read.
                    bool isRead = jd["msg"][i]["isRead"].ToString() == "True" ? true : false;
                    bool bResult = false;
                    bResult = CompareTime(oDateTime, sendTime);
                    LogHelper.Log(isRead.ToString());
                    if (bResult)
                    {
                        ServerMsg msg = new ServerMsg(title, content, picUrl, linkUrl, sendTime);
                        msg.isRead = isRead;
                        s_ServerMsg.Add(msg);
                    }
                }

            }
        }

        /// <summary>
        /// True only when sSendTime parses and falls after oCurDateTime; e.g. with a cutoff 30 days
        /// back, a message sent 10 days ago gives true and one sent 40 days ago gives false.
        /// Unparsable text is swallowed and gives false, so such messages are dropped.
        /// </summary>
        private static bool CompareTime(DateTime oCurDateTime, string sSendTime)
        {
            bool bResult = false;
            try
            {
                //为2010-06-06 12:00:00格式时间
                DateTime myDateTimeResult = Convert.ToDateTime(sSendTime);
                //Compare比较两个时间的大小(多个比较方法，可参考msdn) 
                //oCurDateTime此时间在myDateTimeResult之前，返回小于0的数。
                //oCurDateTime此时间在myDateTimeResult之后，返回大于0的数。
                //两时间相同，返回0。
                bResult = DateTime.Compare(oCurDateTime, myDateTimeResult) < 0;
            }
            catch { }
            return bResult;
        }
        /// <summary>
        /// 判断是否有未读消息
        /// </summary>
        /// <returns></returns>
        public static bool HasUnreadMsg()
        {
            bool bHasUnreadMsg = false;
            for (int i = 0; i < s_ServerMsg.Count; i++)
            {
                if (!s_ServerMsg[i].isRead)
                {
                    bHasUnreadMsg = true;
                    break;
                }
            }
            return bHasUnreadMsg;
        }
    }

    #endregion

    #region InformationBean["服务器传过来的消息Bean"]
    /// <summary>
    /// Only isRead can change after construction, which lets SaveMsg and ReadSaveMsg carry the read
    /// state.
    /// </summary>
    public class ServerMsg
    {
        public string title { get; private set; }
        public string content { get; private set; }
        public string picUrl { get; private set; }
        public string linkUrl { get; private set; }


        public string sendTime { get; private set; }

        public bool isRead { get; set; }

        public ServerMsg(string sTitle, string sContent, string sPicUrl, string sLinkUrl, string sSendTime)
        {
            title = sTitle;
            content = sContent;
            picUrl = sPicUrl;
            linkUrl = sLinkUrl;
            sendTime = sSendTime;
        }
    }
    #endregion
}
