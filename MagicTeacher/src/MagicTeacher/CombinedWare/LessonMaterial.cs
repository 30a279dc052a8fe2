/*
 * Represents one item of a combined courseware, identified by an id and a type. Its title, icon,
 * URL and local file come lazily from the container that matches its type. FindAsset fills these
 * fields and sets m_IsValid. Once the item is valid, FindAsset returns at once; while it is
 * invalid, every property read repeats the lookup and first blanks the title, URL and local file.
 * The constructor that takes a title and icon skips the lookup, but the first property read runs
 * FindAsset and overwrites both values. Play dispatches by type to the courseware player, a
 * full-screen video window or the PPT operator.
 */
using MagicTeacher.Microlecture;
using MagicTeacher.CompanionPPT;
using MagicTeacher.MyResources;
using Download;
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.Models.PPT;
using MagicTeacher.Models;
using MagicTeacher.Views.Microlecture;
using System.Windows;
using BraneTor;

namespace MagicTeacher.CombinedWare
{
    public class LessonMaterial
    {
        /// <summary>
        /// For every type except CourseWare this is parsed with int.Parse, which throws on
        /// non-numeric text.
        /// </summary>
        public string id { get; private set; }

        public LessonMaterialType type { get; private set; }

        private string m_Title = "";
        /// <summary>
        /// Each read may run FindAsset, so it returns an empty string while the item is invalid.
        /// </summary>
        public string title { get { return Getitle(); } }

        private string m_Icon = "";
        public string icon { get { return GetIcon(); } }

        private string m_Url = "";
        public string url { get { return GetUrl(); } }

        private string m_LocalFile = "";
        public string localFile { get { return GetLocalFile(); } }


        public CoursewareBean courseware
        {
            get;
            private set;
        }

        public MicrolectureBean m_Microlecture
        {
            get;
            private set;
        }

        public CompanionPptBean m_PPT
        {
            get;
            private set;
        }

        public MyResourcesBean m_MyResource
        {
            get;
            private set;
        }

        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public bool Checked { get; set; }   //素材是否勾选

        private bool m_IsValid = false;
        /// <summary>
        /// Runs the lookup immediately, so title, icon and validity are ready after construction.
        /// </summary>
        public LessonMaterial(string sId, LessonMaterialType oType)
        {
            id = sId;
            type = oType;
            courseware = null;

            m_Microlecture = null;
            m_PPT = null;
            m_MyResource = null;
            m_IsValid = false;
            Checked = false;
            FindAsset();
        }

        /// <summary>
        /// Keeps the given title and icon until the first read of title, icon, url, localFile or
        /// valid runs FindAsset and replaces them.
        /// </summary>
        public LessonMaterial(string sId, LessonMaterialType oType, string sTitle, string sIcon)
        {
            this.id = sId;
            this.type = oType;
            courseware = null;

            m_Microlecture = null;
            m_PPT = null;
            m_MyResource = null;
            m_IsValid = false;
            Checked = false;

            m_Title = sTitle;
            m_Icon = sIcon;
        }
        
        /// <summary>
        /// 外部要判断每个元素是否有效，可以使用这个属性
        /// </summary>
        public bool valid
        {
            // Reading this property triggers the lookup, so an item whose asset appears later
            // becomes valid on a later read.
            get
            {
                FindAsset();
                return m_IsValid;
            }
        }
        
