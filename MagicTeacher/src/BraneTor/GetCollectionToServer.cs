/*
 * Downloads the user's favorites and rewrites the local favorites file, folding in local changes
 * that have not been synced yet. GetInformation posts a signed getPcFavorite request carrying the
 * last server update time, which is kept in time.n under CollectionManager.m_FileRootPath. When
 * the reply has code "0" and isUpdate "1", ClientPostResult does three things. It saves the new
 * time and deserializes the course, microCourse, ppt and userResources lists. If the increment
 * file exists, it merges each list with CollectionManager's increments through MergeAndSort, then
 * writes the lists to CollectionManager.m_ConfigFile. OnLoadEnd fires at the end unless a
 * non-empty reply fails to parse.
 */
using MagicTeacher.Src.Business.Collection;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// 获取收藏数据

namespace BraneTor
{
    class GetCollectionToServer : IClientPost
    {
        private static GetCollectionToServer s_Instance = null;

        public delegate void OnLoadEndHandler();

        public OnLoadEndHandler OnLoadEnd;

        private string m_Url;

        private static string m_FileRootPath;

        private static string m_ConfigFile;

        public static GetCollectionToServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new GetCollectionToServer();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// The static paths are captured when Instance first builds the object, so
        /// CollectionManager.m_FileRootPath must be set before that first access; later changes to
        /// it are not picked up.
        /// </summary>
        private GetCollectionToServer()
        {
            m_FileRootPath = CollectionManager.m_FileRootPath;
            m_ConfigFile = m_FileRootPath + "time.n";
        }

        /// <summary>
        /// Re-formats the stored time as yyyy-MM-dd HH:mm:ss, or returns an empty string when
        /// time.n does not exist yet; text that Convert.ToDateTime cannot parse throws here.
        /// </summary>
        private string GetUpdateTime()
        {
            string oretValue = "";
            if (FileHelper.FileExists(m_ConfigFile))
            {
                oretValue = Convert.ToDateTime(FileHelper.ReadText(m_ConfigFile)).ToString("yyyy-MM-dd HH:mm:ss");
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

            oPostToJsonDes["type"] = "getPcFavorite";
            oPostToJsonDes["userId"] = ClientToServer.Instance.GetUserInfo().appUserID;
            // On the first sync no time is stored, so an empty update value is sent.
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
            // The string returned by GetSignature, not the JsonData, is what SendMsg posts.
            string sPostString = SignatureCtrl.GetSignature(ref oPostToJsonDes);

            m_Url = ChangeToServerUrl.GetUrlForGetFavorite();

            // Passing this object as the callback routes the reply back into ClientPostResult.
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
                // Unless code is "0" and isUpdate is "1", neither time.n nor the favorites file is
                // touched.
                if (KjProject["code"].ToString() == "0" && KjProject["data"]["isUpdate"].ToString() == "1")
                {
                    // The server's update time is stored first; the next GetInformation call sends
                    // it as the update value.
                    FileHelper.WriteText(m_ConfigFile, KjProject["data"]["update"].ToString());
                    LitJson.JsonData item = new LitJson.JsonData();
                    // Each LitJson node is turned back into JSON text so Newtonsoft can map it
                    // onto a CollectionBean list.
                    List<CollectionBean> courseList = JsonConvert.DeserializeObject<List<CollectionBean>>(KjProject["data"]["course"].ToJson());
                    List<CollectionBean> microCourseList = JsonConvert.DeserializeObject<List<CollectionBean>>(KjProject["data"]["microCourse"].ToJson());
                    List<CollectionBean> pptList = JsonConvert.DeserializeObject<List<CollectionBean>>(KjProject["data"]["ppt"].ToJson());
                    List<CollectionBean> resourcesList = JsonConvert.DeserializeObject<List<CollectionBean>>(KjProject["data"]["userResources"].ToJson());
                    // Local increments are merged only while the increment file exists, each list
                    // with the dictionary entry under the same key.
                    if (FileHelper.FileExists(CollectionManager.m_IncrementInfoFile))
                    {
                        Dictionary<string, List<CollectionBean>> IncrementInfo = CollectionManager.Instance.GetIncrementInfo();
                        this.MergeAndSort(IncrementInfo["course"], ref courseList);
                        this.MergeAndSort(IncrementInfo["microCourse"], ref microCourseList);
                        this.MergeAndSort(IncrementInfo["ppt"], ref pptList);
                        this.MergeAndSort(IncrementInfo["userResources"], ref resourcesList);
                    }
                    // Each merged list is serialized by Newtonsoft and parsed back into LitJson,
                    // so all four can be written as one object keyed like the server data.
                    item["course"] = LitJson.JsonMapper.ToObject(JsonConvert.SerializeObject(courseList));
                    item["microCourse"] = LitJson.JsonMapper.ToObject(JsonConvert.SerializeObject(microCourseList));
                    item["ppt"] = LitJson.JsonMapper.ToObject(JsonConvert.SerializeObject(pptList));
                    item["userResources"] = LitJson.JsonMapper.ToObject(JsonConvert.SerializeObject(resourcesList));
                    item.ToJson();
                    FileHelper.WriteJson(CollectionManager.m_ConfigFile, item.ToJson());
                }
            }
            if (OnLoadEnd != null)
            {
                OnLoadEnd();
            }
        }

