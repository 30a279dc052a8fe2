/*
 * Holds a user's uploaded resources as a tree of book, chapter and resource objects, each child
 * keeping a reference to its parent. Books and chapters gather children through AddChapter and
 * Add, and their Clear methods take the tree apart from the top down. UpLoadInfo describes one
 * file to upload; its static dialog helper checks the chosen file's size and fills in default
 * unit, open and type values. WorkerArgs, EditInfo and ChangeInfo are small carriers pairing these
 * values with ids or a transport item.
 */
using BraneTor;
using System;
using System.Collections.Generic;
using System.IO;

namespace MagicTeacher.MyResources
{
    public class MyResourcesBean
    {
        public MyResourcesChapterBean chapter { get; private set; }
        public int resourcesId { get; private set; }
        public string title { get; private set; }
        public string sourceUrl { get; private set; }
        public string userId { get; private set; }
        public int scuId { get; private set; }
        public double size { get; private set; }
        public string userResUpdateTime { get; private set; }
        public string bookId { get; private set; }
        public int IsOpen { get; private set; }
        public int type { get; private set; }
        /// <summary>
        /// Only isShared can be changed after construction; every other property is fixed by the
        /// constructor.
        /// </summary>
        public bool isShared { get; set; }
        public double videoDuration { get; private set; }
        /// <summary>
        /// Reads the name from the parent chapter, so it needs a non-null chapter.
        /// </summary>
        public string unitName
        {
            get
            {
                return this.chapter.name;
            }
        }

        public MyResourcesBean(MyResourcesChapterBean oChapter, int nId, string sTitle, string sSourceUrl, string sUserId, int nScuId, double dSize, string sUserResUpdateTime, string sBookId, int nIsOpen, int nType, double dVideoDuration)
        {
            this.chapter = oChapter;
            this.resourcesId = nId;
            this.title = sTitle;
            this.sourceUrl = sSourceUrl;
            this.userId = sUserId;
            this.scuId = nScuId;
            this.size = dSize;
            this.userResUpdateTime = sUserResUpdateTime;
            this.bookId = sBookId;
            this.IsOpen = nIsOpen;
            this.type = nType;
            this.videoDuration = dVideoDuration;
        }
    }

    public class MyResourcesChapterBean
    {
        public MyResourcesBookBean book { get; private set; }
        public int id { get; private set; }
        public string name { get; private set; }
        public List<MyResourcesBean> resourcesBeanBeans { get; private set; }

        public MyResourcesChapterBean(MyResourcesBookBean oBook, int nId, string sName)
        {
            this.id = nId;
            this.name = sName;
            this.resourcesBeanBeans = new List<MyResourcesBean>();
            this.book = oBook;
        }

        /// <summary>
        /// Contains compares by reference here, so adding the same instance twice stores it once,
        /// while two equal-looking beans are both kept.
        /// </summary>
        public void Add(MyResourcesBean oBean)
        {
            if (!this.resourcesBeanBeans.Contains(oBean))
            {
                this.resourcesBeanBeans.Add(oBean);
            }
        }