        /// <summary>
        /// 每种类型查找自己对应的资源
        /// </summary>
        private void FindAsset()
        {
            // A successful lookup is never repeated; the cached bean and fields stay as first
            // found.
            if (m_IsValid)
            {
                return;
            }

            m_IsValid = false;
            m_Title = "";
            m_Url = "";
            m_LocalFile = "";

            string ICON_PATH = BraneTor.EnvironmentPath.GetResourcePath() + "Images/CombinedWare/";
            string sIconFile = "";
            switch (type)
            {
                case LessonMaterialType.CourseWare:
                    sIconFile = "CW_CoursewareDefault.png";
                    // Courseware is looked up by the string id; the other types look up their
                    // beans by the parsed integer id.
                    courseware = BookMessage.Instance.GetCourseware(this.id);
                    if (courseware != null)
                    {
                        m_IsValid = true;
                        m_Title = courseware.name;
                    }
                    break;

                case LessonMaterialType.Microlecture:
                    sIconFile = "CW_Video.png";
                    m_Microlecture = MicrolectureContainer.Instance.GetMicrolectureById(int.Parse(id));
                    if (m_Microlecture != null)
                    {
                        m_IsValid = true;
                        m_Title = m_Microlecture.title;
                        m_Url = m_Microlecture.videoUrl;
                        m_LocalFile = MicrolectureContainer.Instance.GetLectureVedioFile(m_Microlecture);
                    }
                    break;

                case LessonMaterialType.CompanionPPT:
                    sIconFile = "CW_PPT.png";
                    m_PPT = CompanionPptContainer.Instance.GetCompanionPptById(int.Parse(id));
                    if (m_PPT != null)
                    {
                        m_IsValid = true;
                        m_Title = m_PPT.title;
                        m_Url = m_PPT.url;
                        m_LocalFile = CompanionPptContainer.Instance.GetPptFile(m_PPT);
                    }
                    break;

                case LessonMaterialType.UserResource:
                    sIconFile = "CW_PPT.png";
                    m_MyResource = MyResourcesContainer.GetResBeanGlobally(int.Parse(id));
                    if (m_MyResource != null)
                    {
                        m_IsValid = true;
                        m_Title = m_MyResource.title;
                        // A resource type of 1 gets the video icon, matching Play, which plays
                        // type 1 as video.
                        if (m_MyResource.type == 1)
                        {
                            sIconFile = "CW_Video.png";
                        }
                        m_Url = m_MyResource.sourceUrl;
                        m_LocalFile = MyResourcesContainer.GetResourceFileGlobally(m_MyResource);
                    }
                    break;
            }

            // The icon is set even when the lookup fails, giving the type's default image; a type
            // outside the switch gets only the folder path.
            m_Icon = ICON_PATH + sIconFile;
        }

        /// <summary>
        /// Returns -1 when this is not a user resource or its bean has not been found.
        /// </summary>
        public int GetResContentTypeId()
        {
            if (m_MyResource == null)
            {
                return -1;
            }
            return m_MyResource.type;
        }

        private string Getitle()
        {
            FindAsset();
            return m_Title;
        }

        private string GetIcon()
        {
            FindAsset();
            return m_Icon;
        }

        private string GetUrl()
        {
            FindAsset();
            return m_Url;
        }

        private string GetLocalFile()
        {
            FindAsset();
            return m_LocalFile;
        }

        /// <summary>
        /// Returns the book name for the item's book, or an empty string when the bean is not
        /// found. Each call repeats the bean lookup and stores the bean, but it does not change
        /// m_IsValid. Courseware uses BookInfoList with realID; the other types use
        /// MicrolectureContainer.GetBook with the bean's bookId.
        /// </summary>
        public string GetMaterialGradeStr()
        {
            string grade = "";
            switch (type)
            {
                case LessonMaterialType.CourseWare:
                     courseware = BookMessage.Instance.GetCourseware(this.id);
                    if (courseware != null)
                    {
                        string bookId1 = courseware.realID;
                        grade = BookInfoList.GetInstance().GetBookBean(bookId1).bookName;

                    }
                    break;
                case LessonMaterialType.Microlecture:
                    m_Microlecture = MicrolectureContainer.Instance.GetMicrolectureById(int.Parse(id));
                    if (m_Microlecture != null)
                    {
                        string bookId = m_Microlecture.bookId;
                        grade = MicrolectureContainer.Instance.GetBook(bookId).bookName;
                    }
                    break;
                case LessonMaterialType.CompanionPPT:
                    m_PPT = CompanionPptContainer.Instance.GetCompanionPptById(int.Parse(id));
                    if (m_PPT != null)
                    {
                        string bookId = m_PPT.bookId;
                        // Reading title here can run FindAsset as a side effect.
                        LogHelper.LogError("title =="+this.title+"   sid  ======" + bookId);
                        grade = MicrolectureContainer.Instance.GetBook(bookId).bookName;
                    }
                    break;
                case LessonMaterialType.UserResource:
                    m_MyResource = MyResourcesContainer.GetResBeanGlobally(int.Parse(id));
                    if (m_MyResource != null)
                    {
                        string bookId =m_MyResource.bookId;

                        grade = MicrolectureContainer.Instance.GetBook(bookId).bookName;
                    }
                    break;
            }
            return grade;
        }

