/*
 * Stores per-user thumbs-up records in a JSON file and limits how many can be given each day. The
 * file maps a type name to a list of beans, each holding an id and a yyyy-MM-dd date taken from
 * NetTimeCtr's corrected clock. Init builds the file path from the user id and loads the file.
 * AddThumbsUp and IsAddable reload from disk on every call, and every change rewrites the whole
 * file.
 */
namespace MagicTeacher.Src.Business.ThumbsUp
{
    using BraneTor;
    using LitJson;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;

    [Serializable]
    internal class ThumbsUpBean
    {
        public string beanId { get; set; }

        public string createDate { get; set; }

        public ThumbsUpBean(string sBeanId, string sCreateDate)
        {
            this.beanId = sBeanId;
            this.createDate = sCreateDate;
        }
    }

    internal class ThumbsUpManager
    {
        private const int Type_Count = 1;
        private const int Max_Daliy_Count = 5;
        private static ThumbsUpManager s_Instance;

        /// <summary>
        /// Per-user folder, persistentThumbsupPath/&lt;appUserID&gt;/, rebuilt each time Init runs.
        /// </summary>
        public static string m_FileRootPath;
        
        private static string m_RootFolderName;

        /// <summary>
        /// Data file inside that folder, named after the root folder with a .d extension.
        /// </summary>
        public static string m_ConfigFile;

        private Dictionary<string, List<ThumbsUpBean>> m_ThumbsUp = new Dictionary<string, List<ThumbsUpBean>>();

        public static ThumbsUpManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new ThumbsUpManager();
                }

                return s_Instance;
            }
        }

        private ThumbsUpManager()
        {
            this.Init();
        }

        /// <summary>
        /// The paths are static, so calling Init again changes them for every caller and reloads
        /// the records.
        /// </summary>
        public void Init()
        {
            m_FileRootPath = EnvironmentPath.persistentThumbsupPath + "/" + ClientToServer.Instance.GetUserInfo().appUserID + "/";
            m_RootFolderName = FileHelper.FileNameFromUrl(EnvironmentPath.persistentThumbsupPath);
            m_ConfigFile = m_FileRootPath + m_RootFolderName + ".d";
            this.GetAllThumbsUp();
        }

        private Dictionary<string, List<ThumbsUpBean>> GetAllThumbsUp()
        {
            this.m_ThumbsUp = Deserialize(m_ConfigFile);
            // A missing file or an empty map is replaced by a default holding one empty
            // CombinedWare list, which is written to disk at once.
            if (this.m_ThumbsUp == null || this.m_ThumbsUp.Count < 1)
            {
                this.m_ThumbsUp = new Dictionary<string, List<ThumbsUpBean>>();
                this.m_ThumbsUp["CombinedWare"] = new List<ThumbsUpBean>();
                Serialize(this.m_ThumbsUp, m_ConfigFile);
            }

            return this.m_ThumbsUp;
        }

        /// <summary>
		/// 添加点赞记录
		/// </summary>
		/// <param name="sType"></param>
		/// <param name="sBeanId"></param>
        public void AddThumbsUp(string sType, string sBeanId)
        {
            this.m_ThumbsUp = Deserialize(m_ConfigFile);
            if (this.m_ThumbsUp == null || this.m_ThumbsUp.Count < 1)
            {
                this.GetAllThumbsUp();
            }

            ThumbsUpBean bean = new ThumbsUpBean(sBeanId, NetTimeCtr.GetNowTime().ToString("yyyy-MM-dd"));
            // sType must already be a key; a freshly created file holds only CombinedWare. Ids are
            // not checked for duplicates, so a repeated id is stored again.
            this.m_ThumbsUp[sType].Add(bean);
            Serialize(this.m_ThumbsUp, m_ConfigFile);
        }

        /// <summary>
		/// 是否可以点赞
		/// </summary>
		/// <param name="sType"></param>
		/// <param name="sBeanId"></param>
		/// <returns></returns>
		public bool IsAddable(string sType, string sBeanId)
        {
            this.GetAllThumbsUp();

            if (this.m_ThumbsUp == null || this.m_ThumbsUp.Count == 0)
            {
                return false;
            }

            List<ThumbsUpBean> list = this.m_ThumbsUp[sType];

            int nTodayCount = 0;
            string sToday = NetTimeCtr.GetNowTime().ToString("yyyy-MM-dd");
            for (int i = 0; i < list.Count; i++)
            {
                // Dates are compared as yyyy-MM-dd strings, so the count covers the current
                // calendar day of the corrected clock, across all ids of this type.
                if (list[i].createDate.Equals(sToday))
                {
                    nTodayCount++;
                }
            }

            // The limit is five per type per day: four entries today give true, five give false.
            return (nTodayCount < 5);
        }

        private static void Serialize(Dictionary<string, List<ThumbsUpBean>> oList, string sPath)
        {
            // Creates the user folder on the first save.
            if (!FileHelper.FileExists(m_FileRootPath))
            {
                FileHelper.CreatDirectory(m_FileRootPath);
            }

            // The old file is removed before the full map is written back.
            if (FileHelper.FileExists(sPath))
            {
                File.Delete(sPath);
            }

            string sJson = JsonConvert.SerializeObject(oList);
            FileHelper.WriteJson(sPath, sJson);
        }

        private static Dictionary<string, List<ThumbsUpBean>> Deserialize(string sPath)
        {
            // A missing file returns null, which callers treat like an empty map.
            if (!FileHelper.FileExists(sPath))
            {
                return null;
            }

            Dictionary<string, List<ThumbsUpBean>> oList = JsonConvert.DeserializeObject<Dictionary<string, List<ThumbsUpBean>>>(FileHelper.ReadText(sPath));
            return oList;
        }
    }
}
