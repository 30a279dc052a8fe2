/*
 * Keeps a user's uploaded teaching resources on disk and in memory. An index file lists book ids
 * with their last update times, and one JSON file per book lists units and their resources; these
 * load into book, chapter and resource beans. There are two separately cached instances, a
 * personal one and a shared one rooted under SharedWares, and the static helpers choose between
 * them by a bean's isShared flag. Loading reads the index first, seeded from BookInfoList, and
 * then each book's details. An upload runs on a BackgroundWorker: the file goes to Uploader, a
 * server registration follows, serialized by a one-slot semaphore, and on success the file is
 * copied into the local book/unit folder.
 */
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.Views.MyResources;
using LitJson;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using MoonPdfLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MagicTeacher.MyResources
{
    using System.Windows.Controls;
    using UploadManage;

    class MyResourcesContainer
    {
        #region public members 
        public string GetFileCreatTime()
        {
            return "";
        }

        /// <summary>
        /// Personal container, created on first use; sharedInstance is a second object with its own
        /// root and caches.
        /// </summary>
        public static MyResourcesContainer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new MyResourcesContainer();
                }
                return s_Instance;
            }
        }

        public static MyResourcesContainer sharedInstance
        {
            get
            {
                if (s_SharedInstance == null)
                {
                    s_SharedInstance = new MyResourcesContainer(true);
                }
                return s_SharedInstance;
            }
        }

        /// <summary>
        /// Alternating description|pattern pairs, the format FileDialog.Filter takes: all types
        /// first, then presentations, then videos.
        /// </summary>
        public string m_FilterType = "(*.ppt，*.pptx,*.mp4,*.wmv)|*.ppt;*.pptx;*mp4;*.wmv|(*.ppt，*.pptx)|*.ppt;*.pptx|(*.mp4,*.wmv)|*mp4;*.wmv";

        #endregion

        public List<UpLoadInfo> m_UpLoadInfoList = new List<UpLoadInfo>();
        /// <summary>
        /// Uploads still in flight; DoUploadOneFile removes an entry and lowers the view's upload
        /// count when the uploader reports its URL.
        /// </summary>
        public List<UpLoadInfo> m_AllInUploadList = new List<UpLoadInfo>();
        #region private members


        /// <summary>
        /// Keys of the index file written by SaveBookInfoToLocalFile and read by
        /// LoadBookInfoFromLocalFile.
        /// </summary>
        private const string BookInfo = "bookInfo";
        private const string BookID = "bookId";
        private const string MaxUpdateTime = "maxUpdateTime";
        private const string UpdatedBookList = "updatedBookList";

        /// <summary>
        /// Keys of the per-book JSON read by LoadOneBookList, LoadOneChapter and LoadOneResource.
        /// </summary>
        private const string Res_Data = "data";
        private const string Res_UnitIds = "unitIds";
        private const string Res_UserResList = "userResList";
        private const string Relpy_List = "list";
        private const string Res_UpdateTime = "userResUpdateTime";
        private const string Res_Content_Type = "type";
        private const string Res_ResId = "userResId";       //MyResourcesBean resourcesId
        private const string Res_UnitId = "scuId";
        private const string Res_Url = "userResUrl";
        private const string Res_BookId = "userResBookCode";
        private const string Res_Type = "userResType";
        private const string Res_IsOpen = "userResIsOpen";
        private const string Res_Title = "userResTitle";
        private const string Res_UserID = "userId";          //MyResourcesBean userId
        private const string Res_UnitName = "unitName";
        private const string Res_Size = "userResSize";
        private const string Res_VideoDuration = "userResDuration";

        /// <summary>
        /// Books whose times UpdateBookInfoFromServer changed since the last Clear; an id can
        /// repeat across calls.
        /// </summary>
        private List<string> m_UpdatedBookIds;

        /// <summary>
        /// True for the shared instance. It selects the root folder, which list in a book's JSON
        /// holds the units, and each loaded resource's isShared flag.
        /// </summary>
        private bool m_SharedType;

        /// <summary>
        /// Caches keyed by book id, unit id and resource id; the two int-keyed maps fill while
        /// chapters load and are emptied by Clear.
        /// </summary>
        private Dictionary<string, MyResourcesBookBean> m_Books;
        private Dictionary<int, MyResourcesChapterBean> m_Chapters;
        private Dictionary<int, MyResourcesBean> m_Resources;

        private string m_FileRootPath;    //file save path. 
        private string m_RootFolderName;
        private string m_ConfigFile;

        /// <summary>
        /// Callback of the registration in progress; one field is enough because m_RegisterSlot
        /// admits one registration at a time.
        /// </summary>
        private Action<bool> m_OnRegisterEnd;
        /// <summary>
        /// Wait in RegisterUpload blocks the next caller until DoOnRegisterEnd releases the single
        /// slot.
        /// </summary>
        private System.Threading.SemaphoreSlim m_RegisterSlot = new System.Threading.SemaphoreSlim(1);

        private static MyResourcesContainer s_Instance;
        private static MyResourcesContainer s_SharedInstance;

        #endregion


        #region constructor

        /// <summary>
        /// Paths are built once here from the user id current at construction. For user id 7 the
        /// personal root is &lt;persistentMyResourcesPath&gt;/7/ and the shared root is
        /// &lt;persistentMyResourcesPath&gt;/7/SharedWares/.
        /// </summary>
        private MyResourcesContainer(bool bShared = false)
        {
            m_SharedType = bShared;
            m_Books = new Dictionary<string, MyResourcesBookBean>();
            m_Chapters = new Dictionary<int, MyResourcesChapterBean>();
            m_Resources = new Dictionary<int, MyResourcesBean>();

            m_UpdatedBookIds = new List<string>();

            if (m_SharedType)
            {
                m_FileRootPath = BraneTor.EnvironmentPath.persistentMyResourcesPath
                    + "/" + BraneTor.ClientToServer.Instance.GetUserInfo().appUserID + "/SharedWares/";
            }
            else
            {
                m_FileRootPath = BraneTor.EnvironmentPath.persistentMyResourcesPath + "/" + BraneTor.ClientToServer.Instance.GetUserInfo().appUserID + "/";
            }
            m_RootFolderName = FileHelper.FileNameFromUrl(BraneTor.EnvironmentPath.persistentMyResourcesPath);
            // The index file sits inside the root and is named after what FileNameFromUrl returns
            // for persistentMyResourcesPath.
            m_ConfigFile = m_FileRootPath + m_RootFolderName + ".json";
        }
        #endregion
        /// <summary>
        /// Runs on the worker thread started by UploadOneFile: it uploads, registers the returned
        /// URL, then copies the file locally. The result map is keyed by HttpUploader.RetCode. A
        /// Success entry holds the URL, and an empty URL counts as failure. A Fail entry holds the
        /// message to show. With neither entry, a fixed prompt is shown and the item fails.
        /// </summary>
        private void DoUploadOneFile(UpLoadInfo oUploadInfo, TransportItem oItem)
        {
            // Fires from the uploader. Contains makes a second call a no-op, and a deleted item is
            // left alone.
            Dictionary<int, string> oRes = UploadSource(oUploadInfo.sPath, BraneTor.ClientToServer.Instance.GetUserInfo().appUserID
                , oUploadInfo.bIsCover, oUploadInfo.sUrl, Url =>
                {
                    LogHelper.Log("---------" + oUploadInfo.isDelete);
                    if (oUploadInfo.isDelete)
                    {
                        return;
                    }
                    else
                    {
                        if (m_AllInUploadList.Contains(oUploadInfo))
                        {
                            MyResourcesMainView.GetInstance().SetUploadCount(false);
                            m_AllInUploadList.Remove(oUploadInfo);
                        }
                        else
                        { }
                    }
                },
                (nUploadSize, nTotalSize) => { oItem.GetUpLoadSize(nUploadSize, nTotalSize); }
            );
            LogHelper.Log("=======-" + oUploadInfo.isDelete);
            // A deletion during the upload suppresses every prompt and every item state change.
            if (oUploadInfo.isDelete)
            {
                return;
            }
            else
            {
                if (oRes.ContainsKey((int)HttpUploader.RetCode.Success))
                {
                    if (string.IsNullOrEmpty(oRes[(int)HttpUploader.RetCode.Success]))
                    {
                        BraneTor.PromptingUser.Instance.ShowImageLine("上传失败", 3f);
                        oItem.UploadFailure();
                    }
                    else
                    { 
                    // Stored on the upload info before registration, so the registration request
                    // carries the new URL.
                    oUploadInfo.sUrl = oRes[(int)HttpUploader.RetCode.Success];
                    RegisterUpload(oUploadInfo, bRegistered =>
                    {
                        // Only a confirmed registration copies the file locally, marks the item
                        // done and calls UploadBookChange on the main view.
                        if (bRegistered)
                        {
                            CopySource(oUploadInfo);
                            oItem.UploadSuccess();
                            MyResourcesMainView.GetInstance().UploadBookChange();
                            BraneTor.PromptingUser.Instance.ShowImageLine(oUploadInfo.bIsCover ? "覆盖上传" : "上传成功", 3f);
                        }
                        else
                        {
                            BraneTor.PromptingUser.Instance.ShowImageLine(oUploadInfo.bIsCover ? "上传失败" : "添加资源失败!", 3f);
                            oItem.UploadFailure();
                        }
                    });
                    }
                }
                else if (oRes.ContainsKey((int)HttpUploader.RetCode.Fail))
                {
                    BraneTor.PromptingUser.Instance.ShowImageLine(oRes[(int)HttpUploader.RetCode.Fail], 3f);
                    oItem.UploadFailure();
                }
                else
                {
                    BraneTor.PromptingUser.Instance.ShowImageLine("没有网络", 3f);
                    oItem.UploadFailure();
                }
            }
            
        }

        /// <summary>
        /// Registers an uploaded file, one registration at a time. Cover uploads replace an
        /// existing resource through RenewalBooksToServer; others are added as new under the
        /// item's book and unit. Every path that ends a registration frees the slot before oOnEnd
        /// hears the result: the reply's handler, or at once when SendMsg would send nothing
        /// (offline) and no reply would come.
        /// </summary>
        public void RegisterUpload(UpLoadInfo oUploadInfo, Action<bool> oOnEnd)
        {
            // Blocks the calling thread while another registration holds the slot.
            m_RegisterSlot.Wait();
            m_OnRegisterEnd = oOnEnd;
            if (!BraneTor.StartNetworkingSorting.Instance.isSuccess || BraneTor.StartNetworkingSorting.Instance.isLocalMode)
            {
                DoOnRegisterEnd(false);
                return;
            }
            List<UpLoadInfo> UploadInfoList = new List<UpLoadInfo>();
            UploadInfoList.Add(oUploadInfo);
            // Subscribe before sending so the reply finds the handlers. The end detaches both
            // success and failure, so one reply leaves neither attached.
            if (oUploadInfo.bIsCover)
            {
                RenewalBooksToServer.Instance.OnSuccess += DoOnRegisterSuccess;
                RenewalBooksToServer.Instance.OnFailure += DoOnRegisterFailure;
                RenewalBooksToServer.Instance.GetUpdateInfoFromServer(UploadInfoList, oUploadInfo.sBookId);
            }
            else
            {
                // On the add path a prompt is shown as the request goes out, before the server
                // answers.
                BraneTor.PromptingUser.Instance.ShowImageLine("上传成功", 3f);
                AdditionMyResourceToServer.Instance.OnSuccess += DoOnRegisterSuccess;
                AdditionMyResourceToServer.Instance.OnFailure += DoOnRegisterFailure;
                AdditionMyResourceToServer.Instance.AddResourceInfoFromServer(UploadInfoList, oUploadInfo.sBookId, oUploadInfo.sUnitId);
            }
        }
        private void DoOnRegisterSuccess()
        {
            DoOnRegisterEnd(true);
        }
        private void DoOnRegisterFailure()
        {
            DoOnRegisterEnd(false);
        }
        /// <summary>
        /// The slot is freed before the end's own work runs, so the next registration goes on
        /// even if that work throws.
        /// </summary>
        private void DoOnRegisterEnd(bool bRegistered)
        {
            // Detaches from both services, whichever was used; removing a handler that was never
            // added leaves an event unchanged.
            RenewalBooksToServer.Instance.OnSuccess -= DoOnRegisterSuccess;
            RenewalBooksToServer.Instance.OnFailure -= DoOnRegisterFailure;
            AdditionMyResourceToServer.Instance.OnSuccess -= DoOnRegisterSuccess;
            AdditionMyResourceToServer.Instance.OnFailure -= DoOnRegisterFailure;
            // Copied before the release because the next registration may overwrite
            // m_OnRegisterEnd as soon as the slot is free.
            Action<bool> oOnEnd = m_OnRegisterEnd;
            m_RegisterSlot.Release();
            oOnEnd(bRegistered);
        }

        /// <summary>
        /// Copies the uploaded file to &lt;root&gt;&lt;bookId&gt;/&lt;unitId&gt;/&lt;title&gt;,
        /// overwriting a file of that name; nothing is copied if the source is gone.
        /// </summary>
        private void CopySource(UpLoadInfo oUploadInfo)
        {
            string sPath = GetResourcesDic(oUploadInfo.sBookId, oUploadInfo.sUnitId);
            if (!FileHelper.FileExists(sPath))
            {
                FileHelper.CreatDirectory(sPath);
            }
            if (FileHelper.FileExists(oUploadInfo.sPath))
            {
                File.Copy(oUploadInfo.sPath, sPath + "/" + oUploadInfo.sTitle, true);
            }
            else { }
        }

        /// <summary>
        /// The caller returns at once; progress reaches oItem through the uploader's callback.
        /// </summary>
        public void UploadOneFile(UpLoadInfo oUploadInfo, TransportItem oItem)
        {
            BackgroundWorker oWorker = new BackgroundWorker();
            oWorker.WorkerReportsProgress = true;
            oWorker.WorkerSupportsCancellation = true;
            oWorker.DoWork += new DoWorkEventHandler(DoOnUploadOneFile);
            WorkerArgs oArgs = new WorkerArgs();
            oArgs.loadInfo = oUploadInfo;
            oArgs.transportItem = oItem;
            oWorker.RunWorkerAsync(oArgs);
        }

        private void DoOnUploadOneFile(object oSender, DoWorkEventArgs oArgs)
        {
            // WorkerArgs carries the upload info and its transport item, since DoWork receives a
            // single argument.
            WorkerArgs oWorkerArgs = (WorkerArgs)oArgs.Argument;
            DoUploadOneFile(oWorkerArgs.loadInfo, oWorkerArgs.transportItem);
        }

        /// <summary>
        /// Returns null when the file does not exist; otherwise returns whatever
        /// Uploader.UploadFile returns, with bIsCover and sOldurl passed through unchanged.
        /// </summary>
        public Dictionary<int, string> UploadSource(string sUploadFile, string sUserID, bool bIsCover = false, string sOldurl = "", GetUploadResUrl oDoUploadRes = null
            , UploadProgressHandlerEx oOnProgress = null)
        {
            if (FileHelper.FileExists(sUploadFile))
            {
                return Uploader.UploadFile(sUploadFile, sUserID, bIsCover, sOldurl, oDoUploadRes, oOnProgress);
            }
            return null;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so later updates and Clear show through.
        /// </summary>
        public List<string> GetUpdateBookIds()
        {
            return m_UpdatedBookIds;
        }

        /// <summary>
        /// Picks the container by the bean's isShared flag, so the path uses the matching root.
        /// </summary>
        public static string GetResourceFileGlobally(MyResourcesBean oBean)
        {
            if (oBean.isShared)
            {
                return sharedInstance.GetResourceFile(oBean);
            }
            return Instance.GetResourceFile(oBean);
        }

        /// <summary>
        /// Same path with the extension swapped: .../B1/12/a.mp4 becomes .../B1/12/a.stmp.
        /// </summary>
        public static string GetResourceStampFile(MyResourcesBean oBean)
        {
            string sRet = GetResourceFileGlobally(oBean);
            sRet = Path.ChangeExtension(sRet, ".stmp");
            return sRet;
        }

        public string GetResourceFile(MyResourcesBean oBean)
        {
            return m_FileRootPath + oBean.bookId + "/" + oBean.chapter.id + "/" + FileHelper.FileNameFromUrl(oBean.sourceUrl);
        }

        /// <summary>
        /// Uses the temp path with no user or shared segment, so both containers map a given book,
        /// chapter and file to one play path.
        /// </summary>
        public string GetMyResPlayFile(MyResourcesBean oBean)
        {
            
            return BraneTor.EnvironmentPath.persistentTempPath + "/MyResources/" + oBean.bookId + "/" + oBean.chapter.id + "/" + FileHelper.FileNameFromUrl(oBean.sourceUrl);
        }

        public string GetResourcesDic(string sBookId, string sChapterId)
        {
            return m_FileRootPath + sBookId + "/" + sChapterId + "/";
        }

        /// <summary>
        /// Returns only books that have at least one loaded chapter and that BookInfoList knows, in
        /// m_Books order.
        /// </summary>
        public List<BookBean> GetBookBeanList()
        {
            List<BookBean> oList = new List<BookBean>();
            foreach (var oItem in m_Books)
            {
                if (oItem.Value.chapterBeans.Count == 0)
                {
                    continue;
                }
                BookBean oBook = BookInfoList.GetInstance().GetBookBean(oItem.Key);
                if (oBook != null)
                {
                    oList.Add(oBook);
                }
            }
            return oList;
        }

        /// <summary>
        /// Linear search across every book's chapters; returns the first match, or null.
        /// </summary>
        public MyResourcesChapterBean GetChapterById(int nChapterId)
        {
            List<string> oKeys = new List<string>(m_Books.Keys);
            for (int i = 0; i < oKeys.Count; i++)
            {
                List<MyResourcesChapterBean> oChapters = m_Books[oKeys[i]].chapterBeans;
                for (int j = 0; j < oChapters.Count; j++)
                {
                    if (oChapters[j].id == nChapterId)
                    {
                        return oChapters[j];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The personal container is searched first, so a resource id present in both resolves to
        /// the personal bean.
        /// </summary>
        public static MyResourcesBean GetResBeanGlobally(int sResId)
        {
            MyResourcesBean oBean = Instance.GetResBean(sResId);
            if (oBean == null)
            {
                oBean = sharedInstance.GetResBean(sResId);
            }
            return oBean;
        }
        /// <summary>
        /// Returns the first resource with that id in book, chapter and list order, or null.
        /// </summary>
        public MyResourcesBean GetResBean(int sResId)
        {
            List<string> oKeys = new List<string>(m_Books.Keys);
            for (int i = 0; i < oKeys.Count; i++)
            {
                List<MyResourcesChapterBean> oChapters = m_Books[oKeys[i]].chapterBeans;
                for (int j = 0; j < oChapters.Count; j++)
                {
                    List<MyResourcesBean> oResList = oChapters[j].resourcesBeanBeans;
                    for (int n = 0; n < oResList.Count; n++)
                    {
                        if (oResList[n].resourcesId == sResId)
                        {
                            return oResList[n];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Compares case-sensitively against extensions without a dot: "mp4" is Microlecture, while
        /// "MP4" or ".mp4" is None.
        /// </summary>
        public MyResourcesElementType GetElementType(string sPostFix)
        {
            if (sPostFix.Equals("ppt") || sPostFix.Equals("pptx"))
            {
                return MyResourcesElementType.CompanionPPT;
            }
            else if (sPostFix.Equals("mp4") || sPostFix.Equals("avi") || sPostFix.Equals("wmv"))
            {
                return MyResourcesElementType.Microlecture;
            }
            else
            {
                return MyResourcesElementType.None;
            }
        }

        /// <summary>
        /// Type codes: 1 is Microlecture, 2 is CompanionPPT, and any other value is None.
        /// </summary>
        public MyResourcesElementType GetResourcesType(int nType)
        {
            int nResID = nType;
            switch (nResID)
            {
                case 1:
                    return MyResourcesElementType.Microlecture;
                case 2:
                    return MyResourcesElementType.CompanionPPT;
                default:
                    return MyResourcesElementType.None;
            }
        }

        public void SetIcon(Image oImage, int nType)
        {
            SetIcon(oImage, GetResourcesType(nType));
        }

        /// <summary>
        /// Loads the icon from an application-relative path; None leaves the image's current Source
        /// unchanged.
        /// </summary>
        public void SetIcon(Image oImage, MyResourcesElementType oType)
        {
            switch (oType)
            {
                case MyResourcesElementType.Microlecture:
                    {
                        string sPath = "/Resource/Images/MyResources/VideoSign.png";
                        oImage.Source = new BitmapImage(new Uri(sPath, UriKind.Relative));
                        break;
                    }
                case MyResourcesElementType.CompanionPPT:
                    {
                        string sPath = "/Resource/Images/MyResources/PPTSign.png";
                        oImage.Source = new BitmapImage(new Uri(sPath, UriKind.Relative));
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        #region book info read/write

        /// <summary>
        /// Returns null for an unknown id instead of the KeyNotFoundException the indexer would
        /// throw.
        /// </summary>
        public MyResourcesBookBean GetBook(string sBookId)
        {
            if (!m_Books.ContainsKey(sBookId))
            {
                return null;
            }
            return m_Books[sBookId];
        }

        /// <summary>
        /// Resets every cache and the updated-book list; each book is cleared before the map drops
        /// it.
        /// </summary>
        private void Clear()
        {
            foreach (KeyValuePair<string, MyResourcesBookBean> oItem in m_Books)
            {
                oItem.Value.Clear();
            }
            m_Books.Clear();

            m_Chapters.Clear();

            m_Resources.Clear();

            m_UpdatedBookIds.Clear();
        }

        /// <summary>
        /// Order matters: the index fills m_Books, and LoadBookDetails loads only books already in
        /// m_Books.
        /// </summary>
        public void LoadAllLocalCachedData()
        {
            Clear();    //First clear all cached data.
            LoadBookInfoFromLocalFile();
            LoadBookDetails();
        }

        /// <summary>
        /// Writes {"bookInfo":[{"bookId":...,"maxUpdateTime":...},...]}, replacing the whole index
        /// file; with no books, "bookInfo" is an empty array.
        /// </summary>
        public void SaveBookInfoToLocalFile()
        {
            JsonData oRet = new JsonData();
            oRet[MyResourcesContainer.BookInfo] = new JsonData();
            oRet[MyResourcesContainer.BookInfo].SetJsonType(JsonType.Array);
            foreach (KeyValuePair<string, MyResourcesBookBean> oItem in m_Books)
            {
                JsonData oBookInfo = new JsonData();
                oBookInfo[BookID] = oItem.Value.bookId;
                oBookInfo[MaxUpdateTime] = oItem.Value.maxUpdateTime;

                oRet[MyResourcesContainer.BookInfo].Add(oBookInfo);
            }
            // m_ConfigFile is fixed in the constructor, so each container keeps its own index.
            FileHelper.WriteJson(m_ConfigFile, oRet.ToJson());
        }

        /// <summary>
        /// Returns the parsed index as stored, or null when no index file exists; nothing is
        /// cached.
        /// </summary>
        public JsonData GetBookInfoJson()
        {
            if (FileHelper.FileExists(m_ConfigFile))
            {
                JsonData oJsonData = JsonMapper.ToObject(FileHelper.ReadText(m_ConfigFile));
                return oJsonData;
            }
            return null;
        }

		/// <summary>
		/// With a config file, books are rebuilt from it and a repeated bookId makes Dictionary.Add
		/// throw. Then every BookInfoList book the index lacks (all of them without a file) joins it
		/// with the seed time, and the index is saved when one joined or the file was missing.
		/// </summary>
		public void LoadBookInfoFromLocalFile()
        {
            m_Books.Clear();
			if (FileHelper.FileExists(m_ConfigFile))
            {
                JsonData oJsonData = JsonMapper.ToObject(FileHelper.ReadText(m_ConfigFile));
                JsonData oBooks = oJsonData[MyResourcesContainer.BookInfo];
                for (int i = 0; i < oBooks.Count; i++)
                {
                    // Books read from the index get an empty name; only books added from
                    // BookInfoList below carry one.
                    MyResourcesBookBean oBook = new MyResourcesBookBean(oBooks[i][BookID].ToString(),
										  "",
										  oBooks[i][MaxUpdateTime].ToString());
                    m_Books.Add(oBooks[i][BookID].ToString(), oBook);
                }
            }
			// Checked after reading, so a missing file forces a save even when BookInfoList adds
			// nothing.
			bool bSave = !FileHelper.FileExists(m_ConfigFile);
			List<BookBean> bookList = BookInfoList.GetInstance().bookList;
			for (int i = 0; i < bookList.Count; i++)
			{
				if (!m_Books.ContainsKey(bookList[i].bookId))
				{
					m_Books.Add(bookList[i].bookId, 
								new MyResourcesBookBean(bookList[i].bookId, 
														bookList[i].bookName, 
														"0000-00-00 00:00:00"));
					bSave = true;
				}
			}
			if (bSave)
			{
				SaveBookInfoToLocalFile();
            }
        }

        private void LoadBookDetails()
        {
            // Iterates over a copy of the keys because each LoadOneBookList call assigns into
            // m_Books.
            List<string> oKeys = new List<string>(m_Books.Keys);
            for (int i = 0; i < oKeys.Count; i++)
            {
                LoadOneBookList(oKeys[i]);
            }
        }

        /// <summary>
        /// Entries for books not in m_Books are skipped. The index is rewritten whenever the reply
        /// lists any book, even if none matched.
        /// </summary>
        public void UpdateBookInfoFromServer(JsonData oUpdatedBookList)
        {
            for (int i = 0; i < oUpdatedBookList.Count; i++)
            {
                string sBookId = (string)oUpdatedBookList[i][BookID];
                string sMaxUpdateTime = (string)oUpdatedBookList[i][MaxUpdateTime];
                if (m_Books.ContainsKey(sBookId))
                {
                    m_Books[sBookId].maxUpdateTime = sMaxUpdateTime;
                    m_UpdatedBookIds.Add(sBookId);
                }
            }
            if (oUpdatedBookList.Count > 0)
            {
                SaveBookInfoToLocalFile();
            }
        }
        #endregion


        #region book details read/write
        /// <summary>
        /// Reads &lt;root&gt;&lt;bookId&gt;.json; with no file, or with a book not in m_Books, the
        /// book keeps its current chapters.
        /// </summary>
        public void LoadOneBookList(string sBookId)
        {
            if (!m_Books.ContainsKey(sBookId))
            {
                return;
            }
            string sJsonPath = GetJsonFilePath(sBookId);
            if (FileHelper.FileExists(sJsonPath))
            {
                JsonData oJsonData = JsonMapper.ToObject(FileHelper.ReadText(sJsonPath));
                LoadOneBookList(sBookId, oJsonData);
            }
        }

        /// <summary>
        /// Unknown ids are ignored; a known id rewrites the whole index file with the new time.
        /// </summary>
        public void UpdateBookTime(string sBookId, string sMaxTime)
        {
            if (m_Books.ContainsKey(sBookId))
            {
                m_Books[sBookId].maxUpdateTime = sMaxTime;
                SaveBookInfoToLocalFile();
            }
        }

        /// <summary>
        /// Clears the book first, so reloading does not duplicate chapters. The shared container
        /// reads data.userResList and the personal one data.unitIds; either is an object keyed by
        /// unit id.
        /// </summary>
        public void LoadOneBookList(string sBookId, JsonData oJson)
        {
            if (!m_Books.ContainsKey(sBookId))
            {
                return;
            }
            MyResourcesBookBean oBook = m_Books[sBookId];
            oBook.Clear();
            JsonData oUnitArray = null;
            if (m_SharedType)
            {
                oUnitArray = oJson[Res_Data][Res_UserResList];
            }
            else
            {
                oUnitArray = oJson[Res_Data][Res_UnitIds];
            }

            if (oUnitArray != null && oUnitArray.Count > 0)
            {
                // Newtonsoft only lists the object's property names in order. Each name is parsed
                // as an int unit id, so {"12":{...},"15":{...}} loads chapters 12 and 15, and a
                // non-numeric name makes Int32.Parse throw.
                JObject oJsonObj = JsonConvert.DeserializeObject(oUnitArray.ToJson()) as JObject;
                List<string> oKeys = new List<string>();
                foreach (var item in oJsonObj.Properties().ToArray())
                {
                    oKeys.Add(item.Name);
                }

                foreach (string sKey in oKeys)
                {
                    LoadOneChapter(ref oBook, Int32.Parse(sKey), oUnitArray[sKey]);
                }
            }
            m_Books[sBookId] = oBook;
        }

        /// <summary>
        /// A unit object holds an optional unitName plus one property per resource; every property
        /// other than unitName is loaded as a resource.
        /// </summary>
        private void LoadOneChapter(ref MyResourcesBookBean oBook, int nUnitId, JsonData oJson)
        {
            string sChapterName = (oJson[Res_UnitName] != null) ? (string)oJson[Res_UnitName] : "";
            MyResourcesChapterBean oOneChapter = new MyResourcesChapterBean(oBook, nUnitId, sChapterName);
            oBook.AddChapter(oOneChapter);
            // Assigned by key, so a unit id loaded again replaces the earlier chapter here, while
            // m_Resources below keeps the first bean for each resource id.
            m_Chapters[nUnitId] = oOneChapter;

            JObject oJsonObj = JsonConvert.DeserializeObject(oJson.ToJson()) as JObject;
            foreach (var item in oJsonObj.Properties().ToArray())
            {
                if (!item.Name.Equals(Res_UnitName)) 
                {
                    var res = LoadOneResource(ref oOneChapter, oJson[item.Name], true, nUnitId);
                    oOneChapter.Add(res);
                    if (!m_Resources.ContainsKey(res.resourcesId))
                    {
                        m_Resources.Add(res.resourcesId, res);
                    }
                }
            }
        }

        /// <summary>
        /// The bean's unit id comes from the resource's own scuId field. Size and duration go
        /// through ToString and double.Parse, so both numbers and numeric strings load.
        /// </summary>
        private MyResourcesBean LoadOneResource(ref MyResourcesChapterBean oChapter, JsonData oJson, bool bPublished, int nUnitId = -1)
        {
            if (!bPublished)
            {
                nUnitId = (int)oJson[Res_UnitIds];
            }
            int nResID = (int)oJson[Res_ResId];
            string sTitle = (string)oJson[Res_Title];
            string sUpdateTime = (string)oJson[Res_UpdateTime];
            
            string sSourceUrl = (string)oJson[Res_Url];
            string sUserID = oJson[Res_UserID].ToString();
            int nUnitID = (int)oJson[Res_UnitId];

            double nSize = double.Parse(oJson[Res_Size].ToString());

            string sBookId = oJson[Res_BookId].ToString();
            int nType = (int)oJson[Res_Type];
            double nVideoDuration = double.Parse(oJson[Res_VideoDuration].ToString());
            int nIsOpen = (int)oJson[Res_IsOpen];

            // isShared records which container loaded the bean; GetResourceFileGlobally relies on
            // it.
            return new MyResourcesBean(oChapter, nResID, sTitle, sSourceUrl, sUserID, nUnitID, nSize, sUpdateTime, sBookId, nIsOpen, nType, nVideoDuration)
            {
                isShared = m_SharedType
            };
        }

        /// <summary>
        /// Writes the reply verbatim to the file LoadOneBookList(string) reads, so a later local
        /// load replays it.
        /// </summary>
        public void SaveOneBookList(string sBookId, JsonData oJson)
        {
            FileHelper.WriteJson(GetJsonFilePath(sBookId), oJson.ToJson());
        }

        /// <summary>
        /// A book's JSON sits beside its folder: &lt;root&gt;B1.json next to &lt;root&gt;B1/.
        /// </summary>
        private string GetJsonFilePath(string sBookId)
        {
            return m_FileRootPath + sBookId + ".json";
        }
        #endregion

    }
}