        /// <summary>
        /// Like GetMaterialGradeStr, it repeats the bean lookup each call. It then asks BookMessage
        /// for the book's info and passes the same id again to GetChapterName; it returns an empty
        /// string when the bean is not found.
        /// </summary>
        public string GetMaterialUnitStr()
        {
            string unit = "";
            switch (type)
            {
                case LessonMaterialType.CourseWare:
                    courseware = BookMessage.Instance.GetCourseware(this.id);
                    if (courseware != null)
                    {
                        string bookId1 = courseware.realID;
                         unit = BookMessage.Instance.GetBookInfo(bookId1).GetChapterName(bookId1);

                    }
                    break;
                case LessonMaterialType.Microlecture:
                    m_Microlecture = MicrolectureContainer.Instance.GetMicrolectureById(int.Parse(id));
                    if (m_Microlecture != null)
                    {
                        string bookId = m_Microlecture.bookId;
                        unit = BookMessage.Instance.GetBookInfo(bookId).GetChapterName(bookId);
                    }
                    break;
                case LessonMaterialType.CompanionPPT:
                    m_PPT = CompanionPptContainer.Instance.GetCompanionPptById(int.Parse(id));
                    if (m_PPT != null)
                    {
                        string bookId = m_PPT.bookId;
                        unit = BookMessage.Instance.GetBookInfo(bookId).GetChapterName(bookId);
                    }
                    break;
                case LessonMaterialType.UserResource:
                    m_MyResource = MyResourcesContainer.GetResBeanGlobally(int.Parse(id));
                    if (m_MyResource != null)
                    {
                        string bookId = m_MyResource.bookId;

                        unit = BookMessage.Instance.GetBookInfo(bookId).GetChapterName(bookId);
                    }
                    break;
            }
            return unit;
        }

        /// <summary>
        /// 播放组合课件中的素材
        /// </summary>
        public void Play()
        {
            // An item whose lookup fails is skipped silently, so the switch can rely on the
            // matching bean being set.
            FindAsset();
            if (m_IsValid == false)
            {
                return;
            }
            switch (type)
            {
                case LessonMaterialType.CourseWare:
                    // The courseware is handed to the shared courseware player, which loads its
                    // bundle and scene.
                    BraneTor.PlayCourseware.Instance.StartLoadBundleAndLoadScene(courseware,true);
                    break;
                case LessonMaterialType.Microlecture:
                    PlayVideo(m_Url, m_LocalFile);
                    break;
                case LessonMaterialType.CompanionPPT:
                    // The PPT path is recomputed from the container rather than taken from the
                    // cached local file.
                    string filePath = CompanionPptContainer.Instance.GetPptFile(m_PPT);
                    PptOperator.GetInstance().PlayPPT(filePath, m_PPT.url, true);
                    break;
                case LessonMaterialType.UserResource:
                    if (m_MyResource.type == 1)
                    {
                        PlayVideo(m_Url, m_LocalFile);
                    }
                    else
                    {
                        // Non-video user resources are opened as PPT from the cached local file,
                        // with the source URL passed alongside.
                        PptOperator.GetInstance().PlayPPT(m_LocalFile, m_MyResource.sourceUrl, true);
                    }
                    break;
            }
        }
        private void PlayVideo(string sVideoUrl, string sLocalVideoPath)
        {
            // The main window owns the full-screen window.
            FullScreenWindow dialog = new FullScreenWindow();
            dialog.Owner = MainWindow.instance;

            //要求微课视频能像ppt一样回放，视频回到初始位置
            dialog.ShowAsFullScreen(sVideoUrl, sLocalVideoPath, false, 0, true);
        }
    }
}
