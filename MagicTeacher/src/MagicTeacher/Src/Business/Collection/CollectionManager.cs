/*
 * Keeps the current user's collected resources in two JSON files, each a dictionary from one of
 * four type keys ("course", "microCourse", "ppt", "userResources") to a list of CollectionBean
 * records. The history file holds what is collected now, and the increment file records each add
 * or removal with a status of "1" or "2" and a timestamp. Init builds the per-user paths and loads
 * both files, and the public methods reload from disk before changes. ClickCollectionBtn toggles
 * one resource between the two paths, writing both files after every change, and the increment
 * file is capped at 200 records across all types.
 */
using BraneTor;
using MagicTeacher.Models.Utils.Beans;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;


namespace MagicTeacher.Src.Business.Collection
{
    class CollectionManager
    {
        /// <summary>
        /// Matches the four type keys; a loaded file with fewer keys is replaced by empty lists.
        /// </summary>
        private const int Type_Count = 4;

        private static CollectionManager s_Instance;
        /// <summary>
        /// Created lazily on first access, and the constructor runs Init, so a user must be known
        /// by then.
        /// </summary>
        public static CollectionManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new CollectionManager();
                }
                return s_Instance;
            }
        }

        //历史配置文件的内存实例
        Dictionary<string, List<CollectionBean>> m_CollectionDic = new Dictionary<string, List<CollectionBean>>();

        //自上次同步day的增量配置文件的内存实例
        Dictionary<string, List<CollectionBean>> m_IncrementDic = new Dictionary<string, List<CollectionBean>>();

        //文件的全路径
        public static string m_FileRootPath;
        private static string m_RootFolderName;

        public static string m_IncrementInfoFile;
        public static string m_ConfigFile;


        private CollectionManager()
        {
            Init();
        }

        public void Init()
        {
            // Files live under a folder named after the app user id, so each user has separate
            // files.
            m_FileRootPath = EnvironmentPath.persistentCollectionPath + "/" + ClientToServer.Instance.GetUserInfo().appUserID + "/";
            m_RootFolderName = FileHelper.FileNameFromUrl(EnvironmentPath.persistentCollectionPath);
            // The history file is named after the last segment of the collection root path, with
            // ".d" added.
            m_ConfigFile = m_FileRootPath + m_RootFolderName + ".d";
            m_IncrementInfoFile = m_FileRootPath + "Increment.n";

            GetAllBook();
            GetIncrementInfo();
        }

        //按照书本习题仓的结构分类
        public void ClassificateFromGrade(List<CollectionBean> oList, ref Dictionary<string, List<CollectionBean>> oDic)
        {
            // Walks books, then their units, then the list from last to first; an item is added
            // under its book code when its resource maps to that unit, so items in one chapter
            // land in reverse list order.
            List<BookBean> bookBeans = BookInfoList.GetInstance().bookList;

            //遍历每个书本
            for (int i = 0; i < bookBeans.Count; i++)
            {
                List<UnitBean> unitBeans = BookInfoList.GetInstance().GetBookBean(bookBeans[i].bookId).unitList;

                //找到该书本的每个章节
                for (int j = 0; j < unitBeans.Count; j++)
                {
                    for (int k = oList.Count - 1; k >= 0;k-- )//遍历历史收藏
                    {
                        if (oList[k].bookCode.Equals(bookBeans[i].bookId))
                        {
                            //找到资源对应的章节id
                            string chapterId = BraneTor.BookMessage.Instance.GetBookInfo(bookBeans[i].bookId).GetChapterID(oList[k].resId);

                            if (unitBeans[j].unitId.Equals(chapterId))
                            {
                                if (!oDic.ContainsKey(oList[k].bookCode))
                                {
                                    oDic[oList[k].bookCode] = new List<CollectionBean>();
                                }
                                oDic[oList[k].bookCode].Add(oList[k]);
                            }
                        }
                    }
                }
            }
        }

        private int GetCollectionCount()
        {
            // Counts only the increment records, summed across all four type lists.
            Dictionary<string, List<CollectionBean>> dict = m_IncrementDic;
            int num = 0;

            List<string> keys = new List<string>(dict.Keys);

            for (int n = 0; n < keys.Count; n++)
            {
                num = num + dict[keys[n]].Count;
            }

            return num;
        }

        private void DelectEarliestInfo()
        {
            // Takes the first record of each non-empty type list as that type's candidate; all
            // four type keys must be present.
            Dictionary<string, CollectionBean> earlyTimeInfo = new Dictionary<string, CollectionBean>();

            if (m_IncrementDic["course"].Count != 0)
            {
                earlyTimeInfo["course"] = m_IncrementDic["course"][0];
            }


            if (m_IncrementDic["microCourse"].Count != 0)
            {
                earlyTimeInfo["microCourse"] = m_IncrementDic["microCourse"][0];
            }


            if (m_IncrementDic["ppt"].Count != 0)
            {
                earlyTimeInfo["ppt"] = m_IncrementDic["ppt"][0];
            }


            if (m_IncrementDic["userResources"].Count != 0)
            {
                earlyTimeInfo["userResources"] = m_IncrementDic["userResources"][0];
            }

            //取得时间最小的那组数据的键值
            List<string> keys = new List<string>(earlyTimeInfo.Keys);

            // One bubble pass that swaps whenever the left time is earlier, so the earliest
            // candidate ends up last. Example: course 09:00, ppt 08:00 gives keys [course, ppt],
            // ppt stays last, and its first record is removed.
            for (int n = 0; n < keys.Count - 1; n++)
            {
                DateTime left = Convert.ToDateTime(earlyTimeInfo[keys[n]].create);
                DateTime right = Convert.ToDateTime(earlyTimeInfo[keys[n + 1]].create);

                //返回0，则left等于right；返回正值，则left大于right；返回负值，则left小于right
                int num = DateTime.Compare(left, right);

                if (num < 0)
                {
                    string first = keys[n];
                    keys[n] = keys[n + 1];
                    keys[n + 1] = first;
                }
            }

            m_IncrementDic[keys[keys.Count - 1]].RemoveAt(0);

        }

        public Dictionary<string, List<CollectionBean>> GetIncrementInfo()
        {
            // Gives null when the file is missing; a missing file or one with fewer than four keys
            // is replaced by four empty lists and written back to disk.
            m_IncrementDic = Deserialize(m_IncrementInfoFile);

            if (m_IncrementDic == null || (m_IncrementDic.Count < Type_Count))
            {
                m_IncrementDic = new Dictionary<string, List<CollectionBean>>();
                m_IncrementDic["course"] = new List<CollectionBean>();
                m_IncrementDic["microCourse"] = new List<CollectionBean>();
                m_IncrementDic["ppt"] = new List<CollectionBean>();
                m_IncrementDic["userResources"] = new List<CollectionBean>();

                Serialize(m_IncrementDic, m_IncrementInfoFile);
            }

            return m_IncrementDic;
        }

        public Dictionary<string, List<CollectionBean>> GetAllBook()
        {
            // Same recovery as the increment file: a missing or short history file is overwritten
            // with four empty lists.
            m_CollectionDic = Deserialize(m_ConfigFile);

            if (m_CollectionDic == null || (m_CollectionDic.Count < Type_Count))
            {
                m_CollectionDic = new Dictionary<string, List<CollectionBean>>();
                m_CollectionDic["course"] = new List<CollectionBean>();
                m_CollectionDic["microCourse"] = new List<CollectionBean>();
                m_CollectionDic["ppt"] = new List<CollectionBean>();
                m_CollectionDic["userResources"] = new List<CollectionBean>();

                Serialize(m_CollectionDic, m_ConfigFile);
            }

            return m_CollectionDic;
        }

        public bool IsCollected(string sType, string sBookId, string nBeanId)
        {
            // Reloads the history file first, so changes made on disk by others are seen; sType
            // must be one of the four keys or the lookup throws.
            GetAllBook();
            if ((m_CollectionDic == null) || (m_CollectionDic.Count == 0))
            {
                return false;
            }

            List<CollectionBean> typeCollections = m_CollectionDic[sType];

            for (int index = 0; index < typeCollections.Count; ++index)
            {
                if (typeCollections[index].bookCode.Equals(sBookId) && typeCollections[index].resId.Equals(nBeanId))
                {
                    return true;
                }
            }
            return false;
        }


        public delegate void OnClickCollectionHandler(bool bCollection, List<CollectionBean> oList);
        public event OnClickCollectionHandler DoOnClickCollection;
        public bool ClickCollectionBtn(string sType, string sBookId, string nBeanId)
        {
            bool isCollected = IsCollected(sType, sBookId, nBeanId);
            // Handlers receive the state before the toggle and the "course" history list before it
            // changes, whatever sType is.
            if (DoOnClickCollection != null)
            {
                DoOnClickCollection(isCollected, m_CollectionDic["course"]);
            }

            if (isCollected)
            {
                DeleCollection(sType, sBookId, nBeanId);
            }
            else
            {
                AddCollection(sType, sBookId, nBeanId);
            }

            // Returns the state before the toggle: true means the resource was collected and has
            // just been removed.
            return isCollected;
        }

        private void AddCollection(string sType, string sBookId, string nBeanId)
        {
            //更新内存 (防止其它地方修改了，但是未同步到内存)
            m_CollectionDic = Deserialize(m_ConfigFile);
            // Both files are reloaded so this change builds on what is on disk now, not on an
            // older copy in memory.
            m_IncrementDic = Deserialize(m_IncrementInfoFile);

            if ((m_CollectionDic == null) || (m_CollectionDic.Count < Type_Count))
            {
                GetAllBook();
            }

            bool inDicFlag = false;
            // Matches on book code and resource id; an existing entry only gets a
            // new create time.
            for (int index = 0; index < m_CollectionDic[sType].Count; ++index)
			{
                CollectionBean c = m_CollectionDic[sType][index];
                if (c.bookCode.Equals(sBookId) && c.resId.Equals(nBeanId))
                {
                    //之前已经有同样的操作记录
                    m_CollectionDic[sType][index].create = NetTimeCtr.GetNowTime().ToString("yyyy-MM-dd HH:mm:ss");
                    inDicFlag = true;
                    break;
                }
			}

            // A new history record is saved with status "1" and the current network time.
            if (!inDicFlag)
            {
                CollectionBean collectionBean = new CollectionBean(sBookId, nBeanId, NetTimeCtr.GetNowTime().ToString("yyyy-MM-dd HH:mm:ss"), "1");
                m_CollectionDic[sType].Add(collectionBean);
            }
            Serialize(m_CollectionDic, m_ConfigFile);

            if ((m_IncrementDic == null) || (m_IncrementDic.Count < Type_Count))
            {
                GetIncrementInfo();
            }

            bool inIncrementFlag = false;
            // The increment record for the same book and resource is reused and set back to "1",
            // so one record tracks the latest action on that resource.
            for (int index = 0; index < m_IncrementDic[sType].Count; ++index)
            {
                CollectionBean c = m_IncrementDic[sType][index];
                if (c.bookCode.Equals(sBookId) && c.resId.Equals(nBeanId))
                {
                    //之前已经有同样的操作记录
                    m_IncrementDic[sType][index].create = NetTimeCtr.GetNowTime().ToString("yyyy-MM-dd HH:mm:ss");
                    m_IncrementDic[sType][index].status = "1";
                    inIncrementFlag = true;
                    break;
                }
            }

            if (!inIncrementFlag)
            {
                CollectionBean collectionBean = new CollectionBean(sBookId, nBeanId, NetTimeCtr.GetNowTime().ToString("yyyy-MM-dd HH:mm:ss"), "1");
                m_IncrementDic[sType].Add(collectionBean);
            }

            //如果数目已经超出200了
            if (GetCollectionCount() > 200)
            {
                DelectEarliestInfo();
            }

            Serialize(m_IncrementDic, m_IncrementInfoFile);

        }

        private void DeleCollection(string sType, string sBookId, string sBeanId)
        {
            // Works on the dictionaries in memory: the history one was just reloaded by
            // IsCollected, but the increment one is whatever was last loaded.
            List<CollectionBean> typeCollections = m_CollectionDic[sType];
            for (int index = 0; index < typeCollections.Count; ++index)
            {
                CollectionBean collection = typeCollections[index];
                if (collection.bookCode.Equals(sBookId) && collection.resId.Equals(sBeanId))
                {
                    // Removes only the first match, then writes the history file.
                    m_CollectionDic[sType].RemoveAt(index);
                    Serialize(m_CollectionDic, m_ConfigFile);
                    break;
                }
            }


            //修改增量文件
            List<CollectionBean> typeCollections2 = m_IncrementDic[sType];
            for (int index = 0; index < typeCollections2.Count; ++index)
            {
                CollectionBean collection = typeCollections2[index];
                if (collection.bookCode.Equals(sBookId) && collection.resId.Equals(sBeanId))
                {
                    //之前已经有同样的操作记录
                    m_IncrementDic[sType][index].status = "2";
                    m_IncrementDic[sType][index].create = NetTimeCtr.GetNowTime().ToString("yyyy-MM-dd HH:mm:ss");

                    Serialize(m_IncrementDic, m_IncrementInfoFile);
                    return;
                }
            }

            // With no earlier increment record, a new removal record is appended, which is not
            // counted against the 200 cap here.
            CollectionBean collectionBean = new CollectionBean(sBookId, sBeanId, NetTimeCtr.GetNowTime().ToString("yyyy-MM-dd HH:mm:ss"), "2");
            m_IncrementDic[sType].Add(collectionBean);

            Serialize(m_IncrementDic, m_IncrementInfoFile);
        }

        private static void Serialize(Dictionary<string, List<CollectionBean>> oList, string sPath)
        {
            // Uses the static root path set by Init, creating the user folder if it is missing,
            // then deletes and rewrites the whole file.
            if (!FileHelper.FileExists(m_FileRootPath))
            {
                FileHelper.CreatDirectory(m_FileRootPath);
            }
            if (FileHelper.FileExists(sPath))
            {
                File.Delete(sPath);
            }
            string jsonText = Newtonsoft.Json.JsonConvert.SerializeObject(oList);
            FileHelper.WriteJson(sPath, jsonText);
        }

        private static Dictionary<string, List<CollectionBean>> Deserialize(string sPath)
        {
            // Null means the file does not exist; callers treat null and a short dictionary the
            // same way.
            if (!FileHelper.FileExists(sPath))
            {
                return null;
            }
            string sJsonText = FileHelper.ReadText(sPath);
            Dictionary<string, List<CollectionBean>> dict =
            Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, List<CollectionBean>>>(sJsonText);

            return dict;

        }


        public string GetBookID(string sType, string sResId)
        {
            // Reads only the history dictionary in memory, and gives null if it is not loaded with
            // all four types.
            if ((m_CollectionDic == null) || (m_CollectionDic.Count < Type_Count))
            {
                return null;
            }

            List<CollectionBean> typeCollections = m_CollectionDic[sType];
            for (int index = 0; index < typeCollections.Count; ++index)
            {
                // Matches when the stored resId contains sResId as a substring, and returns the
                // book code of the first such record.
                if (typeCollections[index].resId.Contains(sResId))
                {
                    return typeCollections[index].bookCode;
                }
            }

            return null;
        }
    }
}
