/*
 * Keeps an in-memory catalogue of microlecture books, chapters and lectures parsed from JSON, and
 * builds the local file paths used for their config, image and video files. LoadBookInfo must run
 * first to fill the book table, because LoadOneBook ignores any book id it has not seen;
 * LoadOneBook then fills the chapter and lecture tables through LoadChapter and LoadLecture.
 * Chapters and lectures sit in flat dictionaries keyed by id across all books, so the getters find
 * them without knowing the book. SaveBookInfo writes the current book table back into a JSON
 * envelope, and GetMaxVersionID reads the config file that this class builds the path for.
 */
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MagicTeacher.Microlecture
{
    class MicrolectureContainer
    {
        /// <summary>
        /// Books keyed by gradeCode, which is the value exposed as bookId.
        /// </summary>
        private Dictionary<string, MicrolectureBookBean> m_Books;
        /// <summary>
        /// Books received in incremental loads, appended in arrival order; GetUpdatedBooks hands
        /// out this same list.
        /// </summary>
        private List<MicrolectureBookBean> m_UpdatedBooks;
        /// <summary>
        /// Chapters of every loaded book, keyed by the chapter id parsed from the unitIds keys; a
        /// repeated id makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, MicrolectureChapterBean> m_Chapters;
        /// <summary>
        /// Lectures of every loaded book, keyed by microCourseId; a repeated id makes
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, MicrolectureBean> m_Lectures;
        private string m_FileRootPath;
        private string m_RootFolderName;
        private string m_ConfigFile;
        private static MicrolectureContainer s_Instance;
        /// <summary>
        /// Created lazily on first access, so the paths below are fixed from the environment at
        /// that moment.
        /// </summary>
        public static MicrolectureContainer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new MicrolectureContainer();
                }
                return MicrolectureContainer.s_Instance;
            }
        }
        private MicrolectureContainer()
        {
            this.m_Books = new Dictionary<string, MicrolectureBookBean>();
            this.m_Chapters = new Dictionary<int, MicrolectureChapterBean>();
            this.m_Lectures = new Dictionary<int, MicrolectureBean>();
            this.m_UpdatedBooks = new List<MicrolectureBookBean>();
            // The trailing slash lets the path builders below append a book id directly.
            this.m_FileRootPath = BraneTor.EnvironmentPath.persistentMicrolecturePath + "/";
            this.m_RootFolderName = FileHelper.FileNameFromUrl(BraneTor.EnvironmentPath.persistentMicrolecturePath);
            // Config file is the root folder's own name plus ".json", inside that folder.
            this.m_ConfigFile = this.m_FileRootPath + this.m_RootFolderName + ".json";
        }
        /// <summary>
        /// Parses a chapter id from its JSON key, registers the chapter, then treats every other
        /// property of the chapter object as one lecture; a non-numeric key makes int.Parse throw.
        /// </summary>
        private void LoadChapter(MicrolectureBookBean oBook, string sChapterId, JsonData oJson)
        {
            MicrolectureChapterBean oMicrolectureChapterBean = new MicrolectureChapterBean(oBook, int.Parse(sChapterId), oJson["unitName"].ToString());
            this.m_Chapters.Add(int.Parse(sChapterId), oMicrolectureChapterBean);

            // Json.NET reparses the object only to enumerate its property names; the values are
            // still read from the LitJson object.
            JObject dyJobject = JsonConvert.DeserializeObject(oJson.ToJson()) as JObject;
            JProperty[] proName = dyJobject.Properties().ToArray<JProperty>();
            foreach (JProperty temp in proName)
            {
                if (!temp.Name.Equals("unitName"))
                {
                    LoadLecture(oMicrolectureChapterBean, oJson[temp.Name]);
                }
            }
        }
        /// <summary>
        /// Every listed field must be present; the strings, including tipIds, are passed to
        /// MicrolectureBean unchanged.
        /// </summary>
        private void LoadLecture(MicrolectureChapterBean oChapter, JsonData oJson)
        {
            int microCourseId = (int)oJson["microCourseId"];

            string title = oJson["title"].ToString();
            string desc = oJson["desc"].ToString();
            string imgUrl = oJson["imgUrl"].ToString();
            string videoUrl = oJson["videoUrl"].ToString();
            string duration = oJson["duration"].ToString();
            string tipIds = oJson["tipIds"].ToString();

            MicrolectureBean nLectures = new MicrolectureBean(oChapter, microCourseId, title, desc, imgUrl, videoUrl, duration, tipIds);
            this.m_Lectures.Add(microCourseId, nLectures);
        }
        /// <summary>
        /// Reads data.list into the book table. In a full load an existing gradeCode keeps its
        /// first entry and later duplicates are dropped; in an incremental load the old entry is
        /// removed so the new one replaces it, and each entry is also recorded as updated.
        /// </summary>
        public void LoadBookInfo(JsonData oJson, bool bIncremental)
        {
            if (oJson == null)
            {
                return;
            }
            JsonData list = oJson["data"]["list"];
            bool bBooksUpdated = false;
            for (int i = 0; i < list.Count; i++)
            {
                JsonData cur = list[i];
                string sGradeCode = cur["gradeCode"].ToString();
                string sGradeTitle = cur["gradeTitle"].ToString();
                string sUrl = cur["url"].ToString();
                // Only 1 counts as valid; SaveBookInfo writes 2 for invalid, so the value
                // round-trips as false.
                bool bIsValid = (int)cur["isValid"] == 1;
                int nPubId = (int)cur["pubId"];
                MicrolectureBookBean nBookInfo = new MicrolectureBookBean(sGradeCode, sGradeTitle, sUrl, nPubId, bIsValid);
                if (bIncremental)
                {
                    if (this.m_Books.ContainsKey(sGradeCode))
                    {
                        this.m_Books.Remove(sGradeCode);
                    }
                }
                // In incremental mode this is always true after the removal above, so every
                // incremental entry sets bBooksUpdated.
                if (!this.m_Books.ContainsKey(sGradeCode))
                {
                    bBooksUpdated = true;
                    this.m_Books.Add(sGradeCode, nBookInfo);
                }
                if (bIncremental)
                {
                    m_UpdatedBooks.Add(nBookInfo);
                }

            }
            if (bBooksUpdated)
            {
                SortBooks();
            }

        }

        private void SortBooks()
        {
        }
        /// <summary>
        /// Book id must already be in the table from LoadBookInfo, otherwise the data is ignored.
        /// Each key under unitIds becomes one chapter, loaded in property order.
        /// </summary>
        public void LoadOneBook(string sBookId, JsonData oJson)
        {
            if (!this.m_Books.ContainsKey(sBookId))
            {
                return;
            }
            MicrolectureBookBean microlectureBook = this.m_Books[sBookId];
            microlectureBook.timestamp = oJson["timestamp"].ToString();
            JObject dyJobject = JsonConvert.DeserializeObject(oJson["unitIds"].ToJson()) as JObject;
            List<string> chapternameList = new List<string>();
            JProperty[] proName = dyJobject.Properties().ToArray<JProperty>();
            foreach (JProperty temp in proName)
            {
                chapternameList.Add(temp.Name);

            }
            for (int i = 0; i < chapternameList.Count; i++)
            {
                LoadChapter(microlectureBook, chapternameList[i], oJson["unitIds"][chapternameList[i]]);
            }
        }
        /// <summary>
        /// Uses sNewData as a template: only data.count and data.list are replaced, so other fields
        /// such as maxId are written back unchanged.
        /// </summary>
        public void SaveBookInfo(string sNewData)
        {
            if (string.IsNullOrEmpty(sNewData))
            {
                return;
            }
            JsonData newData = JsonMapper.ToObject(sNewData);
            newData["data"]["count"] = this.m_Books.Count;
            JsonData list = newData["data"]["list"];
            list.Clear();
            foreach (KeyValuePair<string, MicrolectureBookBean> current in this.m_Books)
            {
                MicrolectureBookBean value = current.Value;
                JsonData jsonData = new JsonData();

                jsonData["pubId"] = value.pubId;
                // Invalid books are stored as 2, not 0.
                jsonData["isValid"] = value.isValid ? 1 : 2;
                jsonData["gradeCode"] = value.bookId;
                jsonData["gradeTitle"] = value.bookName;
                jsonData["url"] = value.url;
                list.Add(jsonData);
            }
            // The file name written here is the same root-name-plus-".json" name that m_ConfigFile
            // ends with.
            FileHelper.WriteJson(m_RootFolderName, newData.ToJson(), this.m_RootFolderName + ".json");
        }
        /// <summary>
        /// Returns -1 when no config file exists, otherwise data.maxId from it.
        /// </summary>
        public int GetMaxVersionID()
        {
            int result = -1;
            string configFile = GetConfigFile();
            if (FileHelper.FileExists(configFile))
            {
                JsonData jsonData = JsonMapper.ToObject(FileHelper.ReadText(configFile));
                result = (int)jsonData["data"]["maxId"];
            }
            return result;
        }
        public string GetRootFileName()
        {
            return this.m_RootFolderName;
        }
        public string GetConfigFile()
        {
            return this.m_ConfigFile;
        }
        public string GetBookFileName(MicrolectureBookBean oBook)
        {
            string bookId = oBook.bookId;
            return bookId;
        }
        public string GetBookFolder(MicrolectureBookBean oBook)
        {
            return this.m_FileRootPath + oBook.bookId + "/";
        }
        public string GetBookConfigFile(MicrolectureBookBean oBook)
        {
            return this.m_FileRootPath + oBook.bookId + "/" + oBook.bookId + ".json";
        }
        /// <summary>
        /// Path is root/bookId/&lt;microCourseId&gt;-&lt;name from imgUrl&gt;; for lecture 17 with
        /// image a.png in book B that gives root/B/17-a.png.
        /// </summary>
        public string GetLectureImgFile(MicrolectureBean oMicrolecture, bool bShowAsTip = false)
        {
            string prefix = "";
            return this.m_FileRootPath + oMicrolecture.bookId + "/" + oMicrolecture.microCourseId.ToString() + "-" + prefix + FileHelper.FileNameFromUrl(oMicrolecture.imgUrl);
        }
        /// <summary>
        /// Videos go into a Video subfolder of the book folder, named like images:
        /// root/B/Video/17-&lt;name from videoUrl&gt;.
        /// </summary>
        public string GetLectureVedioFile(MicrolectureBean oMicrolecture)
        {
            string prefix = "";
            return this.m_FileRootPath + oMicrolecture.bookId + "/Video/" + oMicrolecture.microCourseId.ToString() + "-" + prefix + FileHelper.FileNameFromUrl(oMicrolecture.videoUrl);
        }
        /// <summary>
        /// Splits on commas and keeps ids that parse and are loaded, in input order; "3,abc,5" with
        /// only lecture 3 loaded returns just lecture 3, and a repeated id is returned twice.
        /// </summary>
        public List<MicrolectureBean> GetMicrolecturesById(string sLectureIds)
        {
            List<MicrolectureBean> list = new List<MicrolectureBean>();
            string[] array = sLectureIds.Split(new char[]
			{
				','
			});
            for (int i = 0; i < array.Length; i++)
            {
                int key = -1;
                if (int.TryParse(array[i], out key) && this.m_Lectures.ContainsKey(key))
                {
                    list.Add(this.m_Lectures[key]);
                }
            }
            return list;
        }
        public MicrolectureBean GetMicrolectureById(int nID)
        {
            if (m_Lectures.ContainsKey(nID))
            {
                return this.m_Lectures[nID];
            }
            return null;
        }
        public MicrolectureChapterBean GetChapterById(int nChapterId)
        {
            if (m_Chapters.ContainsKey(nChapterId))
            {
                return this.m_Chapters[nChapterId];
            }
            return null;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the table; its order
        /// follows the dictionary, not the source list.
        /// </summary>
        public List<MicrolectureBookBean> GetAllBook()
        {
            return this.m_Books.Values.ToList<MicrolectureBookBean>();
        }

        public List<MicrolectureBookBean> GetAllVaildBook()
        {
            List<MicrolectureBookBean> all = this.m_Books.Values.ToList<MicrolectureBookBean>();
            List<MicrolectureBookBean> vaildBooks = new List<MicrolectureBookBean>();
            foreach (MicrolectureBookBean var in all)
            {
                if (var.isValid)
                {
                    vaildBooks.Add(var);
                }
            }
            return vaildBooks;
        }
        /// <summary>
        /// Returns the live list, so changes by the caller affect later calls.
        /// </summary>
        public List<MicrolectureBookBean> GetUpdatedBooks()
        {
            return m_UpdatedBooks;
        }
        public MicrolectureBookBean GetBook(string sBookId)
        {
            if (this.m_Books.ContainsKey(sBookId))
            {
                return this.m_Books[sBookId];
            }
            return null;
        }

        /// <summary>
        /// Filters the shared BookInfoList in its own order, keeping books that also exist here and
        /// are marked valid.
        /// </summary>
        public List<MagicTeacher.Models.Utils.Beans.BookBean> GetBookBeanList()
        {
            List<MagicTeacher.Models.Utils.Beans.BookBean> list = new List<MagicTeacher.Models.Utils.Beans.BookBean>();
            for (int i = 0; i < MagicTeacher.Models.Utils.Beans.BookInfoList.GetInstance().bookList.Count; i++)
            {
                MagicTeacher.Models.Utils.Beans.BookBean dbBook = MagicTeacher.Models.Utils.Beans.BookInfoList.GetInstance().bookList[i];
                if (this.m_Books.ContainsKey(dbBook.bookId) && this.m_Books[dbBook.bookId].isValid)
                {
                    list.Add(dbBook);
                }
            }

            return list;
        }
    }
}