        /// <summary>
        /// Merges local increment entries (oDicList) into the server list oList, then sorts oList
        /// newest first by create. On a resId match where the local create is not earlier than the
        /// server one, status "1" replaces the server entry and any other status removes it. An
        /// unmatched local entry is added only with status "1". Unparsable create text makes
        /// Convert.ToDateTime throw.
        /// </summary>
        public void MergeAndSort(List<CollectionBean> oDicList, ref List<CollectionBean> oList)
        {
            for (int i = 0; i < oDicList.Count; i++)
            {
                bool find = false;
                // The scan runs from the end and stops at the first resId match, so only the last
                // matching server entry is compared.
                for (int j = oList.Count - 1; j >= 0; j--)
                {
                    if (oDicList[i].resId.Equals(oList[j].resId))
                    {
                        DateTime createDic = Convert.ToDateTime(oDicList[i].create);
                        DateTime createList = Convert.ToDateTime(oList[j].create);
                        int result = DateTime.Compare(createDic, createList);
                        // A local entry older than the server entry changes nothing, but it still
                        // counts as found and is not appended.
                        if (result >= 0)
                        {
                            if (oDicList[i].status == "1")
                            {
                                oList[j] = oDicList[i];
                            }
                            else
                            {
                                oList.RemoveAt(j);
                            }
                        }
                        find = true;
                        break;
                    }
                }
                // Example: a local entry with resId A and status "1" and no server A is appended;
                // one with resId B and status "0" and no server B is dropped.
                if (oDicList[i].status == "1" && !find)
                {
                    oList.Add(oDicList[i]);
                }
            }
            if (oList == null || oList.Count == 0)
            {
                return;
            }
            // Bubble sort on create. Adjacent entries swap when the left one is earlier, so the
            // list ends newest first and equal times keep their order. Example: creates 1, 3, 2
            // become 3, 1, 2 and then 3, 2, 1 in the first pass. Both create strings are parsed
            // again on every comparison.
            for (int i = 0; i < oList.Count - 1; ++i)
            {
                for (int j = 0; j < oList.Count - 1 - i; ++j)
                {
                    DateTime createOne = Convert.ToDateTime(oList[j].create);
                    DateTime createTwo = Convert.ToDateTime(oList[j + 1].create);
                    int result = DateTime.Compare(createOne, createTwo);
                    if (result < 0)
                    {
                        CollectionBean temp = oList[j];
                        oList[j] = oList[j + 1];
                        oList[j + 1] = temp;
                    }
                }
            }
        }
    } // End GetCollectionToServer
} // End 命名空间
