/*
 * Holds two lazily created copies of the combined-ware catalogue, a personal one and a shared one,
 * whose data files differ only by a SharedWares subfolder under the user's combined-ware folder.
 * An index JSON lists each book with its max update time, and each book has its own <bookId>.json
 * describing units and the wares in them. LoadAllLocalCachedData reads the index and then parses
 * every book file into chapters and ware beans. RefreshData then merges the beans kept by the
 * per-user cache container into those chapters. Server data comes in through
 * UpdateBookInfoFromServer, SaveOneBookList and LoadOneBookList, and JudgeCanDeleteMyResource
 * searches the catalogue and the cache for uses of a user resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using BraneTor;
using MagicTeacher.Models.Utils.Beans;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MagicTeacher.CombinedWare
{
    public class CombinedWareDataCntr
    {
        #region json key
        /// <summary>
        /// Keys of the index file (a bookInfo array of bookId/maxUpdateTime objects) and of the
        /// server's updated-book list.
        /// </summary>
        const string BookInfo = "bookInfo";
        const string BookID = "bookId";
        const string MaxUpdateTime = "maxUpdateTime";
        const string UpdatedBookList = "updatedBookList";

        /// <summary>
        /// Keys of a book file. data.unitIds maps unit id strings to unit objects, and each unit
        /// object holds unitName plus one entry per ware.
        /// </summary>
        const string Ware_Data = "data";
        const string Ware_UnitIds = "unitIds";
        const string Ware_UnitId = "unitId";
        const string Ware_UnitName = "unitName";
        const string Ware_CombinationId = "combinationId";
        const string Ware_Title = "title";
        const string Ware_Teacher = "teacher";
        const string Ware_BackGroundPic = "backGroundPic";
        const string Ware_CreateTime = "createTime";
        const string Ware_UpdateTime = "updateTime";
        const string Ware_IsOpen = "isOpen";
        const string Ware_ContentJson = "contentJson";
        const string Ware_Content_Type = "type";
        const string Ware_Content_ID = "id";

        const string Ware_Desc = "desc";
        const string Ware_Design = "design";
        const string Ware_Video = "video";
        const string Ware_LikeNum = "likeNum";
        const string Ware_IsDigest = "isDigest";
        const string Ware_UserId = "userId";
        const string Ware_UserName = "userName";
        const string Ware_UserHeadUrl = "userHeadUrl";

         const string Ware_SectionId ="sectionId";
        const string Ware_IsShowSubsection ="isShowSubsection";
        const string Ware_IsShowKnowledge = "isShowKnowledge";
        #endregion

        static CombinedWareDataCntr m_Instance;
        static CombinedWareDataCntr m_SharedInstance;

        /// <summary>
        /// Each instance creates its own cache container, but the container's file path ignores
        /// shared mode, so both instances read and write the same cache file.
        /// </summary>
        private CombinedwareCacheDataCntr m_CachedDataCntr;
        public CombinedwareCacheDataCntr cacheData
        {
            get { return m_CachedDataCntr; }
        }
        /// <summary>
        /// Refilled from BookInfoList only inside JudgeCanDeleteMyResource.
        /// </summary>
        private List<BookBean> m_AllBookBeanList = new List<BookBean>();

        /// <summary>
        /// Book id to book bean. The book beans own the chapters and wares that the lookups walk.
        /// </summary>
        Dictionary<string, CombinedWareBookBean> m_Books;
        /// <summary>
        /// Ids whose max update time was set by UpdateBookInfoFromServer since the last Clear. An
        /// id reported twice is added twice.
        /// </summary>
        List<string> m_UpdatedBookIds;
        Dictionary<int, CombinedWareChapterBean> m_Chapters;
        Dictionary<string, CombinedWareBean> m_CombinedWares;

        private bool m_IsSharedMode;
        string m_RootPath;
        string m_ConfigeFileName;
        string m_ConfigFile;


        /// <summary>
        /// Reached only through instance or sharedInstance. The user ID is read here, through
        /// InitFields and the cache container, so all paths stay tied to the user present at first
        /// access.
        /// </summary>
        private CombinedWareDataCntr(bool bShared = false)
        {
            m_IsSharedMode = bShared;
            m_CachedDataCntr = new CombinedwareCacheDataCntr();
            m_Books = new Dictionary<string, CombinedWareBookBean>();
            m_Chapters = new Dictionary<int, CombinedWareChapterBean>();
            m_CombinedWares = new Dictionary<string, CombinedWareBean>();
            m_UpdatedBookIds = new List<string>();

            InitFields();
        }

        /// <summary>
        /// Shared mode adds a SharedWares/ subfolder to the root. The index file is named with what
        /// FileHelper.FileNameFromUrl returns for the combined-ware root path plus ".json", and
        /// sits in that root.
        /// </summary>
        private void InitFields()
        {
            if (m_IsSharedMode)
            {
                m_RootPath = EnvironmentPath.persistentCombinedWarePath + "/" + ClientToServer.Instance.GetUserInfo().appUserID + "/SharedWares/";
            }
            else
            {
                m_RootPath = EnvironmentPath.persistentCombinedWarePath + "/" + ClientToServer.Instance.GetUserInfo().appUserID + "/";
            }

            m_ConfigeFileName = FileHelper.FileNameFromUrl(EnvironmentPath.persistentCombinedWarePath);
            m_ConfigFile = m_RootPath + m_ConfigeFileName + ".json";
        }

        /// <summary>
        /// Builds
        /// &lt;root&gt;/&lt;appUserID&gt;/&lt;sType&gt;/&lt;bookId&gt;/&lt;unitId&gt;/&lt;wareId&gt;/
        /// with a trailing slash. Shared mode is ignored, so both instances resolve to the same
        /// download folders.
        /// </summary>
        public string GetLocalPath(CombinedWareBean oBean, string sType)
        {
            string sRootPath = null;
            sRootPath = EnvironmentPath.persistentCombinedWarePath + "/" + ClientToServer.Instance.GetUserInfo().appUserID + "/";
            string sLocalFile = sRootPath + sType + "/" + oBean.bookId + "/" + oBean.unitId + "/" + oBean.id + "/";
            return sLocalFile;
        }

        /// <summary>
        /// Appends the file name taken from the design URL. A non-empty sChangedExtend replaces the
        /// extension through Path.ChangeExtension, so "a.ppt" with "pdf" becomes "a.pdf". A null
        /// bean gives an empty string.
        /// </summary>
        public string GetDesignLocalFile(CombinedWareBean oBean, string sChangedExtend = "")
        {
            string sLocalFile = "";
            if (oBean != null)
            {
                string sLocalPath = GetLocalPath(oBean, "Design");
                sLocalFile = sLocalPath + FileHelper.FileNameFromUrl(oBean.design);
                if (!string.IsNullOrEmpty(sChangedExtend))
                {
                    sLocalFile = System.IO.Path.ChangeExtension(sLocalFile, sChangedExtend);
                }
                
            }

            return sLocalFile;
        }

        /// <summary>
        /// Same as GetDesignLocalFile, but under the Video folder and using the video URL.
        /// </summary>
        public string GetVideoLocalFile(CombinedWareBean oBean, string sChangedExtend = "")
        {
            string sLocalFile = "";
            if (oBean != null)
            {
                string sLocalPath = GetLocalPath(oBean, "Video");
                sLocalFile = sLocalPath + FileHelper.FileNameFromUrl(oBean.video);
                if (!string.IsNullOrEmpty(sChangedExtend))
                {
                    sLocalFile = System.IO.Path.ChangeExtension(sLocalFile, sChangedExtend);
                }

            }

            return sLocalFile;
        }

        #region 单例
        public static CombinedWareDataCntr instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new CombinedWareDataCntr();
                }
                return m_Instance;
            }           
        }

        public static CombinedWareDataCntr sharedInstance
        {
            get
            {
                if (m_SharedInstance == null)
                {
                    m_SharedInstance = new CombinedWareDataCntr(true);
                }
                return m_SharedInstance;
            }
        }
        #endregion

        /// <summary>
        /// Empties each book's own contents before dropping the map, and forgets the updated-id
        /// list.
        /// </summary>
        private void Clear()
        {
            foreach (var item in m_Books)
            {
                item.Value.Clear();
            }
            m_Books.Clear();
            m_UpdatedBookIds.Clear();
        }

        //从本地缓存文件读取课件缓存数据
        public void LoadAllLocalCachedData()
        {
            // The order matters: LoadBookInfo must fill m_Books first, because LoadOneBookList
            // skips any id that is not in the map.
            Clear();
            LoadBookInfo();
            LoadBookDetails();
        }

        public void LoadBookInfo()
        {
            m_Books.Clear();

            // Only reloads the cache container's list here. Merging those beans into chapters
            // happens later, in RefreshData.
            cacheData.LoadData();

            if (FileHelper.FileExists(m_ConfigFile))
            {
                string json = FileHelper.ReadText(m_ConfigFile);
                JsonData oJson = JsonMapper.ToObject(json);

                System.Console.WriteLine("m_ConfigFile =" + m_ConfigFile + "   des=" + FileHelper.ReadText(m_ConfigFile));
                if (oJson == null)
                {
                    return;
                }

                // Each index entry becomes a book with no chapters yet. Dictionary.Add throws if
                // the file lists the same bookId twice.
                JsonData oJsonBooks = oJson[BookInfo];
                for (int i = 0; i < oJsonBooks.Count; i++)
                {
                    string sBookId = oJsonBooks[i][BookID].ToString();
                    string sMaxUpdateTime = oJsonBooks[i][MaxUpdateTime].ToString();
                    CombinedWareBookBean oBook = new CombinedWareBookBean(sBookId, sMaxUpdateTime);
                    m_Books.Add(sBookId, oBook);
                }
            }
            // Every known book the index lacks (all of them with no config file yet) is seeded,
            // and the file is saved when one was seeded or the file was missing.
            bool bSave = !FileHelper.FileExists(m_ConfigFile);
            List<BookBean> bookBeanList = BookInfoList.GetInstance().bookList;
            for (int i = 0; i < bookBeanList.Count; i++)
            {                   
                if (!m_Books.ContainsKey(bookBeanList[i].bookId))
                {
                    m_Books.Add(bookBeanList[i].bookId, new CombinedWareBookBean(bookBeanList[i].bookId, "0000-00-00 00:00:00"));
                    bSave = true;
                }
            }
            if (bSave)
            {
                SaveBookInfoToLocalFile();
            }
        }

        /// <summary>
        /// Returns the index JSON from disk. When no index file exists yet, it returns a bundled
        /// config resource chosen by the publisher flag instead. Neither the file nor m_Books is
        /// changed.
        /// </summary>
        public JsonData GetBookInfoJson()
        {
            if (FileHelper.FileExists(m_ConfigFile))
            {
                string json = FileHelper.ReadText(m_ConfigFile);
                
                return JsonMapper.ToObject(json);
            }
            else
            {
                string strSourceUrl = "/Resource/Configs/CombinedWareConfig.json";
                if (!ChangeToServerUrl.isTorravioPublisher)
                    strSourceUrl = "/Resource/Configs/CombinedWarePEPConfig.json";
                Uri url = new Uri(strSourceUrl, UriKind.Relative);
                StreamResourceInfo info = Application.GetResourceStream(url);
                Stream stream = info.Stream;
                string json = new StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd();
                return JsonMapper.ToObject(json);
            }
        }

        public void UpdateBookTime(string sBookId, string sMaxTime)
        {
            lock (this.m_Books)
            {
                // Only a book already in the index is updated. An unknown id is ignored and
                // nothing is saved, while a known one causes the whole index file to be rewritten.
                if (m_Books.ContainsKey(sBookId))
                {
                    m_Books[sBookId].maxUpdateTime = sMaxTime;
                    SaveBookInfoToLocalFile();
                }
            }
        }

        /// <summary>
        /// Writes every book, in dictionary enumeration order, as a {bookId, maxUpdateTime} object
        /// under bookInfo, and overwrites the index file.
        /// </summary>
        private void SaveBookInfoToLocalFile()
        {
            JsonData oJson = new JsonData();
            oJson[BookInfo] = new JsonData();
            oJson[BookInfo].SetJsonType(JsonType.Array);
            foreach (var item in m_Books)
            {
                JsonData oBookJson = new JsonData();
                oBookJson[BookID] = item.Value.id;
                oBookJson[MaxUpdateTime] = item.Value.maxUpdateTime;
                oJson[BookInfo].Add(oBookJson);
            }

            FileHelper.WriteJson(m_ConfigFile, oJson.ToJson());
        }
        //缓存书目信息
        public void UpdateBookInfoFromServer(JsonData oUpdatedBookList)
        {
            // Books missing from the index are skipped, yet the file is still rewritten whenever
            // the list is not empty. Each matched id is queued for GetUpdateBookIds.
            for (int i = 0; i < oUpdatedBookList.Count; i++)
            {
                string sBookId = (string)oUpdatedBookList[i][BookID];
                string sMaxTime = (string)oUpdatedBookList[i][MaxUpdateTime];
                if (m_Books.ContainsKey(sBookId))
                {
                    m_Books[sBookId].maxUpdateTime = sMaxTime;
                    m_UpdatedBookIds.Add(sBookId);
                }
            }

            if (oUpdatedBookList.Count > 0)
            {
                SaveBookInfoToLocalFile();
            }
        }

        public List<string> GetUpdateBookIds()
        {
            // Returns the live list, so Clear also empties any list a caller is holding.
            return m_UpdatedBookIds;
        }

        private void LoadBookDetails()
        {
            // One load per indexed book. A book without its own file keeps the empty bean that
            // LoadBookInfo created.
            foreach (var item in m_Books)
            {
                LoadOneBookList(item.Key);
            }
        }

        //获取文件保存路径
        private string GetOneBookJsonPath(string sBookId)
        {
            // Book files sit directly in the mode's root folder next to the index, for example
            // <root>/<bookId>.json.
            string sJsonPath = m_RootPath;
            sJsonPath += sBookId + ".json";
            return sJsonPath;
        }

        public void SaveOneBookList(string sBookId, JsonData oJson)
        {
            // Stores the JSON as given without touching memory. The overload
            // LoadOneBookList(sBookId, oJson) is what rebuilds the in-memory book.
            FileHelper.WriteJson(GetOneBookJsonPath(sBookId), oJson.ToJson());
        }

        

        //读取课件一本书的课件资源列表
        public void LoadOneBookList(string sBookId)
        {
            // An unknown id or a missing file leaves the book as it is.
            if (!m_Books.ContainsKey(sBookId))
            {
                return;
            }

            string sJsonPath = GetOneBookJsonPath(sBookId);           
            if (FileHelper.FileExists(sJsonPath))
            {
                string json = FileHelper.ReadText(sJsonPath);
                JsonData oJson = JsonMapper.ToObject(json);

                LoadOneBookList(sBookId, oJson);
            }
        }

        public void LoadOneBookList(string sBookId, JsonData oJson)
        {
            if (!m_Books.ContainsKey(sBookId))
            {
                return;
            }

            CombinedWareBookBean oBook = m_Books[sBookId];
            // The book is cleared before parsing, so an empty or null unitIds object leaves it
            // with no chapters.
            oBook.Clear();

            JsonData oUnitIds = oJson[Ware_Data][Ware_UnitIds];

            if (oUnitIds == null || oUnitIds.Count == 0)
            {
                return;
            }

            // The unitIds JSON is parsed again with Json.NET only to list its property names,
            // which then index the LitJson object. Every key must be an integer string, or
            // int.Parse throws.
            JObject oJObject = JsonConvert.DeserializeObject(oUnitIds.ToJson()) as JObject;

            List<string> keyList = new List<string>();
            lock (oJObject)
            {
                foreach (JProperty pp in oJObject.Properties().ToArray())
                {
                    string key = pp.Name;

                    keyList.Add(key);
                }     
           
                foreach (string key in keyList)
                {
                    LoadOneChapter(oBook, int.Parse(key),oUnitIds[key]);
                }
            }
        }
       
        /// <summary>
        /// The chapter is added to the book before it is filled. Every key other than unitName is
        /// parsed as a ware, and a ware whose loader returns null is left out.
        /// </summary>
        private void LoadOneChapter(CombinedWareBookBean oBook, int nUnitId, JsonData oJson)
        {
            CombinedWareChapterBean oChapter = new CombinedWareChapterBean(nUnitId, (string)oJson[Ware_UnitName]);
            oBook.AddChapter(oChapter);            

            JObject oJObject = JsonConvert.DeserializeObject(oJson.ToJson()) as JObject;
            foreach (JProperty pp in oJObject.Properties().ToArray())
            {
                string key = pp.Name;
                if (key.Equals(Ware_UnitName))
                {
                    continue;
                }
                CombinedWareBean oWareBean = LoadOneCombinedWare(oJson[key], nUnitId);
                if (oWareBean != null)
                {
                    oChapter.Add(oWareBean);
                }
            } 
        }

        /// <summary>
        /// Server-format counterpart of the cache loader. Here combinationId is an integer that
        /// becomes the string id, and the unit id comes from the enclosing unit key rather than
        /// from the entry.
        /// </summary>
        private CombinedWareBean LoadOneCombinedWare(JsonData oJson, int nUnitId = -1)
        {
            int combinedWareId = (int)oJson[Ware_CombinationId];
            string title = (string)oJson[Ware_Title];
            string teacher = (string)oJson[Ware_Teacher];
            int backGroundPicId = (int)oJson[Ware_BackGroundPic];
            string createTime = (string)oJson[Ware_CreateTime];
            string updateTime = (string)oJson[Ware_UpdateTime];
            int openFlag = (int)oJson[Ware_IsOpen];
            CombinedWareBean oWareBean = new CombinedWareBean(nUnitId, combinedWareId.ToString(), title, teacher, backGroundPicId, createTime, updateTime, openFlag);
            if (oJson.Contains(Ware_Desc))
            {

                string description = JsonHelpTool.GetJsonDataStringKey(oJson, Ware_Desc);
                string design = JsonHelpTool.GetJsonDataStringKey(oJson, Ware_Design);
                string video = JsonHelpTool.GetJsonDataStringKey(oJson, Ware_Video);              
                int likeNum =(int)oJson[Ware_LikeNum];
                int digestFlag = (int)oJson[Ware_IsDigest];

                // Read with ToString so a numeric or string userId compares as text with
                // appUserID. A missing or null value gives "".
                string userId = oJson.Contains(Ware_UserId) && oJson[Ware_UserId] != null ? oJson[Ware_UserId].ToString() : "";
                string userName = JsonHelpTool.GetJsonDataStringKey(oJson, Ware_UserName);
                string userHeadUrl = JsonHelpTool.GetJsonDataStringKey(oJson, Ware_UserHeadUrl);
                if (userId == ClientToServer.Instance.GetUserInfo().appUserID)
                {
                    if (string.IsNullOrEmpty(userName))
                        userName = ClientToServer.Instance.GetUserInfo().nickName;
                    if (string.IsNullOrEmpty(userHeadUrl))
                        userHeadUrl = ClientToServer.Instance.GetUserInfo().mUrl;
                }

                // Same values as the cache loader when there is no section data: section 0 and 2
                // for both flags.
                int sectionId = 0;
                int isShowSubsection = 2;
                int isShowKnowledge = 2;

                if (oJson.Contains(Ware_SectionId))
                {
                    sectionId = (int)oJson[Ware_SectionId];
                    isShowSubsection = (int)oJson[Ware_IsShowSubsection];
                    isShowKnowledge = (int)oJson[Ware_IsShowKnowledge];
                }

                oWareBean.UpdateExtraField(description, design, video, likeNum, digestFlag, userId, userName, userHeadUrl, sectionId, isShowSubsection,isShowKnowledge);
            }
            // Each bean carries the mode of the instance that loaded it.
            oWareBean.isShared = m_IsSharedMode;

            JsonData oContentJson = oJson[Ware_ContentJson];

            // A ware whose contentJson reads as null is dropped, as LoadOneChapter skips the null.
            if (oContentJson == null)
            {
                return null;
            }

            // A contentJson that is not an array yields a bean with no elements.
            bool bIsArray = oContentJson.IsArray;

            if (oContentJson != null)
            {
                if (bIsArray)
                {
                    for (int i = 0; i < oContentJson.Count; i++)
                    {
                        string id = oContentJson[i][Ware_Content_ID].ToString();
                        LessonMaterialType type = (LessonMaterialType)(int)oContentJson[i][Ware_Content_Type];
                        LessonMaterial oElement = new LessonMaterial(id, type);
                        oWareBean.AddElement(oElement);
                    }
                }
            }

            return oWareBean;
        }

        //转换为Json键值对
        public JsonData ConvertToJson(CombinedWareBean oWareBean)
        {
            // Builds the server format for one ware. combinationId is written only when the id
            // parses as an integer: "15" becomes 15, while a non-numeric id leaves the key out.
            // Unlike the cache format, times, unit name and user fields are not written.
            JsonData oJson = new JsonData();
            int nCombinationId;
            if (int.TryParse(oWareBean.id, out nCombinationId))
            {
                oJson[Ware_CombinationId] = nCombinationId;
            }
            oJson[Ware_UnitId] = oWareBean.unitId;
            oJson[Ware_Title] = oWareBean.title;
            oJson[Ware_Teacher] = oWareBean.teacher;
            oJson[Ware_BackGroundPic] = oWareBean.backGroundPicId;

            oJson[Ware_Desc] = oWareBean.description;
            oJson[Ware_Design] = oWareBean.design;
            oJson[Ware_Video] = oWareBean.video;
            
            oJson[Ware_IsOpen] = oWareBean.openFlag;
            oJson[Ware_LikeNum] = oWareBean.likeNum;
            oJson[Ware_IsDigest] = oWareBean.digestFlag;

            oJson[Ware_SectionId] = oWareBean.sectionId;
            oJson[Ware_IsShowSubsection] = oWareBean.isShowSubsectionFlag;
            oJson[Ware_IsShowKnowledge] = oWareBean.isShowKnowledgeFlag;

            oJson[Ware_ContentJson] = new JsonData();
            oJson[Ware_ContentJson].SetJsonType(JsonType.Array);
            for (int i = 0; i < oWareBean.elements.Count; i++)
            {
                JsonData oElementJson = new JsonData();
                oElementJson[Ware_Content_Type] = (int)oWareBean.elements[i].type;
                int id;
                // Element ids follow the same rule as in the cache format: numeric text is written
                // as a number, anything else as a string.
                if (int.TryParse(oWareBean.elements[i].id, out id))
                {
                    oElementJson[Ware_Content_ID] = id;
                }
                else
                {
                    oElementJson[Ware_Content_ID] = oWareBean.elements[i].id;
                }
                oJson[Ware_ContentJson].Add(oElementJson);
            }
            return oJson;
        }

        //缓存已存储的课件（从文件加载）
        private void MergeCacheCombinedware(CombinedWareBean oWareBean)
        {
            // Places a cached bean into the catalogue. A bean whose book is not indexed is
            // skipped, and a unit that is not found gets a new chapter with an empty name.
            CombinedWareBookBean oBook = GetBook(oWareBean.bookId);
            if (oBook == null)
            {
                return;
            }

            int unitIdx = -1;
            for (int i = 0; i < oBook.chapters.Count; i++)
            {
                if (oBook.chapters[i].id == oWareBean.unitId)
                {
                    unitIdx = i;
                    break;
                }
            }

            CombinedWareChapterBean oChapter;
            if (unitIdx != -1)
            {
                oChapter = oBook.chapters[unitIdx];
            }
            else
            {
                oChapter = new CombinedWareChapterBean(oWareBean.unitId, "");
                oBook.AddChapter(oChapter);
            }

            // New beans are always appended. Any other bean replaces the first entry in the
            // chapter with the same id, keeping its position, or is appended when there is no such
            // entry.
            if (oWareBean.isNew)
            {
                oChapter.Add(oWareBean);
            }
            else
            {
                for (int i = 0; i < oChapter.combinedWares.Count; i++)
                {
                    if (oChapter.combinedWares[i].id.Equals(oWareBean.id))
                    {
                        oChapter.combinedWares[i] = oWareBean;
                        return;
                    }
                }
                oChapter.Add(oWareBean);
            }
        }

        public CombinedWareBookBean GetBook(string sBookId)
        {
            // Returns null for a book id that is not in the index.
            CombinedWareBookBean oBook = null;
            if (m_Books.ContainsKey(sBookId))
            {
                oBook = m_Books[sBookId];
            }
            return oBook;
        }

        public CombinedWareBean GetCombinedWare(string sCombinedWareId)
        {
            // A linear search through books, chapters and wares. It returns the first id match in
            // dictionary-then-list order, or null when none matches.
            foreach (var item in m_Books)
            {
                CombinedWareBookBean oBook = item.Value;
                for (int i = 0; i < oBook.chapters.Count; i++)
                {
                    CombinedWareChapterBean oChapter = oBook.chapters[i];
                    for (int j = 0; j < oChapter.combinedWares.Count; j++)
                    {
                        if (oChapter.combinedWares[j].id.Equals(sCombinedWareId))
                        {
                            return oChapter.combinedWares[j];
                        }
                    }
                }
            }
            return null;
        }

        public void RefreshData()
        {
            // Rereads the cache file and merges each bean while holding a lock on the cache
            // container. Books must already be loaded, since beans of unknown books are skipped.
            lock (this.m_CachedDataCntr)
            {
                List<CombinedWareBean> oCachedBeans = m_CachedDataCntr.CachedWareBeans();
                for (int i = 0; i < oCachedBeans.Count; i++)
                {
                    MergeCacheCombinedware(oCachedBeans[i]);
                }
            }
        }

        public bool JudgeCanDeleteMyResource(MagicTeacher.MyResources.MyResourcesBean oMyResourcesBean)
        {
            // Returns false as soon as an element of type UserResource has the same title and
            // refers to the very same MyResourcesBean object. The search covers catalogue wares of
            // a listed book and that book's new cached wares; otherwise the result is true. A
            // resource loaded as a different object never matches.
            bool bCanDeleteMyResource = false;          

            // The book list is taken from BookInfoList on each call, so books in m_Books that are
            // missing from that list are not searched.
            m_AllBookBeanList = BookInfoList.GetInstance().bookList;            

            for (int x = 0; x < m_AllBookBeanList.Count; x++)
            {
                string sBookId = m_AllBookBeanList[x].bookId;
                CombinedWareBookBean book = GetBook(sBookId);
                if (book != null)
                {
                    List<CombinedWareChapterBean> cwcbList = book.chapters;
                    if (cwcbList != null && cwcbList.Count > 0)
                    {
                        for (int i = 0; i < cwcbList.Count; i++)
                        {
                            CombinedWareChapterBean oChapter = book.chapters[i];

                            List<CombinedWareBean> cwbList = oChapter.combinedWares;
                            for (int j = 0; j < cwbList.Count; j++)
                            {
                                CombinedWareBean cwb = cwbList[j];

                                List<LessonMaterial> oElementList = cwb.elements;
                                for (int y = 0; y < oElementList.Count; y++)
                                {
                                    if (oElementList[y].type == LessonMaterialType.UserResource &&
                                        oElementList[y].title == oMyResourcesBean.title &&
                                        object.ReferenceEquals(oElementList[y].m_MyResource, oMyResourcesBean))
                                    {
                                        return bCanDeleteMyResource;
                                    }
                                }
                            }
                        }
                    }
                }

                // Only cached beans with isNew true are searched, using the in-memory cache
                // without rereading its file.
                List<CombinedWareBean> cwbCacheList = cacheData.GetCachedBeans(sBookId, true);
                if (cwbCacheList != null && cwbCacheList.Count > 0)
                {
                    for (int j = 0; j < cwbCacheList.Count; j++)
                    {
                        CombinedWareBean cwb = cwbCacheList[j];

                        List<LessonMaterial> oElementList = cwb.elements;
                        for (int y = 0; y < oElementList.Count; y++)
                        {
                            if (oElementList[y].type == LessonMaterialType.UserResource &&
                                oElementList[y].title == oMyResourcesBean.title &&
                                object.ReferenceEquals(oElementList[y].m_MyResource, oMyResourcesBean))
                            {
                                return bCanDeleteMyResource;
                            }
                        }
                    }
                }
            }

            bCanDeleteMyResource = true;

            return bCanDeleteMyResource;
        }
    }

}
