/*
 * Builds and indexes the companion PPT catalogue from JSON and works out where its files live on
 * disk. LoadBookInfo fills the book table from a list response. LoadOneBook then reads one book's
 * chapters and PPTs, creating beans that link themselves into the book and are also indexed by id
 * here. SaveBookInfo writes the book table back into a copy of a list response, and the getters
 * map books and PPTs to their folder, config and play paths. A single lazily created instance
 * holds all of this state.
 */
using BraneTor;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace MagicTeacher.CompanionPPT
{
    internal  class CompanionPptContainer
    {
        /// <summary>
        /// Books keyed by bookId, which is the gradeCode from the list data.
        /// </summary>
        private Dictionary<string,CompanionPptBookBean> m_Books;
        /// <summary>
        /// Books replaced or added by incremental loads; nothing in this class clears it.
        /// </summary>
        private List<CompanionPptBookBean> m_UpdatedBooks;
        /// <summary>
        /// Chapters and PPTs are indexed by id across all books, so an id that repeats anywhere in
        /// the catalogue makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, CompanionPptChapterBean> m_Chapters;
        private Dictionary<int, CompanionPptBean> m_PPTs;

        private string m_FileRootPath;
        private string m_RootFolderName;
        private string m_ConfigFile;
        private static CompanionPptContainer s_Instance;
        private CompanionPptContainer()
        {
            m_Books = new Dictionary<string,CompanionPptBookBean>();
            m_Chapters = new Dictionary<int, CompanionPptChapterBean>();
            m_PPTs = new Dictionary<int, CompanionPptBean>();
            m_UpdatedBooks = new List<CompanionPptBookBean>();
            m_FileRootPath = EnvironmentPath.persistentCompanionPptPath + "/";
            // The folder name is taken from the root path itself and also names the catalogue
            // config file, root/name.json.
            m_RootFolderName = FileHelper.FileNameFromUrl(EnvironmentPath.persistentCompanionPptPath);
            m_ConfigFile = m_FileRootPath + m_RootFolderName + ".json";
        }

        private void LoadChapter(CompanionPptBookBean oBook, string sChapterId, JsonData oJson)
        {
            // The chapter id comes from the property key and must parse as an integer, otherwise
            // FormatException is thrown.
            CompanionPptChapterBean oChapter = new CompanionPptChapterBean(oBook, int.Parse(sChapterId), oJson["unitName"].ToString());
            // Dictionary.Add throws ArgumentException if this chapter id is already registered,
            // for example when the same book is loaded a second time.
            m_Chapters.Add(int.Parse(sChapterId), oChapter);

            // Converts to a Newtonsoft JObject only to enumerate the property names. The values
            // are still read through the LitJson object.
            JObject jObject = JsonConvert.DeserializeObject(oJson.ToJson()) as JObject;

            JProperty[] properties = jObject.Properties().ToArray();

            for (int i = 0; i < properties.Length; i++)
            {
                // Every property except unitName is treated as one PPT entry.
                if (!properties[i].Name.Equals("unitName"))
                {
                    LoadCompanionPPT(oChapter, oJson[properties[i].Name]);
                }
            }
        }

        /// <summary>
        /// 加载配套PPT
        /// </summary>
        /// <param name="oChapter"></param>
        /// <param name="oJson"></param>
        private void LoadCompanionPPT(CompanionPptChapterBean oChapter, JsonData oJson)
        {
            // Each PPT needs pptId, title, pptUrl and pptKbs, and pptId and pptKbs are cast
            // straight to int.
            int nId = (int)oJson["pptId"];
            string sTitle = oJson["title"].ToString();
            string sUrl = oJson["pptUrl"].ToString();
            int nSize = (int)oJson["pptKbs"];

            CompanionPptBean oBean = new CompanionPptBean(oChapter, nId, sTitle, sUrl, nSize);
            // A repeated pptId throws ArgumentException.
            m_PPTs.Add(nId, oBean);
        }

        #region public 方法
        /// <summary>
        /// 单例
        /// </summary>
        public static CompanionPptContainer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new CompanionPptContainer();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// 加载书籍信息
        /// </summary>
        /// <param name="oJson">数据</param>
        /// <param name="bIncremental">是否增量</param>
        public void LoadBookInfo(JsonData oJson, bool bIncremental)
        {
            // Expects data.list to be an array of book entries.
            JsonData oData = oJson["data"]["list"];
            CompanionPptBookBean oBean;
            for (int i = 0; i < oData.Count; i++)
            {
                JsonData oDataItem = oData[i];

                int nPubId = (int)oDataItem["pubId"];
                // Only an isValid of 1 counts as valid; any other number gives false.
                bool bValid = (int)oDataItem["isValid"] == 1;
                string sId = oDataItem["gradeCode"].ToString();
                string sName = oDataItem["gradeTitle"].ToString();
                string sUrl = oDataItem["url"].ToString();

               oBean = new CompanionPptBookBean(nPubId, bValid, sId,sName, sUrl);

               // An incremental load replaces an existing book with the new bean, which starts
               // with no chapters. A full load keeps the first bean seen for a gradeCode and drops
               // later ones.
               if (bIncremental && m_Books.ContainsKey(sId))
                {
                    m_Books.Remove(sId);
                }
               if (!m_Books.ContainsKey(sId))
               {
                   m_Books.Add(sId, oBean);
               }

               // Every book from an incremental load, whether new or replacing, is recorded for
               // GetUpdatedBooks.
               if (bIncremental)
               {
                   m_UpdatedBooks.Add(oBean);
               }
            }
        }

        /// <summary>
        /// 加载书籍内容
        /// </summary>
        /// <param name="sBookId">书id</param>
        /// <param name="oJson">数据</param>
        public void LoadOneBook(string sBookId, JsonData oJson)
        {
            // Ignores a book id that LoadBookInfo has not already added.
            if( !m_Books.ContainsKey(sBookId) ){ return;}
                
            CompanionPptBookBean oBook = m_Books[sBookId];
            // Stores the book's timestamp, then reads its chapters from the unitIds object, whose
            // keys are chapter ids.
            oBook.timestamp = oJson["timestamp"].ToString();


            //加载章节
            JObject jObject = JsonConvert.DeserializeObject(oJson["unitIds"].ToJson()) as JObject;

            JProperty[] properties = jObject.Properties().ToArray();

            List<string> lstChapterId = new List<string>();

            for (int i = 0; i < properties.Length; i++)
            {
                lstChapterId.Add(properties[i].Name);
            }

            for (int i = 0; i < lstChapterId.Count; i++)
            {
                LoadChapter(oBook, lstChapterId[i], oJson["unitIds"][lstChapterId[i]]);
            }
        }

        /// <summary>
        /// 保存书籍信息
        /// </summary>
        /// <param name="sNewData">数据</param>
        public void SaveBookInfo(string sNewData)
        {
            if( string.IsNullOrEmpty( sNewData ) ){return; }

            JsonData oData = JsonMapper.ToObject(sNewData);
            // Keeps the rest of the incoming document and overwrites only data.count and data.list
            // with the current book table.
            oData["data"]["count"] = m_Books.Count;

            JsonData oListData = oData["data"]["list"];
            oListData.Clear();

            foreach( var item in m_Books )
            {
               CompanionPptBookBean oBean = item.Value;
               JsonData oData2 = new JsonData();
               oData2["pubId"] = oBean.pubId;
               // Valid books are written as 1 and others as 2, so on reload LoadBookInfo treats a
               // 2 as invalid.
               oData2["isValid"] = (oBean.isValid ? 1 : 2);
               oData2["gradeCode"] = oBean.bookId;
               oData2["gradeTitle"] = oBean.bookName;
               oData2["url"] = oBean.url;
               oListData.Add(oData2);
            }
            // Passes the root folder name and the config file name to FileHelper.WriteJson.
            FileHelper.WriteJson(m_RootFolderName, oData.ToJson(), m_RootFolderName + ".json");
        }
        #endregion

        #region 获取方法

        /// <summary>
        /// 获取最大版本号
        /// </summary>
        /// <returns></returns>
        public int GetMaxVersionID()
        {
            // Returns -1 when the config file does not exist; otherwise it reads data.maxId from
            // that file.
            int nMaxID = -1;
            string sFile = GetConfigFile();
            if (FileHelper.FileExists(sFile))
            {
                JsonData oJson = JsonMapper.ToObject(FileHelper.ReadText(sFile));
                nMaxID = (int)oJson["data"]["maxId"];
            }
            return nMaxID;
        }

        /// <summary>
        /// 根目录文件夹文件夹
        /// </summary>
        public string GetRootFileName()
        {
            return m_RootFolderName;
        }
     
        /// <summary>
        /// 全部书籍的配置文件
        /// </summary>
        public string GetConfigFile()
        {
            return m_ConfigFile;
        }

        /// <summary>
        /// 单本书文件夹名
        /// </summary>
        public string GetBookFileName(CompanionPptBookBean oBook)
        {
            return oBook.bookId;
        }

        /// <summary>
        /// 单本书文件夹
        /// </summary>
        public string GetBookFolder(CompanionPptBookBean oBook)
        {
            return m_FileRootPath+ oBook.bookId + "/";
        }

        /// <summary>
        /// 配套ppt播放路径
        /// </summary>
        public string GetPlayPath(CompanionPptBean oCompanionPpt)
        {
            // Play copies go under the temp path in PPT/bookId and use the same id-hyphen-file
            // name that GetPptFile uses in the book folder.
            return EnvironmentPath.persistentTempPath + "/PPT/" + oCompanionPpt.bookId + "/" + oCompanionPpt.id.ToString() + "-" + FileHelper.FileNameFromUrl(oCompanionPpt.url);
        }

        /// <summary>
        /// 单本书的配置文件
        /// </summary>
        /// <param name="oBook"></param>
        /// <returns></returns>
        public string GetBookConfigFile(CompanionPptBookBean oBook)
        {
            // Each book keeps its own config inside its folder, as bookId/bookId.json.
            return m_FileRootPath + oBook.bookId + "/" + oBook.bookId + ".json";
        }

        /// <summary>
        /// 配套ppt文件
        /// </summary>
        public string GetPptFile(CompanionPptBean oCompanionPpt)
        {
            return m_FileRootPath + oCompanionPpt.bookId + "/" + oCompanionPpt.id.ToString() + "-" + FileHelper.FileNameFromUrl(oCompanionPpt.url);
        }

        /// <summary>
        /// 通过唯一id 获取关联ppt
        /// </summary>
        /// <param name="nID"></param>
        /// <returns></returns>
        public CompanionPptBean GetCompanionPptById(int nID)
        {
            // Returns null for an unknown id instead of throwing.
            if (m_PPTs.ContainsKey(nID))
            {
                return m_PPTs[nID];
            }
            return null;
        }

        /// <summary>
        /// 通过id 获取章节
        /// </summary>
        public CompanionPptChapterBean GetChapterById(int nChapterId)
        {
            if (m_Chapters.ContainsKey(nChapterId))
            {
                return m_Chapters[nChapterId];
            }
            return null;
        }

        /// <summary>
        /// 获取全部书籍
        /// </summary>
        public List<CompanionPptBookBean> GetAllBook()
        {
            // Returns a new list, so callers can change it without touching the book table.
            return m_Books.Values.ToList();
        }

        /// <summary>
        /// 获取有效的书籍列表
        /// </summary>
        /// <returns></returns>
        public List<CompanionPptBookBean> GetAllVaildBook()
        {
            List<CompanionPptBookBean> lstAll = m_Books.Values.ToList();
            List<CompanionPptBookBean> lstVaild = new List<CompanionPptBookBean>();

            foreach (var item in lstAll)
            {
                // Filters on isValid as it was set from the list data.
                if (item.isValid)
                {
                    lstVaild.Add( item );
                }
            }
            return lstVaild;
        }

        /// <summary>
        /// 获取有升级的书籍
        /// </summary>
        /// <returns></returns>
        public List<CompanionPptBookBean> GetUpdatedBooks()
        {
            // Returns the live list rather than a copy.
            return m_UpdatedBooks;
        }

  
        /// <summary>
        /// 获取书籍
        /// </summary>
        /// <param name="sBookId"></param>
        /// <returns></returns>
        public CompanionPptBookBean GetBook(string sBookId)
        {
            if (m_Books.ContainsKey(sBookId))
            {
                return m_Books[sBookId];
            }
            return null;
        }
        #endregion
    }
}
