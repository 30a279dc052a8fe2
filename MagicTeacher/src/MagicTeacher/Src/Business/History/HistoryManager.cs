/*
 * Keeps per-user records of opened resources in two JSON files under a folder named after the
 * user's id. Records are grouped by four history types, and each holds a book code, a resource id
 * and its creation time. AddHistory reloads the full history and an increment list from disk,
 * updates both and writes both back. Only the increment list is capped: it holds at most 200
 * entries across all types, and the earliest is dropped when the cap is passed. GetBookID reads
 * the full history held in memory.
 */
namespace MagicTeacher.Src.Business.History
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BraneTor;
    using System.IO;
    using Newtonsoft.Json;

    /// <summary>
    /// 类型归属类
    /// </summary>
    [Serializable]
    class HistoryTypeBean
    {
        /// <summary>
        /// Creation time is kept as text and parsed back with Convert.ToDateTime when the earliest
        /// increment entry is sought, so this format must stay parseable.
        /// </summary>
        public string create = NetTimeCtr.GetNowTime().ToString("yyyy-MM-dd HH:mm:ss");
        public HistoryTypeBean(string sBookId, string nBeanId)
        {
            this.bookCode = sBookId;
            this.resId = nBeanId;
        }

        public string bookCode
        {
            get;
            set;
        }

        public string resId
        {
            get;
            set;
        }
    }

    class HistoryManager
    {
        /// <summary>
        /// The number of HistoryType keys each file must hold. A loaded dictionary with fewer keys
        /// is replaced.
        /// </summary>
        private const int Type_Count = 4;
        private static HistoryManager s_Instanc;
        public static HistoryManager Instance
        {
            get
            {
                if (s_Instanc == null)
                {
                    s_Instanc = new HistoryManager();
                }
                return s_Instanc;
            }
        }

        private Dictionary<HistoryType, List<HistoryTypeBean>> m_HistroyDic = new Dictionary<HistoryType, List<HistoryTypeBean>>();
        private Dictionary<HistoryType, List<HistoryTypeBean>> m_IncrementDic = new Dictionary<HistoryType, List<HistoryTypeBean>>();
        public static string m_FileRootPath;
        private static string m_RootFolderName;
        public static string m_IncrementInfoFile;
        public static string m_ConfigFile;

        private HistoryManager()
        {
            Init();
        }

        public void Init()
        {
            // Files go under persistentHistoryPath/appUserID/, so each user has separate history.
            // The config file is named from FileHelper.FileNameFromUrl applied to the root path,
            // plus ".d".
            m_FileRootPath = EnvironmentPath.persistentHistoryPath + "/" + ClientToServer.Instance.GetUserInfo().appUserID + "/";
            m_RootFolderName = FileHelper.FileNameFromUrl(EnvironmentPath.persistentHistoryPath);
            m_ConfigFile = m_FileRootPath + m_RootFolderName + ".d";
            m_IncrementInfoFile = m_FileRootPath + "Increment.n";
            
            GetHistoryDic();
            GetIncrementInfo();
        }

        public Dictionary<HistoryType, List<HistoryTypeBean>> GetIncrementInfo()
        {
            m_IncrementDic = Deserialize(m_IncrementInfoFile);
            // A missing file gives null. Either null or fewer than four types resets the data to
            // four empty lists and writes that to disk, discarding whatever was stored.
            if (m_IncrementDic == null || m_IncrementDic.Count < Type_Count)
            {
                m_IncrementDic = new Dictionary<HistoryType, List<HistoryTypeBean>>();
                m_IncrementDic[HistoryType.course] = new List<HistoryTypeBean>();
                m_IncrementDic[HistoryType.microCourse] = new List<HistoryTypeBean>();
                m_IncrementDic[HistoryType.ppt] = new List<HistoryTypeBean>();
                m_IncrementDic[HistoryType.userResources] = new List<HistoryTypeBean>();

                Serialize(m_IncrementDic, m_IncrementInfoFile);
            }
            return m_IncrementDic;
        }

        public Dictionary<HistoryType, List<HistoryTypeBean>> GetHistoryDic()
        {
            m_HistroyDic = Deserialize(m_ConfigFile);
            // Same reset rule as for the increment file.
            if (m_HistroyDic == null || m_HistroyDic.Count < Type_Count)
            {
                m_HistroyDic = new Dictionary<HistoryType, List<HistoryTypeBean>>();
                m_HistroyDic[HistoryType.course] = new List<HistoryTypeBean>();
                m_HistroyDic[HistoryType.microCourse] = new List<HistoryTypeBean>();
                m_HistroyDic[HistoryType.ppt] = new List<HistoryTypeBean>();
                m_HistroyDic[HistoryType.userResources] = new List<HistoryTypeBean>();

                Serialize(m_HistroyDic, m_ConfigFile);
            }
            return m_HistroyDic;
        }

        public void AddHistory(HistoryType oType, string sBookId, string sBeanId)
        {
            // Both dictionaries are reloaded from disk before the change is applied.
            GetHistoryDic();
            GetIncrementInfo();

            HistoryTypeBean oBean = new HistoryTypeBean(sBookId, sBeanId);
            // An earlier entry with the same resource id is removed, so opening a resource again
            // moves it to the end of its list. The end of a list therefore holds the newest entry,
            // and index 0 the oldest.
            DeleHistory(oType, sBeanId, ref m_HistroyDic);
            DeleHistory(oType, sBeanId, ref m_IncrementDic);

            // The same bean object is placed in both dictionaries.
            m_HistroyDic[oType].Add(oBean);
            m_IncrementDic[oType].Add(oBean);
            //m_IncrementDic是否有超过200条. 如果有，删除时间上最早的条目
            if (GetCollectionCount() > 200)
            {
                // Example: with 200 entries before, this add makes 201, and removing one earliest
                // entry brings the count back to 200. The full history is never trimmed.
                DelectEarliestInfo();
            }
            // Both files are written on every call, even when nothing was trimmed.
            Serialize(m_HistroyDic, m_ConfigFile);
            Serialize(m_IncrementDic, m_IncrementInfoFile);
        }
        //获取增量集合中字典总数量
        private int GetCollectionCount()
        {
            Dictionary<HistoryType, List<HistoryTypeBean>> oIncrementDic = m_IncrementDic;
            int TotalCount = 0;
            List<HistoryType> oKeys = new List<HistoryType>(oIncrementDic.Keys);
            for (int i = 0; i < oKeys.Count; i++)
            {
                TotalCount += oIncrementDic[oKeys[i]].Count;
            }
            return TotalCount;
        }

        private void DelectEarliestInfo()
        {
            // The candidates are the first entry of each non-empty list, which is that type's
            // oldest. More than 200 entries means at least one list is non-empty, so keyList is
            // never empty.
            Dictionary<HistoryType, HistoryTypeBean> dic = new Dictionary<HistoryType, HistoryTypeBean>();
            //各个类别的最早发生的条目
            if (m_IncrementDic[HistoryType.course].Count != 0)
            {
                dic[HistoryType.course] = m_IncrementDic[HistoryType.course][0];
            }
            if (m_IncrementDic[HistoryType.microCourse].Count != 0)
            {
                dic[HistoryType.microCourse] = m_IncrementDic[HistoryType.microCourse][0];
            }
            if (m_IncrementDic[HistoryType.ppt].Count != 0)
            {
                dic[HistoryType.ppt] = m_IncrementDic[HistoryType.ppt][0];
            }
            if (m_IncrementDic[HistoryType.userResources].Count != 0)
            {
                dic[HistoryType.userResources] = m_IncrementDic[HistoryType.userResources][0];
            }
            List<HistoryType> keyList = new List<HistoryType>(dic.Keys);

            // One bubble pass: whenever the left entry is earlier, it swaps right, so the earliest
            // ends up last. Example: course 10:00, microCourse 09:00, ppt 11:00, userResources
            // 08:00. 10 vs 9 gives no swap, 9 vs 11 swaps, and 9 vs 8 gives no swap, leaving
            // userResources last. On equal times, the later key stays last.
            for (int i = 0; i < keyList.Count - 1; i++)
            {
                DateTime oTime1 = Convert.ToDateTime(dic[keyList[i]].create);
                DateTime oTime2 = Convert.ToDateTime(dic[keyList[i + 1]].create);
                int result = DateTime.Compare(oTime1, oTime2);
                if (result < 0)
                {
                    HistoryType c = keyList[i];
                    keyList[i] = keyList[i + 1];
                    keyList[i + 1] = c;
                }
            }
            //最后一个是发生最早的条目自己所在的类型的key。
            m_IncrementDic[keyList[keyList.Count - 1]].RemoveAt(0);
        }

        public void DeleHistory(HistoryType oType, string oBeanId, ref Dictionary<HistoryType, List<HistoryTypeBean>> oDic)
        {
            // Resource ids are compared as strings with ==.
            for (int i = 0; i < oDic[oType].Count; i++)
            {
                if (oBeanId == oDic[oType][i].resId)
                {
                    oDic[oType].Remove(oDic[oType][i]);
                }
            }
        }

        public string GetBookID(HistoryType oTpe, string oBeanId)
        {
            
            // Uses the dictionary loaded most recently. Returns the book code of the first entry
            // with that id, or null when none matches.
            List<HistoryTypeBean> oBeanList = m_HistroyDic[oTpe];
            for (int i = 0; i < oBeanList.Count; i++)
            {
                if (oBeanList[i].resId.ToString().Equals(oBeanId))
                {
                    return oBeanList[i].bookCode;
                }
            }
            return null;
        }

        private static void Serialize(Dictionary<HistoryType, List<HistoryTypeBean>> oDic, string sPath)
        {
            // Creates the user folder if needed, then replaces the file with the whole dictionary
            // as JSON.
            if (!FileHelper.FileExists(m_FileRootPath))
            {
                FileHelper.CreatDirectory(m_FileRootPath);
            }
            if (FileHelper.FileExists(sPath))
            {
                File.Delete(sPath);
            }
            string oJson = JsonConvert.SerializeObject(oDic);
            FileHelper.WriteJson(sPath, oJson);
        }

        private static Dictionary<HistoryType, List<HistoryTypeBean>> Deserialize  (string sPath)
        {
           
            if (!FileHelper.FileExists(sPath))
            {
                return null;
            }
            string txt = FileHelper.ReadText(sPath);
            Dictionary<HistoryType, List<HistoryTypeBean>> dic = JsonConvert.DeserializeObject<Dictionary<HistoryType, List<HistoryTypeBean>>>(txt);
            return dic;
        }

    }
}
