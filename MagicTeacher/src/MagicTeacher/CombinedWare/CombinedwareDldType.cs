/*
 * Wraps one item of a combined resource: either a plain file fetched by HTTP through a
 * DownloadManager, or an AR courseware whose parts a DownloadResourcesCtr fetches. Each
 * constructor forwards the inner downloader's end and progress events to OnDownloadEnd and
 * OnDownloadProgressChanged, which the owning CombinedwareDownloadCtr subscribes to before it
 * calls StartDownload. When an item is marked as already downloaded, or its courseware has
 * finished, StartDownload does no work and asks the controller to move on through GetOnDownload.
 */
using MagicTeacher.CombinedWare;
using Download;

namespace MagicTeacher.CombinedWare
{
    /// <summary>
    /// 下载单1个资源
    /// </summary>
    public class CombinedwareDldType
    {
        //AR课件，视频，PPT,AR微课资源
        private Download.DownloadInfo m_DownloadInfo;
        /// <summary>
        /// Set only by the courseware constructor and cleared when all its parts finish; the
        /// controller's HaveARCourseware matches on its realID, and StartDownload treats null as
        /// nothing left to fetch.
        /// </summary>
        public CoursewareBean coursewareBeanMsg { get; private set; }

        /// <summary>
        /// Set through SetHasDownload by the controller's HaveARCourseware; once true,
        /// StartDownload hands control straight back to the controller.
        /// </summary>
        private bool m_HasDownloaded;

        private string m_DescriptionText;
        

        public Download.DownloadResourcesCtr downloadResourcesCtr { get; private set; }
        private Download.DownloadManager downloadManager;

        private CombinedwareDownloadCtr m_CombinedwareDownloadCtr;

        public DownloadResType downloadVedioType { get; private set; }

        
        public CombinedwareDldType(Download.DownloadInfo oLessonMaterial, CombinedwareDownloadCtr oCombinedwareDownloadCtr)
        {
            m_CombinedwareDownloadCtr = oCombinedwareDownloadCtr;

            m_DownloadInfo = oLessonMaterial;
            SetDownloadType();

            downloadManager = new DownloadManager();
            // The wrappers read OnDownloadEnd and OnDownloadProgressChanged when the inner event
            // fires, so handlers added after construction, as the controller's StartDownload adds
            // them, still receive it.
            downloadManager.OnDownloadEnd += (string s) => { if (OnDownloadEnd != null) { OnDownloadEnd(s); } };
            downloadManager.OnDownloadProgressChanged += (float s) => { if (OnDownloadProgressChanged != null) { OnDownloadProgressChanged(s); } };

        }

        public CombinedwareDldType(CoursewareBean oCoursewareBean, CombinedwareDownloadCtr oCombinedwareDownloadCtr)
        {
            m_CombinedwareDownloadCtr = oCombinedwareDownloadCtr;

            coursewareBeanMsg = oCoursewareBean;

            // Only the URL is kept; the CourseWare type set next makes SetDownloadType choose
            // ARCourseware, which routes StartDownload to downloadResourcesCtr rather than
            // downloadManager.
            m_DownloadInfo = new DownloadInfo( oCoursewareBean.url, "", "");
            m_DownloadInfo.SetTypeAndID(oCoursewareBean.realID, LessonMaterialType.CourseWare);

            SetDownloadType();

            downloadResourcesCtr = new DownloadResourcesCtr();
            downloadResourcesCtr.OnAllDownloadEnd += () =>
            {
                if (OnDownloadEnd != null)
                {
                    OnDownloadEnd("All");
                }
                // Clearing the bean means a later StartDownload call goes straight to
                // GetOnDownload, and HaveARCourseware no longer matches this item.
                coursewareBeanMsg = null;
            };

            downloadResourcesCtr.OnDownloadError += () => { if (OnDownloadEnd != null) { OnDownloadEnd("Error"); } };
            downloadResourcesCtr.getDownloadManager.OnDownloadProgressChanged += (float s) => { if (OnDownloadProgressChanged != null) { OnDownloadProgressChanged(s); } };
        }

        public void SetHasDownload()
        {
            m_HasDownloaded = true;
        }

        /// <summary>
        /// Types other than the four listed leave downloadVedioType and m_DescriptionText at their
        /// current values.
        /// </summary>
        private void SetDownloadType()
        {
            if (m_DownloadInfo.lessonMaterialType == LessonMaterialType.CourseWare)  //AR课件
            {
                downloadVedioType = DownloadResType.ARCourseware;
                m_DescriptionText = "AR课件";
            }
            if (m_DownloadInfo.lessonMaterialType == LessonMaterialType.Microlecture)  //微课
            {
                downloadVedioType = DownloadResType.Microlecture;
                m_DescriptionText = "微课";
            }
            if (m_DownloadInfo.lessonMaterialType == LessonMaterialType.CompanionPPT) //ppt
            {
                downloadVedioType = DownloadResType.PPT;
                m_DescriptionText = "PPT";
            }
            if (m_DownloadInfo.lessonMaterialType == LessonMaterialType.UserResource) //本地资源
            {
                downloadVedioType = DownloadResType.MyResources;
                m_DescriptionText = "本地资源";
            }
      
        }

        public string GetDescriptionText()
        {
            string sText = m_DescriptionText;
            if (downloadResourcesCtr != null && downloadResourcesCtr.resourcesNum > 1)
            {
                // With several parts the counter is appended, e.g. description AR课件,
                // curResourceNum 2 and resourcesNum 5 give AR课件2/5; a single part shows the
                // description alone.
                sText = m_DescriptionText + downloadResourcesCtr.curResourceNum + "/" + downloadResourcesCtr.resourcesNum;
            }

            return sText;
        }

        public void StartDownload()
        {
            if (m_HasDownloaded)
            { 
                if (m_CombinedwareDownloadCtr != null)
                {
                    m_CombinedwareDownloadCtr.GetOnDownload();
                }
                return;
            }

            //视频
            if (downloadVedioType != DownloadResType.ARCourseware)
            {
                // Any non-ARCourseware type is fetched as one HTTP GET into m_DownloadInfo.file
                // with DownloadType.Video; this path uses downloadManager, which only the
                // DownloadInfo constructor creates.
                string sResUrl = m_DownloadInfo.url;
                LogHelper.LogWarning(sResUrl);
                downloadManager.StartHttpGET(sResUrl, m_DownloadInfo.file,Download.DownloadType.Video);
                return;
            }
            
            //包括AR课件，微课，PPT 和 包含它们的AR课件
            if (coursewareBeanMsg != null)
            {
                downloadResourcesCtr.CreatDownloadMsg(coursewareBeanMsg);
                return;
            }
            // Reached when the bean was already cleared by a finished download; this advances the
            // controller without fetching again.
            m_CombinedwareDownloadCtr.GetOnDownload();
        }

        public event Download.DownloadEnd OnDownloadEnd;
        public event Download.HttpConnect.DownloadProgressChanged OnDownloadProgressChanged;
    }
}
