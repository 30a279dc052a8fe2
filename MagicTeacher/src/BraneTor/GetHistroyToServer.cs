/*
 * Downloads the user's history records and rewrites the local history file, merging in locally
 * recorded increments. GetInformation sends a signed getPcHistory request with the last update
 * time kept in time.n under HistoryManager.m_FileRootPath. On code "0" with isUpdate "1",
 * ClientPostResult stores the new time and reads the course, microCourse, ppt and userResources
 * lists. When the increment file exists, it merges each list with HistoryManager's increments
 * keyed by HistoryType, then writes the result to HistoryManager.m_ConfigFile. AddHistoryToServer
 * uploads and deletes those same increments. OnLoadEnd fires at the end unless a non-empty reply
 * fails to parse.
 */
using MagicTeacher.Src.Business.History;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// 获取历史记录数据

namespace BraneTor
{
    class GetHistroyToServer : IClientPost
    {
        private static GetHistroyToServer s_Instance = null;

        public delegate void OnLoadEndHandler();

        public OnLoadEndHandler OnLoadEnd;

        private string m_Url;

        private static string m_FileRootPath;

        private static string m_ConfigFile;

        public static GetHistroyToServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new GetHistroyToServer();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// The static paths are captured when Instance first builds the object, so
        /// HistoryManager.m_FileRootPath must already be set at that point; later changes to it are
        /// not seen.
        /// </summary>
        private GetHistroyToServer()
        {
            m_FileRootPath = HistoryManager.m_FileRootPath;
            m_ConfigFile = m_FileRootPath + "time.n";
        }

        /// <summary>
        /// Re-formats the stored time as yyyy-MM-dd HH:mm:ss, or returns an empty string before the
        /// first successful sync; unparsable text in time.n makes Convert.ToDateTime throw.
        /// </summary>
        private string GetUpdateTime()
        {
            string oretValue = "";
            if (FileHelper.FileExists(m_ConfigFile))
            {
                oretValue = Convert.ToDateTime(
                FileHelper.ReadText(m_ConfigFile)).ToString("yyyy-MM-dd HH:mm:ss");
            }
            return oretValue;
        }

        public void GetInformation()
        {
            GetUpdateInfoFromServer();
        }

        private void GetUpdateInfoFromServer()
        {
            LitJson.JsonData oPostToJsonDes = new LitJson.JsonData();

            oPostToJsonDes["type"] = "getPcHistory";
            oPostToJsonDes["userId"] = ClientToServer.Instance.GetUserInfo().appUserID;
            // An empty update value is sent when time.n does not exist.
            oPostToJsonDes["update"] = GetUpdateTime();

            string appid;

            if (ChangeToServerUrl.isTorravioPublisher)
            {
                appid = "YOUR_PC_APP_ID_1";
            }
            else
            {
                appid = "YOUR_PC_APP_ID_2";
            }
            oPostToJsonDes["appid"] = appid;
            // The signed string returned here is the request body; the JsonData is not posted
            // itself.
            string sPostString = SignatureCtrl.GetSignature(ref oPostToJsonDes);

            m_Url = ChangeToServerUrl.GetUrlForGetHistory();

            BraneTor.ClientToServer.Instance.SendMsg(m_Url, sPostString, this);
        }

