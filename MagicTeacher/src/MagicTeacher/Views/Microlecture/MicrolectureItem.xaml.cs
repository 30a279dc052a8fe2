/*
 * Shows one microlecture card. InitData fills in the title and description, resolves the local
 * cover and video paths through MicrolectureContainer, deletes files under 5 KB and starts loading
 * the cover. A hover mask shows one of three states stored in m_CurtState by ShowMaskImage: 1
 * needs caching, 2 downloading, 3 ready to play. A click in state 1 starts a download, and
 * DownloadManagerEvent moves the mask along as that download reports progress and ends; a click in
 * state 3 opens a reused MicrolectureVideoView in parentGrid. The add-to-lesson button label
 * follows the LessonMaterialWarehouse material list through its change event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MoonPdfLib;
using System.Windows.Media.Animation;
using MagicTeacher.Microlecture;
using MagicTeacher.CombinedWare;
using MagicTeacher.Src.Utils;
using MagicTeacher.Views.CombinedWare;
using MagicTeacher.Src.Business.Other.Beans;
using MagicTeacher.Src;
using Download;
using MagicTeacher.Src.Business.History;

namespace MagicTeacher.Views.Microlecture
{
    public partial class MicrolectureItem : UserControl
    {
        /// <summary>
        /// Created on the first play and reused afterwards; it receives parentGrid only at
        /// creation, so parentGrid must be set before the first play.
        /// </summary>
        public MicrolectureVideoView m_MicrolectureVideoView;
        public Grid parentGrid;
        /// <summary>
        /// Handed to the video view on every entry into playback.
        /// </summary>
        public Action OnClickReturn;
        MicrolectureBean m_MicrolectureBean;
        private string m_ImgFileUrl;
        private string m_VideoFileUrl;
        private bool m_ShowAsTip;
        /// <summary>
        /// Mask state last set by ShowMaskImage: 1 not cached, 2 downloading, 3 cached. It stays 0
        /// until the first call, and while it is 0 a click only fetches messages.
        /// </summary>
        private int m_CurtState;
        /// <summary>
        /// True only in state 2, which keeps the mask visible when the mouse leaves during a
        /// download.
        /// </summary>
        private bool m_IsDownloading;
        /// <summary>
        /// Kept so that Stop can halt the cover load started by LoadImage.
        /// </summary>
        WPFSetImageHelper m_WPFSetImageHelper;
        public Action OnClickShowDetail;

        public MicrolectureItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null bean leaves the control blank and subscribes to nothing. bShowAsTip is passed on
        /// to choose which cover file path is used.
        /// </summary>
        public void InitData(MicrolectureBean oMicrolectureBean, bool bShowAsTip = false)
        {
            m_MicrolectureBean = oMicrolectureBean;

            if (m_MicrolectureBean != null)
            {
                this.tbTitle.Text = m_MicrolectureBean.title;
                this.tbDesc.Text = m_MicrolectureBean.desc;
                this.m_ShowAsTip = bShowAsTip;
                this.m_ImgFileUrl = MicrolectureContainer.Instance.GetLectureImgFile(m_MicrolectureBean, m_ShowAsTip);
                // Each check runs right after its path is resolved. A deleted undersized file then
                // counts as missing, so it is fetched again.
                CheckImgFile();
                this.m_VideoFileUrl = MicrolectureContainer.Instance.GetLectureVedioFile(m_MicrolectureBean);
                CheckVideoFile();
                //如果添加的文件夹下存在本资源，图标变成已添加，如果不存在则显示加入备课
                LessonMaterialWarehouse.GetInstance().OnDataChange += new DataChangeHandler(MicrolectureItem_OnDataChange);
                // Sets the initial button label. After that, MicrolectureItem_OnDataChange keeps
                // the label in step with warehouse changes.
                LessonMaterialWarehouse.GetInstance().GetBtnDefult(this.m_MicrolectureBean,this.btnAddLessionMaterial);

                // Posted to the dispatcher, so the cover load starts after the current UI work
                // finishes.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    LoadImage();
                }));
            }
        }

        /// <summary>
        /// 检查图是否ok
        /// </summary>
        private void CheckImgFile()
        {
            // Files under 5 * 1024 = 5120 bytes count as incomplete. For example, a 3000-byte
            // cover is deleted along with its companion ".m" files, whose names are built from the
            // same directory and base name. A missing file is left alone.
            if (FileHelper.FileExists(this.m_ImgFileUrl) && FileHelper.GetFileLength(this.m_ImgFileUrl) < 5 * 1024)
            {
                FileHelper.DeleFileSafely(this.m_ImgFileUrl);
                string sFileName = FileHelper.FileNameWithoutEx(this.m_ImgFileUrl);
                string sDir = FileHelper.GetDirectoryName(this.m_ImgFileUrl);
                string sStartVedio = sDir + "/Start" + sFileName + ".m";
                FileHelper.DeleFileSafely(sStartVedio);
                string sEndVedio = sDir + "/End.m" + sFileName + ".m";
                FileHelper.DeleFileSafely(sEndVedio);

            }
        }

        /// <summary>
        /// 检查视频是否ok
        /// </summary>
        private void CheckVideoFile()
        {
            // Uses the same 5120-byte threshold. Once the video is deleted, hovering shows state 1
            // and a click downloads it again.
            if (FileHelper.FileExists(this.m_VideoFileUrl) && FileHelper.GetFileLength(this.m_VideoFileUrl) < 5 * 1024)
            {
                FileHelper.DeleFileSafely(this.m_VideoFileUrl);
            }
        }

        /// <summary>
        /// Scans the warehouse list while holding a lock on it. An entry matches when its id equals
        /// microCourseId.ToString() and its type is Microlecture. The first match sets the "added"
        /// label and returns before the fallback line. If nothing matches, the label becomes "add
        /// to lesson".
        /// </summary>
        private void MicrolectureItem_OnDataChange()
        {
            lock (LessonMaterialWarehouse.GetInstance().materials)
            {
                List<LessonMaterial> materials = LessonMaterialWarehouse.GetInstance().materials;
                for (int i = 0; i < materials.Count; i++)
                {
                    if (materials[i].id == m_MicrolectureBean.microCourseId.ToString() && materials[i].type == LessonMaterialType.Microlecture)
                    {
                        btnAddLessionMaterial.Content = "已加入";
                        return;
                    }
                }
            }
            btnAddLessionMaterial.Content = "加入备课";
        }

        /// <summary>
        /// 加载图片
        /// </summary>
        private void LoadImage()
        {
            // The helper receives both the remote imgUrl and the local path. Fetching and caching
            // happen inside the helper.
            m_WPFSetImageHelper = new WPFSetImageHelper(this, this.m_MicrolectureBean.imgUrl, this.imgShowCover, this.m_ImgFileUrl);
        }

        /// <summary>
        /// 停止
        /// </summary>
        internal void Stop()
        {
            if (m_WPFSetImageHelper != null)
            {
                m_WPFSetImageHelper.Stop();
            }
        }

        /// <summary>
        /// 设置图片
        /// </summary>
        private void SetImage()
        {
            // Any exception while building the bitmap from the local path leaves the current
            // Source unchanged. The assignment goes through Dispatcher.Invoke so it runs on the UI
            // thread.
            bool bOK = true;
            BitmapImage oImg = new BitmapImage();
            try
            {
                oImg.BeginInit();
                oImg.UriSource = new Uri(this.m_ImgFileUrl, UriKind.Absolute);
                oImg.EndInit();
            }
            catch
            {
                bOK = false;
            }
            this.Dispatcher.Invoke(new Action(() =>
                {
                    if (bOK)
                    {
                        this.imgShowCover.Source = oImg;
                    }
                }));
        }

        private void imgShowCover_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnShowDetail_Click(object sender, RoutedEventArgs e)
        {
            // Only states 1 and 3 do anything. In state 2 a click starts no second download.
            if (m_CurtState == 1)
            {
                //下载视频
                DownloadVedio();
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 播放前缓存 " + m_MicrolectureBean.bookId + " " + this.m_MicrolectureBean.title);
            }
            else if (m_CurtState == 3)
            {
                EnterVedioPlay();
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 列表页 播放 " + m_MicrolectureBean.bookId + " " + this.m_MicrolectureBean.title);
            }

            // Runs on every click, whatever the state.
            MessageCenter.GetInstance().GetNewMessage();
        }

        /// <summary>
        /// 下载视频
        /// </summary>
        private void DownloadVedio()
        {
            // Switches to state 2 before the download starts, so the spinner shows and the mask
            // stays visible when the mouse leaves.
            this.ShowMaskImage(2);
            ResourceDownloadInfo oDownloadInfo = WPFDownloadVedioHelper.Instance.DownloadResource(
                m_MicrolectureBean.videoUrl, this.m_VideoFileUrl, this.m_MicrolectureBean.microCourseId, DownloadResType.Microlecture);
            this.DownloadManagerEvent(oDownloadInfo);
        }

        private void DownloadManagerEvent(ResourceDownloadInfo oDownloadInfo)
        {
            // The progress value is shown as a whole percent; for example, 0.427 becomes 0.427 *
            // 100 = 42.7, truncated to "42%". The text is set through the dispatcher.
            oDownloadInfo.downloadManager.OnDownloadProgressChanged += new global::Download.HttpConnect.DownloadProgressChanged(s =>
                {
                    if (s.Equals("Error"))
                    {
                        return;
                    }
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.tbLoad.Text = ((int)(s * 100)) + "%";
                    }));

                });

            // End status handling: "Error" or "NotFound" returns to state 1 and releases the entry
            // through MakeListOneNull. "Stopped" resets the info to Ready and returns to state 1
            // so it can be retried. "Success" marks the info Finished and moves to state 3. Any
            // other status leaves the card unchanged. DownloadEnd is called after every end.
            oDownloadInfo.downloadManager.OnDownloadEnd += new global::Download.DownloadEnd(s =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (s.Equals("Error") || s.Equals("NotFound"))
                        {
                            ShowMaskImage(1);
                            WPFDownloadVedioHelper.Instance.MakeListOneNull(oDownloadInfo);
                        }
                        else if (s.Equals("Stopped"))
                        {
                            oDownloadInfo.state = DownloadState.Ready;
                            ShowMaskImage(1);
                        }
                        else if (s.Equals("Success"))
                        {
                            oDownloadInfo.state = DownloadState.Finished;
                            ShowMaskImage(3);
                        }

                        WPFDownloadVedioHelper.Instance.DownloadEnd();
                    }));
                });
        }

        /// <summary>
        /// 进入视频播放
        /// </summary>
        private void EnterVedioPlay()
        {
            // Hides the material library panel when an instance exists.
            if (MaterialLibraryView.GetInstance() != null)
            {
                MaterialLibraryView.GetInstance().ShowOrHidePanel(false);
            }
            if (this.m_MicrolectureVideoView == null)
            {
                this.m_MicrolectureVideoView = new MicrolectureVideoView();
                this.m_MicrolectureVideoView.parentGrid = this.parentGrid;
            }
            // Called on every play, so a reused view shows the current bean.
            this.m_MicrolectureVideoView.InitData(m_MicrolectureBean);
            this.m_MicrolectureVideoView.ShowDetail();
            if (OnClickShowDetail != null)
            {
                OnClickShowDetail();
            }
            m_MicrolectureVideoView.OnClickReturn = OnClickReturn;
            // Records a history entry keyed by the book ID and the microCourseId string.
            HistoryManager.Instance.AddHistory(MagicTeacher.Src.Business.History.HistoryType.microCourse, m_MicrolectureBean.bookId, this.m_MicrolectureBean.microCourseId.ToString());
        }

        /// <summary>
        /// The state comes from whether the video file exists. If it exists, state 3. If it is
        /// missing and a download is in progress (state 2), the state is left alone. Otherwise,
        /// state 1.
        /// </summary>
        private void btnShowDetail_MouseEnter(object sender, MouseEventArgs e)
        {
            this.gridImageMask.Visibility = Visibility.Visible;
            if (!FileHelper.FileExists(m_VideoFileUrl))
            {
                if (this.m_CurtState == 2)
                {
                    return;
                }
                this.ShowMaskImage(1);
                return;
            }
            this.ShowMaskImage(3);
        }

        private void btnShowDetail_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.m_IsDownloading)
            {
                // The mask is hidden on leave unless a download is running.
                this.gridImageMask.Visibility = Visibility.Hidden;
            }
        }

        private void btnAddLessionMaterial_Click(object sender, RoutedEventArgs e)
        {
            LessonMaterialWarehouse.GetInstance().IfClickLessonMaterialBtn(m_MicrolectureBean, sender as Button);

            // The label is read after the warehouse call, so which event gets logged depends on
            // the content that call leaves behind.
            if (btnAddLessionMaterial.Content.ToString() == "已加入")
            {
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 列表页 取消加入备课 " + m_MicrolectureBean.bookId + " " + m_MicrolectureBean.title);
            }
            else if (btnAddLessionMaterial.Content.ToString() == "加入备课")
            {
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 列表页 加入备课 " + m_MicrolectureBean.bookId + " " + m_MicrolectureBean.title);
            }

        }

        /// <summary>
        /// If the video is missing, reattaches to a download for this microCourseId that is already
        /// held by the shared helper, for example when the card was rebuilt mid-download, and shows
        /// state 2. If no download is found, the mask state is left unchanged.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!FileHelper.FileExists(this.m_VideoFileUrl))
            {
                WPFDownloadVedioHelper oManagerInstance = WPFDownloadVedioHelper.Instance;
                ResourceDownloadInfo oDownloadInfo = oManagerInstance.FindDownloadFile(DownloadResType.Microlecture, m_MicrolectureBean.microCourseId);
                if (oDownloadInfo == null)
                {
                    return;
                }
                DownloadManagerEvent(oDownloadInfo);
                this.ShowMaskImage(2);
            }
        }

        /// <summary>
        /// Records nIndex as the current state before the switch. A value other than 1, 2 or 3 is
        /// stored but changes no visibility.
        /// </summary>
        private void ShowMaskImage(int nIndex)
        {
            this.m_CurtState = nIndex;
            switch (nIndex)
            {
                case 1:
                    this.m_IsDownloading = false;
                    this.gridImageMask.Visibility = Visibility.Visible;
                    this.imgPlay.Visibility = Visibility.Collapsed;
                    this.imgCache.Visibility = Visibility.Visible;
                    this.stpLoad.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    this.m_IsDownloading = true;
                    Animation.ImgRotateAni.BeginRotation(this.imgLoad);
                    this.gridImageMask.Visibility = Visibility.Visible;
                    this.imgPlay.Visibility = Visibility.Collapsed;
                    this.imgCache.Visibility = Visibility.Collapsed;
                    this.stpLoad.Visibility = Visibility.Visible;
                    break;
                case 3:
                    this.m_IsDownloading = false;
                    this.gridImageMask.Visibility = Visibility.Visible;
                    this.imgPlay.Visibility = Visibility.Visible;
                    this.imgCache.Visibility = Visibility.Collapsed;
                    this.stpLoad.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }
    }
}