        /// <summary>
        /// Each slot is set to null before the list is cleared; the beans themselves are left as
        /// they are.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < this.resourcesBeanBeans.Count; i++)
            {
                this.resourcesBeanBeans[i] = null;
            }
            this.resourcesBeanBeans.Clear();
        }
    }
    public class MyResourcesBookBean
    {

        public string maxUpdateTime;
        public string userId;
        public string bookId { get; private set; }
        public string bookName { get; private set; }
        public List<MyResourcesChapterBean> chapterBeans { get; private set; }

        /// <summary>
        /// Owner is taken from the logged-in user at construction, so UserMsgToServer must already
        /// hold user info.
        /// </summary>
        public MyResourcesBookBean(string sId, string sName, string sMaxUpdateTime = "0000-00-00 00:00:00")
        {
            this.bookId = sId;
            this.bookName = sName;
            this.maxUpdateTime = sMaxUpdateTime;
            this.userId = UserMsgToServer.Instance.userInfo.appUserID;
            this.chapterBeans = new List<MyResourcesChapterBean>();
        }

        public void AddChapter(MyResourcesChapterBean oChapter)
        {
            this.chapterBeans.Add(oChapter);
        }

        /// <summary>
        /// Clears every chapter first, so the whole book tree is emptied in one call.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < this.chapterBeans.Count; i++)
            {
                this.chapterBeans[i].Clear();
                this.chapterBeans[i] = null;
            }
            this.chapterBeans.Clear();
        }
    }

    public class UpLoadInfo
    {
        public bool isDelete { get; set; }
        public bool bIsCover = false;
        public string sBookId = "";
        public string sTitle = "";
        public string sPath = "";
        public string sUrl = "";
        public string sUnitId = "";
        public string sSize = "";
        /// <summary>
        /// Defaults are the string "2" for open state and type; the dialog helper overwrites both
        /// from the enums.
        /// </summary>
        public string sIsOpen = "2";
        public string sResType = "2";
        public string sResId = "";
        /// <summary>
        /// Static and writable, so one change affects every IsFileLengthValid check.
        /// </summary>
        public static int MaxFileNameLength = 40;
        /// <summary>
        /// 获取文件名
        /// </summary>
        /// <returns></returns>
        public string GetFileName()
        {
            string sFileName = FileHelper.FileNameFromUrl(this.sPath);
            return sFileName;
        }
        /// <summary>
        /// 判断文件是否超过了字符数
        /// </summary>
        /// <returns></returns>
        public bool IsFileLengthValid()
        {
            string sFileName = this.GetFileName();
            int nLength = sFileName.Length;
            return nLength <= MaxFileNameLength;
        }

        //选择文件
        public static UpLoadInfo GetUploadInfoByDialog(string sFilter, int nMaxSize)
        {
            UpLoadInfo oNewResInfo = null;
            if (ApplicationInfo.IsXPLower)
            {
                PromptingUser.Instance.ShowImageLine("操作系统版本过低，无法上传资源", 3f);
            }
            else
            {
                Microsoft.Win32.OpenFileDialog objOfd = new Microsoft.Win32.OpenFileDialog();
                objOfd.FilterIndex = 1;
                objOfd.Filter = sFilter;
                bool? bDialogResult = objOfd.ShowDialog();
                // GetValueOrDefault is true only for an actual true result, so cancel or close
                // yields null.
                if (bDialogResult.GetValueOrDefault() && bDialogResult.HasValue)
                {
                    FileInfo file = new FileInfo(objOfd.FileName);
                    long nFileLength = file.Length;
                    if (nFileLength == 0)
                    {
                        PromptingUser.Instance.ShowImageLine("资源大小是0，无法上传！", 3f);
                        return oNewResInfo;
                    }
                    else if (nMaxSize > 0 && (nFileLength / 1024 / 1024 > nMaxSize))
                    {
                        PromptingUser.Instance.ShowImageLine(string.Format("资源大小限{0}M以内哦！", nMaxSize), 3f);
                        return oNewResInfo;
                    }
                    oNewResInfo = new UpLoadInfo();
                    oNewResInfo.sTitle = FileHelper.FileNameFromUrl(objOfd.FileName);
                    oNewResInfo.sPath = objOfd.FileName;
                    // Unit id -1 means no chapter has been picked yet.
                    oNewResInfo.sUnitId = (-1).ToString();
                    // Size is stored in whole kilobytes, truncated: 1500 bytes becomes "1".
                    oNewResInfo.sSize = (nFileLength / 1024).ToString();
                    oNewResInfo.sIsOpen = ((int)(ResIsOpen.yes)).ToString();
                    oNewResInfo.sResType = ((int)(MyResourcesType.docComponent)).ToString();
                }
            }
            return oNewResInfo;
        }
    }

    class WorkerArgs
    {
        public UpLoadInfo loadInfo { get; set; }
        public Views.MyResources.TransportItem transportItem { get; set; }
    }

    public class EditInfo
    {
        public string sResId = "";
        public string sUrl = "";
    }

    public class ChangeInfo
    {
        public string sResId = "";
        public string sBookId = "";
        public string sUnitId = "";
    }
}