        public void ClientPostResult(string sRes)
        {
            if (!string.IsNullOrEmpty(sRes))
            {
                LitJson.JsonData KjProject = null;
                try
                {
                    KjProject = LitJson.JsonMapper.ToObject(sRes.ToString());
                }
                catch (Exception)
                {
                    KjProject = null;
                }
                if (KjProject == null)
                {
                    return;
                }
                // Any other code or isUpdate leaves both time.n and the history file unchanged.
                if (KjProject["code"].ToString() == "0" && KjProject["data"]["isUpdate"].ToString() == "1")
                {
                    string updateTime = KjProject["data"]["update"].ToString();
                    // The time is saved before the lists are read; the next request sends it as
                    // the update value.
                    FileHelper.WriteText(m_ConfigFile,updateTime);

                    LitJson.JsonData item = new LitJson.JsonData();
                    // The LitJson nodes go back to JSON text so Newtonsoft can build
                    // HistoryTypeBean lists from them.
                    List<HistoryTypeBean> courseList = JsonConvert.DeserializeObject<List<HistoryTypeBean>>(KjProject["data"]["course"].ToJson());
                    List<HistoryTypeBean> microCourseList = JsonConvert.DeserializeObject<List<HistoryTypeBean>>(KjProject["data"]["microCourse"].ToJson());
                    List<HistoryTypeBean> pptList = JsonConvert.DeserializeObject<List<HistoryTypeBean>>(KjProject["data"]["ppt"].ToJson());
                    List<HistoryTypeBean> resourcesList = JsonConvert.DeserializeObject<List<HistoryTypeBean>>(KjProject["data"]["userResources"].ToJson());
                    if (FileHelper.FileExists(HistoryManager.m_IncrementInfoFile))
                    {
                        // Increments are keyed by the HistoryType enum here, while the reply and
                        // the written file use the matching string names.
                        Dictionary<HistoryType, List<HistoryTypeBean>> IncrementInfo = HistoryManager.Instance.GetIncrementInfo();
                        this.MergeAndSort(IncrementInfo[HistoryType.course], ref courseList);
                        this.MergeAndSort(IncrementInfo[HistoryType.microCourse], ref microCourseList);
                        this.MergeAndSort(IncrementInfo[HistoryType.ppt], ref pptList);
                        this.MergeAndSort(IncrementInfo[HistoryType.userResources], ref resourcesList);
                    }
                    // The lists return to LitJson so the four of them can be written as one object
                    // under the same keys the server uses.
                    item["course"] = LitJson.JsonMapper.ToObject(JsonConvert.SerializeObject(courseList));
                    item["microCourse"] = LitJson.JsonMapper.ToObject(JsonConvert.SerializeObject(microCourseList));
                    item["ppt"] = LitJson.JsonMapper.ToObject(JsonConvert.SerializeObject(pptList));
                    item["userResources"] = LitJson.JsonMapper.ToObject(JsonConvert.SerializeObject(resourcesList));
                    item.ToJson();
                    FileHelper.WriteJson(HistoryManager.m_ConfigFile, item.ToJson());
                }
            }

            if (OnLoadEnd != null)
            {
                OnLoadEnd();
            }
        }

        /// <summary>
        /// 合并并排序增量数据
        /// </summary>
        /// <param name="oDicList">增量数据</param>
        /// <param name="oList">原始数据（会和上面数据合并）</param>
        public void MergeAndSort(List<HistoryTypeBean> oDicList, ref List<HistoryTypeBean> oList)
        {
            // On a resId match where the local create is not earlier than the server one, the local
            // entry replaces the server entry; an unmatched local entry is added. Unparsable create
            // text makes Convert.ToDateTime throw.
            for (int i = 0; i < oDicList.Count; i++)
            {
                bool find = false;
                // The scan does not stop at a match, so every server entry with the same resId is
                // compared and may be replaced.
                for (int j = 0; j < oList.Count; j++)
                {
                    if (oDicList[i].resId.Equals(oList[j].resId))
                    {
                        find = true;
                        DateTime createDic = Convert.ToDateTime(oDicList[i].create);
                        DateTime createList = Convert.ToDateTime(oList[j].create);
                        int result = DateTime.Compare(createDic, createList);
                        // There is no status check, unlike the favorites merge, so a local entry
                        // never removes a server entry.
                        if (result >= 0)
                        {
                            oList[j] = oDicList[i];
                        }
                    }
                }
                if (!find)
                    oList.Add(oDicList[i]);
            }
            if (oList == null || oList.Count == 0)
            {
                return;
            }
            // Bubble sort, newest create first, with equal times keeping their order. Example:
            // creates 5a, 5b, 9 become 5a, 9, 5b after the first pass and 9, 5a, 5b after the
            // second.
            for (int i = 0; i < oList.Count - 1; ++i)
            {
                for (int j = 0; j < oList.Count - 1 - i; ++j)
                {
                    DateTime createOne = Convert.ToDateTime(oList[j].create);
                    DateTime createTwo = Convert.ToDateTime(oList[j + 1].create);
                    int result = DateTime.Compare(createOne, createTwo);
                    if (result < 0)
                    {
                        HistoryTypeBean temp = oList[j];
                        oList[j] = oList[j + 1];
                        oList[j + 1] = temp;
                    }
                }
            }
        }
    } // End GetHistroyToServer
} // End 命名空间
