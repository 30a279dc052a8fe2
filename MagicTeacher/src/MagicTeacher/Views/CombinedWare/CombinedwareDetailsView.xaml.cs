/*
 * Shows the details of one combined courseware item in a WPF user control: its header info, status
 * badges and action buttons, plus a bottom area that switches among the embedded combined-ware
 * item, a PDF teaching-design page and a lesson video page. BindingData must run before anything
 * else, because it stores the bean and then rebuilds the upload state, the progress bindings, the
 * labels, the buttons and the embedded item. The design and video pages each run an upload state
 * machine: a file dialog picks a file, a BackgroundWorker uploads it, and a server call records
 * the returned URL on the bean. Each downloaded or uploaded file is cached locally next to a ".tg"
 * tag file that holds the server URL, so a changed URL makes the cached copy stale and forces a
 * new download. Download, upload and server callbacks may arrive off the UI thread, so they route
 * UI changes through the Dispatcher, and returning raises OnReturnClick after reloading the book's
 * lists if anything was changed here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MoonPdfLib;
using Animation;
using BraneTor;
using UploadManage;
using MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.CombinedWare;
using System.ComponentModel;
using MagicTeacher.MyResources;
using MagicTeacher.Src.Commons;
using MagicTeacher.Src.Business.ThumbsUp;
using MagicTeacher.Views.Other.RewardPoints;
using System.Threading;
using MagicTeacher.Views.Courseware;
using System.Windows.Threading;


namespace MagicTeacher.Views.CombinedWare
{
    /// <summary>
    /// CombinedwareDetailsView.xaml 的交互逻辑
    /// </summary>
    public partial class CombinedwareDetailsView : UserControl
    {
        /// <summary>
        /// Dialog filter for the teaching-design file: only PDF files are offered. It is passed to
        /// UpLoadInfo.GetUploadInfoByDialog together with c_MaxDesignSize.
        /// </summary>
        private const string c_SelectDesignFilter = "文档(*.pdf)|*.pdf;";
        /// <summary>
        /// Size limit handed to GetUploadInfoByDialog for design files; that method decides the
        /// unit and how an oversized file is refused.
        /// </summary>
        private const int c_MaxDesignSize = 10;
        /// <summary>
        /// Dialog filter for the lesson video, passed with c_MaxVideoSize to GetUploadInfoByDialog.
        /// </summary>
        private const string c_SelectVideoFilter = "视频(*mp4;*avi;*.wmv)|*mp4;*avi;*.wmv";
        /// <summary>
        /// Size limit for video files, applied by GetUploadInfoByDialog.
        /// </summary>
        private const int c_MaxVideoSize = 200;
        /// <summary>
        /// Raised by DoReturnFromDetailsView with a ware id. The id is empty unless DoBeforeReturn
        /// found that the embedded item's state changed while this view was open.
        /// </summary>
        public event CombinedwareDetailsDelegate OnReturnClick;
        /// <summary>
        /// The three bottom pages. The tab buttons pick one, and UpdateBtmDetailViews toggles the
        /// matching containers and check marks.
        /// </summary>
        private enum DetailsViewType
        {
            CombinedView = 1,
            DesignView,
            VideoView
        }

        /// <summary>
        /// Upload state of the design or video file. EmptyState means the bean has no URL,
        /// ConfirmState means a file was picked and waits for confirmation, UploadingState covers
        /// the worker upload, and UploadedState means the bean holds a URL. DoUpdateDesignUIs and
        /// DoUpdateVedioUIs turn each state into panel visibility.
        /// </summary>
        private enum FileUploadState
        {
            EmptyState = 1,
            ConfirmState,
            UploadingState,
            UploadedState
        }


        /// <summary>
        /// The bean on display, set only in BindingData. Most handlers use it without a null check,
        /// so they depend on BindingData having run.
        /// </summary>
        private CombinedWareBean m_CombinedBean;
        /// <summary>
        /// Embedded item built by DoInitContainerUIs. On each rebind the old one is removed from
        /// gCombinedCourse first, so the grid holds one item at a time.
        /// </summary>
        private CombinedWareItem m_CombinedItem;
        /// <summary>
        /// State of the embedded item at the moment it was built. DoBeforeReturn compares it with
        /// the current state to decide whether the caller must refresh that item.
        /// </summary>
        private int m_CombinedItemState;
        private bool m_IsReturnMain;
        /// <summary>
        /// Book id kept so that RefreshDetails can pass it back into BindingData.
        /// </summary>
        private String m_BookID;
        /// <summary>
        /// Page currently chosen. Together with m_PreDetailsView it decides whether
        /// UpdateBtmDetailViews has any work to do.
        /// </summary>
        private DetailsViewType m_CurDetailsView;
        /// <summary>
        /// Page that UpdateBtmDetailViews applied last. The constructor starts it at VideoView
        /// while the current page is CombinedView, so the first call from BindingData does not
        /// return early.
        /// </summary>
        private DetailsViewType m_PreDetailsView;
        #region
        //课件设计信息
        private ProgressBarBinding m_DesignPBB;
        private TextBlockBinding m_DesignTBB;
        /// <summary>
        /// Pending design selection, or null when none is pending. Its isDelete flag is shared with
        /// the running upload closure, so cancelling can make that upload discard its result.
        /// </summary>
        private UpLoadInfo m_DesignLoadInfo;
        /// <summary>
        /// Design state. It is reset from the bean by SetDesignInitialState and advanced by
        /// selection, confirmation and the server callbacks.
        /// </summary>
        private FileUploadState m_DesignUploadState;
        //视频信息
        private ProgressBarBinding m_VideoPBB;
        private TextBlockBinding m_VideoTBB;
        /// <summary>
        /// Pending video selection. It works like m_DesignLoadInfo and is also read after a
        /// successful upload to copy the file into the cache.
        /// </summary>
        private UpLoadInfo m_VideoLoadInfo;
        private FileUploadState m_VideoUploadState;
        /// <summary>
        /// Mask state last set by ShowMaskImage: 1 shows the cache icon, 2 the spinner while
        /// downloading, 3 the play icon. btnShowStatus_Click starts a download only in state 1.
        /// </summary>
        private int m_CurtVideoLoadState;        
        /// <summary>
        /// Starts true, so buffering that occurs before any play click still shows the overlay.
        /// PlayVideo and PauseVideo keep it up to date.
        /// </summary>
        private bool m_IsPlayingVideo = true;
        /// <summary>
        /// True only while ShowMaskImage(2) is in force. It keeps the mask visible when the mouse
        /// leaves the status button.
        /// </summary>
        private bool m_IsVideoDownloading;
        /// <summary>
        /// Set by the MediaElement buffering events. While it is true, PlayVideo and PauseVideo
        /// return without doing anything.
        /// </summary>
        private bool m_IsBufferingVideo;
        /// <summary>
        /// Thread that hides the playback controls five seconds after btnVideo_MouseMove shows
        /// them.
        /// </summary>
        private Thread m_VideoThread;
        /// <summary>
        /// Guards DoShowLocalVideo so that meVideo.Source is assigned once. It is cleared after a
        /// finished download or upload so that the new file gets loaded.
        /// </summary>
        private bool m_VideoSourceSetted;
        /// <summary>
        /// Set after a successful open-state change, like or upload. DoReturnFromDetailsView then
        /// asks the server to reload the book's lists.
        /// </summary>
        private bool m_NeedUpdateOutterUI;
        /// <summary>
        /// Set by DoBeforeReturn when the embedded item's state has changed. It decides whether
        /// OnReturnClick carries the ware id.
        /// </summary>
        private bool m_NeedRefreshWareItem;
        /// <summary>
        /// The bean's isOpen value captured at binding. It decides whether the open-ware list is
        /// reloaded on return as well.
        /// </summary>
        private bool m_BeanIsOpen;
        private CombindWareShowMode m_ShowMode;
        /// <summary>
        /// Result of the last OpenPDFFIle call. When false, the zoom and row-display settings are
        /// skipped.
        /// </summary>
        private bool m_PdfIsLoaded;
        /// <summary>
        /// Path now open in the PDF panel. DoShowPDF does not reopen a file whose path matches this
        /// value.
        /// </summary>
        private string m_PdfFile = "";
        /// <summary>
        /// Blocks repeated thumbs-up clicks until the limit check, success or failure clears it.
        /// </summary>
        private bool m_IsThumbsUping;
        #endregion

        /// <summary>
        /// Once media has opened, this timer copies the playback position into SldTimeline every
        /// 500 ms. It is stopped while the user drags or seeks, so the slider does not jump back.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// bIsReturnMain is only stored here. The view starts on the combined page in owned mode,
        /// and no outer refresh is pending yet.
        /// </summary>
        public CombinedwareDetailsView(bool bIsReturnMain = false)
        {
            InitializeComponent();
            this.m_IsReturnMain = bIsReturnMain;
            this.m_CurDetailsView = DetailsViewType.CombinedView;
            this.m_PreDetailsView = DetailsViewType.VideoView;
            this.m_NeedUpdateOutterUI = false;
            this.m_NeedRefreshWareItem = false;
            this.m_ShowMode = CombindWareShowMode.OwnedMode;
        }


        /// <summary>
        /// Entry point. It must be called before the control is used. The order matters:
        /// DoInitFields sets the upload states that DoInitButtons and the page updates read, and
        /// the embedded item is rebuilt before the bottom page is applied.
        /// </summary>
        public void BindingData(CombinedWareBean oBean,String sBookId,CombindWareShowMode nMode)
        {
            m_BookID = sBookId;
            m_CombinedBean = oBean;
            m_BeanIsOpen = m_CombinedBean.isOpen;
            m_ShowMode = nMode;
            DoInitFields();
            DoInitInfoUIs();
            this.DoInitButtons();
            this.DoInitContainerUIs();
            // Not forced. On a later rebind, when the last applied page equals the current page,
            // this call returns at once and the bottom page keeps its earlier content.
            this.UpdateBtmDetailViews(m_CurDetailsView, false);
        }

        /// <summary>
        /// A bean with a non-empty design URL counts as uploaded; a null bean or an empty URL
        /// counts as empty.
        /// </summary>
        private void SetDesignInitialState()
        {
            m_DesignUploadState = m_CombinedBean != null && !String.IsNullOrEmpty(m_CombinedBean.design) ?
                FileUploadState.UploadedState : FileUploadState.EmptyState;
        }

        /// <summary>
        /// Same rule as the design: a non-empty video URL means UploadedState, otherwise
        /// EmptyState.
        /// </summary>
        private void SetVideoInitialState()
        {
            m_VideoUploadState = m_CombinedBean != null && !String.IsNullOrEmpty(m_CombinedBean.video) ?
                FileUploadState.UploadedState : FileUploadState.EmptyState;
        }

        /// <summary>
        /// Looks the bean up again by id in CombinedWareDataCntr and rebinds it with the same book
        /// id and mode. It does nothing if no bean is bound or the lookup returns null.
        /// </summary>
        public void RefreshDetails()
        {
            if (m_CombinedBean != null)
            {
                CombinedWareBean oBean = CombinedWareDataCntr.instance.GetCombinedWare(m_CombinedBean.id);
                if (oBean != null)
                {
                    this.BindingData(oBean, m_BookID, m_ShowMode);
                }
            }
        }

        /// <summary>
        /// Centres an 800-wide content block in wide windows and uses a floor of 115 for the left
        /// offset. Example: a width of 1200 gives (1200-800)/2 = 200, so the margins are 225, 200
        /// and 220. A width of 1000 gives 100, which is clamped to 115, and yields the same 140,
        /// 115 and 135 as the narrow branch.
        /// </summary>
        private void OnMainGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size oCurSize = e.NewSize;
            if (oCurSize.Width > 950)
            {
                double dWidth = (oCurSize.Width - 800) / 2;
                dWidth = dWidth > 115 ? dWidth : 115;
                this.gDetails.Margin = new Thickness(dWidth + 25, -3, 0, 0);
                this.gStateButtons.Margin = new Thickness(dWidth, 5, 0, 0);
                this.gDetailPages.Margin = new Thickness(dWidth + 20, 2, 0, 0);
            }
            else
            {
                this.gDetails.Margin = new Thickness(140, -3, 0, 0);
                this.gStateButtons.Margin = new Thickness(115, 5, 0, 0);
                this.gDetailPages.Margin = new Thickness(135, 2, 0, 0);
            }
        }

        /// <summary>
        /// Invoke runs the body on the UI thread and waits, so the download callback can call this
        /// directly. The path comparison stops the same PDF from being reloaded when the design
        /// page is refreshed.
        /// </summary>
        private void DoShowPDF(String sPDFFile)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    if (sPDFFile.Equals(m_PdfFile) == false)
                    {
                        OpenPDFFIle(sPDFFile);
                        m_PdfFile = sPDFFile;
                    }
                }));
        }

        /// <summary>
        /// Any earlier document is unloaded before the new file is opened. An exception is logged
        /// and leaves m_PdfIsLoaded false, so a file that failed to open is not zoomed.
        /// </summary>
        private void OpenPDFFIle(String sFile)
        {

            try
            {
                if (mppPDFPanel.CurrentSource != null)
                {
                    this.mppPDFPanel.Unload();
                }
                mppPDFPanel.OpenFile(sFile);
                m_PdfIsLoaded = true;
            }
            catch (Exception oEx)
            {
                LogHelper.Log(oEx.Message);
                m_PdfIsLoaded = false;
            }

            if (m_PdfIsLoaded)
            {
                mppPDFPanel.ZoomToWidth();
                // Documents with more than one page scroll as continuous rows; single-page
                // documents keep the panel's default layout.
                if (mppPDFPanel.TotalPages > 1)
                {
                    mppPDFPanel.PageRowDisplay = PageRowDisplayType.ContinuousPageRows;
                }
            }
        } 

        /// <summary>
        /// Sets the digest badge and the status badges. Owned mode shows the status badges, and
        /// shared mode shows them only while the ware is InExamine. Traces: owned and IsOpen shows
        /// btnState1; owned or shared and InExamine shows btnState3; owned and InCancel shows
        /// btnState4; shared and IsOpen shows none. btnState2 is always collapsed.
        /// </summary>
        private void DoSetFlagsVisible(CombinedWareBean oBean)
        {
            if (oBean != null)
            {
                if (oBean.isDigest)
                {
                    this.btnPerfect.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnPerfect.Visibility = Visibility.Collapsed;
                }

                bool bShowState = (m_ShowMode == CombindWareShowMode.OwnedMode);
                if (m_ShowMode == CombindWareShowMode.SharedMode && oBean != null)
                {
                    if (oBean.openFlag == CombinedWareBean.InExamine)
                    {
                        bShowState = true;
                    }
                    else
                    {
                        bShowState = false;
                    }
                }

                if (bShowState && oBean.openFlag == CombinedWareBean.IsOpen)
                {
                    this.btnState1.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnState1.Visibility = Visibility.Collapsed;
                }
                this.btnState2.Visibility = Visibility.Collapsed;
                if (bShowState && oBean.openFlag == CombinedWareBean.InExamine)
                {
                    this.btnState3.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnState3.Visibility = Visibility.Collapsed;
                }

                if (bShowState && oBean.openFlag == CombinedWareBean.InCancel)
                {
                    this.btnState4.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnState4.Visibility = Visibility.Collapsed;
                }

            }
        }

        /// <summary>
        /// Sets the icon only when the image loads, so a failed load leaves the previous icon in
        /// place. The Dispatcher call lets this run from any thread.
        /// </summary>
        private void DoUpdateUserHeadPic()
        {
            BitmapFrame oImage = FileHelper.LoadImageFromUri(m_CombinedBean.userHeadUrl);
            if (oImage != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.imgUserIcon.Source = oImage;
                    }));
            }
        }

        /// <summary>
        /// Fills the header from the bean. A null bean leaves every field as it was.
        /// </summary>
        private void DoInitInfoUIs()
        {
            if (this.m_CombinedBean != null)
            {
                this.tbCombinedName.Text = this.m_CombinedBean.title;
                this.DoSetFlagsVisible(m_CombinedBean);

                this.lblDate.Content = TextHelper.Time2Date(this.m_CombinedBean.createTime);
                if (String.IsNullOrEmpty(m_CombinedBean.userHeadUrl) == false)
                {
                    DoUpdateUserHeadPic();
                }
                this.lblUserName.Content = this.m_CombinedBean.userName;
                this.lblGrade.Content = this.m_CombinedBean.grade;
                this.lblUnit.Content = this.m_CombinedBean.unitName;
                this.lblSectionTitle.Content = this.m_CombinedBean.sectionTitle;
                this.lblKnowledge.Content = this.m_CombinedBean.knowledge;
                // The separator before the section title is shown only when a section title
                // exists.
                this.lblInterval2.Visibility = String.IsNullOrEmpty(m_CombinedBean.sectionTitle) ? Visibility.Collapsed : Visibility.Visible;

                this.tbIntroduction.Text = this.m_CombinedBean.description;
                // With no description, the text is hidden, its label shrinks to 1 pixel and the
                // header row drops from 135 to 120 pixels.
                if (String.IsNullOrEmpty(tbIntroduction.Text))
                {
                    this.gMain.RowDefinitions[1].Height = new GridLength(120);
                    this.tbIntroduction.Visibility = Visibility.Collapsed;
                    lblIntroduction.Height = 1;
                }
                else
                {
                    this.gMain.RowDefinitions[1].Height = new GridLength(135);
                    this.tbIntroduction.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The upload button at the top replaces an existing design, so it appears only when a
        /// design URL exists. For a shared bean it appears only when the bean's userId matches the
        /// signed-in appUserID.
        /// </summary>
        private bool ShouldShowUploadDesign()
        {
            bool bShouldShow = false;
            if (String.IsNullOrEmpty(m_CombinedBean.design) == false)
            {
                if (m_CombinedBean.isShared == true)
                {
                    bShouldShow = m_CombinedBean.userId == ClientToServer.Instance.GetUserInfo().appUserID;
                }
                else
                {
                    bShouldShow = true;
                }
            }
            return bShouldShow;
        }

        /// <summary>
        /// Video counterpart of ShouldShowUploadDesign, with the same existing-URL and owner rules.
        /// </summary>
        private bool ShouldShowUploadVideo()
        {
            bool bShouldShow = false;
            if (String.IsNullOrEmpty(m_CombinedBean.video) == false)
            {
                if (m_CombinedBean.isShared == true)
                {
                    bShouldShow = m_CombinedBean.userId == ClientToServer.Instance.GetUserInfo().appUserID;
                }
                else
                {
                    bShouldShow = true;
                }
            }
            return bShouldShow;
        }

        /// <summary>
        /// The design tab is shown whenever a design exists. Without one it is shown for non-shared
        /// beans and for the owner of a shared bean, where the empty page offers the upload.
        /// </summary>
        private bool ShouldShowViewDesign()
        {
            bool bShouldShow = false;
            if (String.IsNullOrEmpty(m_CombinedBean.design) == false)
            {
                bShouldShow = true;
            }
            else
            {
                if (m_CombinedBean.isShared == true)
                {
                    bShouldShow = m_CombinedBean.userId == ClientToServer.Instance.GetUserInfo().appUserID;
                }
                else
                {
                    bShouldShow = true;
                }
            }
            return bShouldShow;
        }

        /// <summary>
        /// Video counterpart of ShouldShowViewDesign.
        /// </summary>
        private bool ShouldShowViewVideo()
        {
            bool bShouldShow = false;
            if (String.IsNullOrEmpty(m_CombinedBean.video) == false)
            {
                bShouldShow = true;
            }
            else
            {
                if (m_CombinedBean.isShared == true)
                {
                    bShouldShow = m_CombinedBean.userId == ClientToServer.Instance.GetUserInfo().appUserID;
                }
                else
                {
                    bShouldShow = true;
                }
            }
            return bShouldShow;
        }

        /// <summary>
        /// Thumbs-up, like count and share appear only for open beans. Edit appears only for
        /// non-shared beans, and set-open only for private ones.
        /// </summary>
        private void DoInitButtons()
        {
            this.btnThumbsup.Visibility = m_CombinedBean.isOpen ? Visibility.Visible : Visibility.Collapsed;
            this.lblThumbsup.Visibility = m_CombinedBean.isOpen ? Visibility.Visible : Visibility.Collapsed;
            btnShare.Visibility = m_CombinedBean.isOpen ? Visibility.Visible : Visibility.Collapsed;

            // DoUpdateLikeNum may collapse the label again when the count is zero.
            if (this.lblThumbsup.Visibility == Visibility.Visible)
            {
                this.DoUpdateLikeNum();
            }
            string sTemp = ClientToServer.Instance.GetUserInfo().appUserID;
            this.btnEdit.Visibility = m_CombinedBean.isShared == false ? Visibility.Visible : Visibility.Collapsed;
            this.btnSetOpen.Visibility = m_CombinedBean.openFlag == CombinedWareBean.IsPrivate ? Visibility.Visible : Visibility.Collapsed;


            this.btnUploadDesign.Visibility = this.ShouldShowUploadDesign() ? Visibility.Visible : Visibility.Collapsed;
            this.btnUploadVideo.Visibility = this.ShouldShowUploadVideo() ? Visibility.Visible : Visibility.Collapsed;

            this.btnViewDesign.Visibility = this.ShouldShowViewDesign() ? Visibility.Visible : Visibility.Collapsed;
            this.btnViewVideo.Visibility = this.ShouldShowViewVideo() ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A fresh item is built on every bind from the current bean, with its flags and borders
        /// hidden, and sized to the grid width truncated to an int. Its initial state is recorded
        /// here for DoBeforeReturn.
        /// </summary>
        private void DoInitContainerUIs()
        {
            if (this.m_CombinedItem != null)
            {
                this.gCombinedCourse.Children.Remove(this.m_CombinedItem);
            }
            this.m_CombinedItem = new CombinedWareItem();
            this.m_CombinedItem.InitData(m_CombinedBean);
            this.m_CombinedItem.HideFlags();
            this.m_CombinedItem.HideBorderLines();
            this.m_CombinedItem.RefreshItemUI((int)this.gCombinedCourse.Width);
            this.m_CombinedItemState = m_CombinedItem.GetCurState();
            this.gCombinedCourse.Children.Add(this.m_CombinedItem);
        }

        /// <summary>
        /// Drops any pending selection and derives both states from the bean again. New binding
        /// objects are assigned as DataContext, so progress left over from an earlier bind is not
        /// shown.
        /// </summary>
        private void DoInitFields()
        {
            //课件设计
            this.m_DesignLoadInfo = null;
            this.SetDesignInitialState();
            //视频
            this.m_VideoLoadInfo = null;
            this.SetVideoInitialState();
            
            //课件设计信息
            this.m_DesignPBB = new ProgressBarBinding();
            this.pbUploadDesign.DataContext = this.m_DesignPBB;
            this.m_DesignTBB = new TextBlockBinding();
            this.tbDesignProgress.DataContext = this.m_DesignTBB;
            //视频信息
            this.m_VideoPBB = new ProgressBarBinding();
            this.pbUploadVideo.DataContext = this.m_VideoPBB;
            this.m_VideoTBB = new TextBlockBinding();
            this.tbVideoProgress.DataContext = this.m_VideoTBB;

        }

        /// <summary>
        /// Builds a web URL for the design or the video, or returns an empty string when the bean
        /// has no URL for it. Example: design "abc" gives the server URL followed by
        /// "/home/combination/designPc?design=abc".
        /// </summary>
        private String GetWareUrl(bool bIsDesign)
        {
            String sWareUrl = "";
            String sBaseUrl = "/home/combination/{0}={1}";
            if (bIsDesign)
            {
                if (String.IsNullOrEmpty(m_CombinedBean.design) == false)
                {
                    sWareUrl = ChangeToServerUrl.GetServerUrl() + String.Format(sBaseUrl, "designPc?design", m_CombinedBean.design);
                }
            }
            else
            {
                if (String.IsNullOrEmpty(m_CombinedBean.video) == false)
                {
                    sWareUrl = ChangeToServerUrl.GetServerUrl() + String.Format(sBaseUrl, "videoPc?video", m_CombinedBean.video);
                }
            }
            return sWareUrl;
        }

        #region Design相关
        /// <summary>
        /// Compares the cached PDF with the bean's URL. No local path: nothing to do. Path but no
        /// file: download. File with a tag equal to bean.design: use the cache. File with a
        /// different tag, or with no tag: remove the cache and download again.
        /// </summary>
        private void DoCheckDesignLocalFile(out bool bNeedDownLoad, out bool bNeedRemove)
        {
            bNeedDownLoad = false;
            bNeedRemove = false;
            String sLocalFile = CombinedWareDataCntr.instance.GetDesignLocalFile(m_CombinedBean, "");
            if (String.IsNullOrEmpty(sLocalFile) == false)
            {
                bNeedDownLoad = true;
                if (FileHelper.FileExists(sLocalFile))
                {
                    String sLocalTagFile = CombinedWareDataCntr.instance.GetDesignLocalFile(m_CombinedBean, ".tg");
                    if (FileHelper.FileExists(sLocalTagFile))
                    {
                        String sTag = FileHelper.ReadText(sLocalTagFile);
                        if (sTag.Equals(m_CombinedBean.design) == true)
                        {
                            bNeedDownLoad = false;
                        }
                        else
                        {
                            bNeedRemove = true;
                        }
                    }
                    else
                    {
                        bNeedDownLoad = true;
                        bNeedRemove = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the spinner and hooks the end and progress handlers before starting, so no event
        /// from the download manager is missed.
        /// </summary>
        private void DoDownloadDesignFile()
        {
            String sLocalFile = CombinedWareDataCntr.instance.GetDesignLocalFile(m_CombinedBean, "");
            // The fetched file replaces what is on screen, so it must be opened even at the same path.
            this.m_PdfFile = "";
            ResourceDownloadInfo oResourceDownInfo = new ResourceDownloadInfo(m_CombinedBean.design, sLocalFile, DownloadResType.PDF, m_CombinedBean.id);
            
            ImgRotateAni.BeginRotation(this.imgDesignDownload);
            oResourceDownInfo.downloadManager.OnDownloadEnd += new Download.DownloadEnd(DoOnDownloadDesignEnd);
            oResourceDownInfo.downloadManager.OnDownloadProgressChanged += new Download.HttpConnect.DownloadProgressChanged(DoOnDesignProgressChanged);
            oResourceDownInfo.StartDownload();
        }

        /// <summary>
        /// Status strings come from the download manager. On success the tag file is written before
        /// the PDF is shown, so the next DoCheckDesignLocalFile finds the cache valid.
        /// </summary>
        private void DoOnDownloadDesignEnd(String sMsg)
        {
            if (sMsg.Equals("Error") || sMsg.Equals("NotFound"))
            {
                PromptingUser.Instance.ShowImageLine("课件设计下载失败，请检查网络", 3.0f);
            }
            else if (sMsg.Equals("Stopped"))
            {
                PromptingUser.Instance.ShowImageLine("已停止下载课件设计，请重新下载", 3.0f);
            }
            else if (sMsg.Equals("Success"))
            {
                //保存服务器地址标记
                String sTagFile = CombinedWareDataCntr.instance.GetDesignLocalFile(m_CombinedBean, ".tg");
                FileHelper.WriteText(sTagFile, m_CombinedBean.design);

                String sFile = CombinedWareDataCntr.instance.GetDesignLocalFile(m_CombinedBean, "");
                if (String.IsNullOrEmpty(sFile) == false)
                {
                    this.DoShowPDF(sFile);
                }
            }


            // Runs for every outcome, failure included: the spinner is hidden and the PDF panel is
            // shown again.
            this.Dispatcher.Invoke(new Action(() =>                
                {
                    this.mppPDFPanel.Visibility = Visibility.Visible;
                    this.spDesignDownload.Visibility = Visibility.Collapsed;
                }));
        }

        /// <summary>
        /// Progress arrives as a fraction, for example 0.456, which becomes 45.6 and is formatted
        /// "f0" as "46%". BeginInvoke does not block the download thread.
        /// </summary>
        private void DoOnDesignProgressChanged(float dProgress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.tbDesignDownload.Text = (dProgress * 100).ToString("f0") + "%";
                }));
        }

        /// <summary>
        /// Turns m_DesignUploadState into panel visibility. In the uploaded state it checks the
        /// cache and then either shows the cached PDF or starts a download.
        /// </summary>
        private void DoUpdateDesignUIs()
        {
            //1)顶部区域
            this.btnUploadDesign.Visibility = this.ShouldShowUploadDesign() ? Visibility.Visible : Visibility.Collapsed;
            
            //2)底部区域
            //2.1)空白状态
            this.gEmptyDesign.Visibility = this.m_DesignUploadState == FileUploadState.EmptyState ? Visibility.Visible : Visibility.Collapsed;
            
            //2.2)选择了文件待确认样，以及正在上传状态
            bool bConform4Or5 = (m_DesignUploadState == FileUploadState.ConfirmState || m_DesignUploadState == FileUploadState.UploadingState);
            this.gUploadDesign.Visibility = bConform4Or5 ? Visibility.Visible : Visibility.Collapsed;
            //2.2.1)待确认
            this.spConfirmUploadDesign.Visibility =  m_DesignUploadState == FileUploadState.ConfirmState ? Visibility.Visible : Visibility.Collapsed;
            //2.2.2)正在上传
            if (m_DesignUploadState == FileUploadState.UploadingState)
            {
                // Clears the progress left by an earlier upload, both in the bindings and in the
                // text block.
                m_DesignPBB.BarBindingVal = 0;
                m_DesignTBB.TBBindingVal = "";
                this.tbDesignProgress.Text = "";
            }
            this.spUploadDesignProgress.Visibility = m_DesignUploadState == FileUploadState.UploadingState ? Visibility.Visible : Visibility.Collapsed;

            /**
             * 2.3) 显示课件设计
             */
            bool bUplaodSucc = (m_DesignUploadState == FileUploadState.UploadedState);
            // Hidden rather than Collapsed, so the page keeps its layout space while it is not in
            // the uploaded state.
            this.gCourseDesignPage.Visibility = bUplaodSucc ? Visibility.Visible : Visibility.Hidden;            
            if (bUplaodSucc)
            {
                bool bNeedDownload;
                bool bNeedRemove;

                DoCheckDesignLocalFile(out bNeedDownload, out bNeedRemove);
                if (bNeedRemove)
                {
                    // A stale cache is cleared by deleting the whole design directory, tag file
                    // included, before the new download.
                    String sCacheDir = CombinedWareDataCntr.instance.GetLocalPath(m_CombinedBean, "Design");
                    if (String.IsNullOrEmpty(sCacheDir) == false)
                    {
                        FileHelper.DeleteDir(sCacheDir);
                    }
                }
                // The PDF panel stays hidden while the download runs, so an old document is not
                // shown in place of the new one.
                this.mppPDFPanel.Visibility = (bNeedDownload ? Visibility.Hidden : Visibility.Visible);
                this.spDesignDownload.Visibility = (bNeedDownload ? Visibility.Visible : Visibility.Collapsed);
                if (bNeedDownload)
                {
                    this.DoDownloadDesignFile();
                }
                else
                {
                    String sFile = CombinedWareDataCntr.instance.GetDesignLocalFile(m_CombinedBean, "");
                    if (String.IsNullOrEmpty(sFile) == false)
                    {
                        this.DoShowPDF(sFile);
                    }
                }
            }
        }
        #endregion


        #region Video相关

        /// <summary>
        /// Same cache rules as DoCheckDesignLocalFile, applied to the video file and bean.video.
        /// </summary>
        private void DoCheckVideoLocalFile(out bool bNeedDownLoad, out bool bNeedRemove)
        {
            bNeedDownLoad = false;
            bNeedRemove = false;
            String sLocalFile = CombinedWareDataCntr.instance.GetVideoLocalFile(m_CombinedBean, "");
            if (String.IsNullOrEmpty(sLocalFile) == false)
            {
                bNeedDownLoad = true;
                if (FileHelper.FileExists(sLocalFile))
                {
                    String sLocalTagFile = CombinedWareDataCntr.instance.GetVideoLocalFile(m_CombinedBean, ".tg");
                    if (FileHelper.FileExists(sLocalTagFile))
                    {
                        String sTag = FileHelper.ReadText(sLocalTagFile);
                        if (sTag.Equals(m_CombinedBean.video) == true)
                        {
                            bNeedDownLoad = false;
                        }
                        else
                        {
                            bNeedRemove = true;
                        }
                    }
                    else
                    {
                        bNeedDownLoad = true;
                        bNeedRemove = true;
                    }
                }
            }
        }

        /// <summary>
        /// Video counterpart of DoUpdateDesignUIs, with one difference: a missing or stale cache
        /// only shows spLoadVideo. The download starts when the user clicks the status button.
        /// </summary>
        private void DoUpdateVedioUIs()
        {
            //1)顶部区域
            this.btnUploadVideo.Visibility = this.ShouldShowUploadVideo() ? Visibility.Visible : Visibility.Collapsed;
            
            //2)底部区域
            //2.1)空白状态
            this.gEmptyVideo.Visibility = this.m_VideoUploadState == FileUploadState.EmptyState ? Visibility.Visible : Visibility.Collapsed;
            //2.2)选择了文件待确认样，以及正在上传状态
            bool bConform4Or5 = (m_VideoUploadState == FileUploadState.ConfirmState || m_VideoUploadState == FileUploadState.UploadingState);
            this.gUploadVideo.Visibility = bConform4Or5 ? Visibility.Visible : Visibility.Collapsed;
            // The two inner panels change only while the upload frame is visible; otherwise they
            // keep their last values.
            if(bConform4Or5)
            {
                //2.2.1)待确认
                this.spConfirmUploadVideo.Visibility = m_VideoUploadState == FileUploadState.ConfirmState ? Visibility.Visible : Visibility.Collapsed;
                //2.2.2)正在上传
                this.spUploadVideoProgress.Visibility = m_VideoUploadState == FileUploadState.UploadingState ? Visibility.Visible : Visibility.Collapsed;
            }

            if (m_VideoUploadState == FileUploadState.UploadingState)
            {
                m_VideoPBB.BarBindingVal = 0;
                m_VideoTBB.TBBindingVal = "";
                this.tbVideoProgress.Text = "";
            }

            bool bUplaodSucc = (m_VideoUploadState == FileUploadState.UploadedState);
            this.gCourseVideoPage.Visibility = bUplaodSucc ? Visibility.Visible : Visibility.Collapsed;

            if (bUplaodSucc)
            {
                bool bNeedDownload;
                bool bNeedRemove;

                DoCheckVideoLocalFile(out bNeedDownload, out bNeedRemove);
                // Only the stale video file is deleted here. Its tag file stays until a later
                // download or upload rewrites it.
                if (bNeedRemove)
                {
                    String sLocalFile = CombinedWareDataCntr.instance.GetVideoLocalFile(m_CombinedBean, "");
                    if (String.IsNullOrEmpty(sLocalFile) == false)
                    {
                        FileHelper.DeleFileSafely(sLocalFile);
                    }
                }
                this.spLoadVideo.Visibility = (bNeedDownload ? Visibility.Visible : Visibility.Collapsed);
                this.gPlayVideo.Visibility = (bNeedDownload ? Visibility.Hidden : Visibility.Visible);
                if (!bNeedDownload)
                {
                   this.DoShowLocalVideo();
                }
            }
        }

        /// <summary>
        /// Plays the cached file if it exists, otherwise streams from bean.video. The flag makes
        /// later calls do nothing until a new file arrives.
        /// </summary>
        private void DoShowLocalVideo()
        {
            if (this.m_VideoSourceSetted == false)
            {
                this.spLoadVideo.Visibility = Visibility.Collapsed;
                this.gPlayVideo.Visibility = Visibility.Visible;
                String sLocalFile = CombinedWareDataCntr.instance.GetVideoLocalFile(m_CombinedBean, "");
                if (FileHelper.FileExists(sLocalFile))
                {
                    this.meVideo.Source = new Uri(sLocalFile);
                }
                else
                {
                    this.meVideo.Source = new Uri(m_CombinedBean.video);
                }                
                this.m_VideoSourceSetted = true;
            }
        }

        /// <summary>
        /// dValue is in milliseconds, for example 90500 gives 1 min 30.5 s. The timer is stopped
        /// during the seek so a tick cannot move the slider back to the old position.
        /// </summary>
        public void SetSliderTime(double dValue)
        {
            dispatcherTimer.Stop();
            this.meVideo.Position = new TimeSpan(0, 0, 0, 0, (int)dValue);
            dispatcherTimer.Start();
            this.PlayVideo();
        }

          //Slider鼠标按下时调用的函数
          private void timelineMDown(object sender, EventArgs e)
          {
              // Stops the timer while the thumb is held, so ticks do not pull it away from the
              // mouse.
              this.dispatcherTimer.Stop();
          }
        //Slider鼠标弹起时调用的函数
        private void timelineMUp(object sender, EventArgs e)
        {      
          // The slider and Position share milliseconds, because MediaOpened set Maximum to the
          // duration in ms.
          meVideo.Position = new TimeSpan(0, 0, 0, 0, (int)SldTimeline.Value);
          this.dispatcherTimer.Start();
          PlayVideo();
        }
        private void meVideo_MediaOpened(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("我的视频打开了");
            // Setting Maximum to the duration in milliseconds is what lets SldTimeline.Value be
            // used directly as a position.
            double val = meVideo.NaturalDuration.TimeSpan.TotalMilliseconds;
            double totalSeconds = meVideo.NaturalDuration.TimeSpan.TotalSeconds;
            SldTimeline.Maximum = val;
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            dispatcherTimer.Start();
        }
     
        /// <summary>
        /// Copies the playback position into the slider every 500 ms while the timer runs.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            SldTimeline.Value = meVideo.Position.TotalMilliseconds;
        }
        private void meVideo_Loaded(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("meVideo_Loaded");
        }

        /// <summary>
        /// The flag is set even when paused, which blocks play and pause clicks. The overlay and
        /// animation appear only while playing.
        /// </summary>
        private void meVideo_BufferingStarted(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("meVideo_BufferingStarted");
            m_IsBufferingVideo = true;
            if (m_IsPlayingVideo == false)
            {
                return;
            }
            imgVideoMask.Visibility = Visibility.Visible;
            stpSliderAnimation.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears the flag that blocks play and pause. The overlay is removed only if playback is
        /// on, matching BufferingStarted.
        /// </summary>
        private void meVideo_BufferingEnded(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("meVideo_BufferingEnded");
            m_IsBufferingVideo = false;
            if (m_IsPlayingVideo == false)
            {
                return;
            }
            imgVideoMask.Visibility = Visibility.Collapsed;
            stpSliderAnimation.Visibility = Visibility.Collapsed;
        } 

        private void btnPlayVideo_Click(object sender, RoutedEventArgs e)
        {
            this.PlayVideo();
        }     

        private void btnPauseVideo_Click(object sender, RoutedEventArgs e)
        {
            this.PauseVideo();
        }

        /// <summary>
        /// A click on the video itself toggles between PlayVideo and PauseVideo, based on
        /// m_IsPlayingVideo.
        /// </summary>
        private void btnVideo_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_IsPlayingVideo)
            {
                this.PauseVideo();
            }
            else
            {
                this.PlayVideo();
            }
        }

        /// <summary>
        /// Shows the controls only when they are hidden, and hides them again after 5 seconds.
        /// Mouse moves while the controls are showing start no new thread, so they do not extend
        /// the 5 seconds.
        /// </summary>
        private void btnVideo_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.gridCtr.Visibility == System.Windows.Visibility.Hidden)
            {
                gridCtr.Visibility = System.Windows.Visibility.Visible;
                this.m_VideoThread = new Thread(() =>
                {
                    try
                    {
                        Thread.Sleep(5000);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            gridCtr.Visibility = System.Windows.Visibility.Hidden;
                        }));
                    }
                    catch (Exception oExc)
                    {
                        throw;
                    }
                });
                m_VideoThread.Start();
                m_VideoThread.IsBackground = true;
            }
        }

        /// <summary>
        /// Toggles the volume slider between Visible and Hidden.
        /// </summary>
        private void btn_Sound_Click(object sender, RoutedEventArgs e)
        {
            this.sldSound.Visibility = (this.sldSound.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
        }

        /// <summary>
        /// Chooses the speaker icon by volume: 0 or below gives NoSound, 0.2 gives Sound1, 0.5
        /// gives Sound2, 0.8 gives Sound3. The image path is relative to
        /// EnvironmentPath.GetResourcePath().
        /// </summary>
        private void sldSound_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            String sPic = "";
            if(e.NewValue <= 0)
            {
                sPic = "Images/Microlecture/NoSound.png";
            }
            else if(e.NewValue < 0.3)
            {
                sPic = "Images/Microlecture/Sound1.png";
            }
            else if(e.NewValue < 0.7)
            {
                sPic = "Images/Microlecture/Sound2.png";
            }
            else
            {
                sPic = "Images/Microlecture/Sound3.png";
            }

            if(String.IsNullOrEmpty(sPic) == false)
            {
                BitmapImage src = new BitmapImage();
                src.BeginInit();
                src.UriSource = new Uri(EnvironmentPath.GetResourcePath() + sPic, UriKind.Relative);
                src.EndInit();
                imgSound.Source = src;
            }
        }

        /// <summary>
        /// Does nothing while buffering. Otherwise it hides the overlays, swaps the play button for
        /// the pause button and starts playback.
        /// </summary>
        private void PlayVideo()
        {
            if (this.m_IsBufferingVideo)
            {
                return;
            }
            imgVideoMask.Visibility = Visibility.Collapsed;
            imgVideoPlay.Visibility = Visibility.Collapsed;
            this.btnPlayVideo.Visibility = Visibility.Collapsed;
            this.btnPauseVideo.Visibility = Visibility.Visible;
            this.meVideo.Play();
            this.m_IsPlayingVideo = true;
        }

        /// <summary>
        /// Also called when switching pages and before picking an upload file. During buffering it
        /// returns early, so playback and m_IsPlayingVideo stay unchanged.
        /// </summary>
        private void PauseVideo()
        {
            if (this.m_IsBufferingVideo)
            {
                return;
            }
            imgVideoMask.Visibility = Visibility.Visible;
            imgVideoPlay.Visibility = Visibility.Visible;
            this.btnPlayVideo.Visibility = Visibility.Visible;
            this.btnPauseVideo.Visibility = Visibility.Collapsed;
            this.meVideo.Pause();
            this.m_IsPlayingVideo = false;
        }

        private void gridVideo_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size oSize = e.NewSize;
            this.GridVideoSize(oSize);
        }

        private void GridVideoSize(Size oSize)
        {
            double dLocalWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double dLocalHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

            double dContentWidth = oSize.Width;
        }
        #endregion

        #region Update Detail
        /// <summary>
        /// A zero count leaves the label empty and collapsed; 12 likes shows "12". The value comes
        /// from m_CombinedBean.likeNum.
        /// </summary>
        private void DoUpdateLikeNum()
        {
            int nLikeNum = m_CombinedBean.likeNum;
            string sLikeNum = nLikeNum > 0 ? nLikeNum.ToString() : "";
            this.lblThumbsup.Content = sLikeNum;
            this.lblThumbsup.Visibility = nLikeNum > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// One-shot handler: it refreshes the combination list on the UI thread and then
        /// unsubscribes itself, so a later list update does not trigger it again.
        /// </summary>
        private void DoOnBookwareUpdated()
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    CoursewareCombination.GetInstance("", null).RefreshCombindwareList();
                    CombinedWareToServer.GetInstance().OnUpdateBookware -= DoOnBookwareUpdated;
                }));
        }

        /// <summary>
        /// One-shot handler for the open-ware list, with the same refresh-then-unsubscribe steps as
        /// DoOnBookwareUpdated.
        /// </summary>
        private void DoOnOpenBookwareUpdated()
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    CoursewareCombination.GetInstance("", null).RefreshCombindwareList();
                    CombinedWareToServer.GetInstance().OnUpdateOpenBookware -= DoOnOpenBookwareUpdated;
                }));
        }

        /// <summary>
        /// Reloads the book's lists only when an action here succeeded. The handlers are subscribed
        /// before each request so they are in place when the reply arrives. With bNeedUpdate false,
        /// the lists are still requested but no refresh is hooked.
        /// </summary>
        public void DoReturnFromDetailsView(bool bNeedUpdate = true)
        {
            if (m_CombinedBean != null && m_NeedUpdateOutterUI)
            {
                if (bNeedUpdate)
                {
                    CombinedWareToServer.GetInstance().OnUpdateBookware += DoOnBookwareUpdated;
                }
                CombinedWareToServer.GetInstance().GetCombinedwaresByBook(m_CombinedBean.bookId);
                // The open list is reloaded only if the bean was open when it was bound.
                if (m_BeanIsOpen)
                {
                    if (bNeedUpdate)
                    {
                        CombinedWareToServer.GetInstance().OnUpdateOpenBookware += DoOnOpenBookwareUpdated;
                    }
                    CombinedWareToServer.GetInstance().GetOpenCombinedwaresByBook(m_CombinedBean.bookId);
                }                
            }
            // The caller receives the ware id only when the embedded item's state changed;
            // otherwise it receives an empty string.
            if (OnReturnClick != null)
            {
                String sWareId = "";
                if (m_NeedRefreshWareItem && m_CombinedBean != null)
                {
                    sWareId = m_CombinedBean.id;
                }
                OnReturnClick(sWareId);
            }
        }

        /// <summary>
        /// Must run before DoReturnFromDetailsView, because it sets the flag that decides whether
        /// an id is passed back.
        /// </summary>
        private void DoBeforeReturn()
        {
            if (m_CombinedItem != null && m_CombinedItemState != m_CombinedItem.GetCurState())
            {
                m_NeedRefreshWareItem = true;
            }
        }

        /// <summary>
        /// Refuses to leave while the embedded item is downloading, and tells the user to try
        /// later.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            if (m_CombinedItem != null && m_CombinedItem.CheckCurrentStateIsLoading())
            {
                PromptingUser.Instance.ShowImageLine("正在下载课件，请稍后再试！", 3.0f);
                return;
            }
            this.DoBeforeReturn();
            this.DoReturnFromDetailsView();
        }

        #region 设置公开状态
        /// <summary>
        /// Only a private bean can be made open. Each request uses a new editor with its own
        /// success and failure handlers.
        /// </summary>
        private void btnSetOpen_Click(object sender, RoutedEventArgs e)
        {
            if(m_CombinedBean != null && m_CombinedBean.openFlag == CombinedWareBean.IsPrivate)
            {
                CombinedWareEditorToServer oEditor = new CombinedWareEditorToServer();
                oEditor.OnSetSuccess += DoOnSetStatusSuccess;
                oEditor.OnSetFailed += DoOnSetStatusFailed;
                oEditor.SetOpenStatus2Server(m_CombinedBean, CombinedWareBean.IsOpen);
            }
        }

        /// <summary>
        /// Reverse of btnSetOpen_Click: only an open bean can be set back to private.
        /// </summary>
        private void btnCancelOpen_Click(object sender, RoutedEventArgs e)
        {
            if(m_CombinedBean != null && m_CombinedBean.openFlag == CombinedWareBean.IsOpen)
            {
                CombinedWareEditorToServer oEditor = new CombinedWareEditorToServer();
                oEditor.OnSetSuccess += DoOnSetStatusSuccess;
                oEditor.OnSetFailed += DoOnSetStatusFailed;
                oEditor.SetOpenStatus2Server(m_CombinedBean, CombinedWareBean.IsPrivate);
            }
        }

        /// <summary>
        /// sUrl is shown as the prompt text. The buttons are refreshed on the UI thread from the
        /// returned bean, and the flag makes the return path reload the lists.
        /// </summary>
        private void DoOnSetStatusSuccess(CombinedWareBean oBean,String sUrl, bool bShowAuditMsg)
        {
            this.m_NeedUpdateOutterUI = true;
            PromptingUser.Instance.ShowImageLine(sUrl, 3.0f);
            this.Dispatcher.Invoke(new Action(() =>
                {
                    this.btnSetOpen.Visibility = oBean.openFlag == CombinedWareBean.IsPrivate ? Visibility.Visible : Visibility.Collapsed;
                    DoSetFlagsVisible(oBean);
                }));
        }

        private void DoOnSetStatusFailed(CombinedWareBean oBean,String sMsg)
        {
           PromptingUser.Instance.ShowImageLine(sMsg, 3.0f);
        }
        #endregion

        #region Thumbup
        /// <summary>
        /// The guard flag stops double clicks from sending two requests. The flag is cleared when
        /// the daily limit is hit, on success and on failure.
        /// </summary>
        private void btnThumbsup_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_IsThumbsUping)
            {
                return;
            }
            this.m_IsThumbsUping = true;
            // ThumbsUpManager tracks likes by the key "CombinedWare" and the bean id, and refuses
            // once the daily allowance is used up.
            if (ThumbsUpManager.Instance.IsAddable("CombinedWare", m_CombinedBean.id) == false)
            {
                PromptingUser.Instance.ShowImageLine("今日点赞数已达上限，明天继续吧！", 3.0f);
                this.m_IsThumbsUping = false;
            }
            else
            {
                CombinedWareLikeToServer oLiker = new CombinedWareLikeToServer();
                oLiker.OnSuccess += DoOnThumbupSuccess;
                oLiker.OnFailed += DoOnThumbupFailed;
                oLiker.ThumbUpCombinedWareToServer(m_CombinedBean);
            }
        }

        /// <summary>
        /// The like is recorded locally only after the server confirms it, so IsAddable counts only
        /// likes that went through.
        /// </summary>
        private void DoOnThumbupSuccess(CombinedWareBean oBean)
        {
            this.m_NeedUpdateOutterUI = true;
            PromptingUser.Instance.ShowImageLine("点赞成功", 3.0f);
            this.Dispatcher.Invoke(new Action(() =>
                {
                    this.DoUpdateLikeNum();
                    //保存点赞记录
                    ThumbsUpManager.Instance.AddThumbsUp("CombinedWare", m_CombinedBean.id);
                    this.m_IsThumbsUping = false;
                }));
        }

        private void DoOnThumbupFailed(CombinedWareBean oBean)
        {
            this.m_IsThumbsUping = false;
        }

        /// <summary>
        /// Encodes a share URL, formatted from the user id and ware id, as a 300 by 300 QR code in
        /// a modal window sized like the main window.
        /// </summary>
        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            QRCodeWindow qrCodeWindow = new QRCodeWindow();
            qrCodeWindow.Height = MainWindow.instance.Height;
            qrCodeWindow.Width = MainWindow.instance.Width;
            string shareLessonUrl = string.Format(ChangeToServerUrl.GetUrlForCombinedWareSharePage(), ClientToServer.Instance.GetUserInfo().appUserID, m_CombinedBean.id);
            qrCodeWindow.imgQRCode.Source = QRCodeManager.Instance.CreateQRCode(shareLessonUrl, 300, 300);
            qrCodeWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            qrCodeWindow.Owner = Window.GetWindow(this);
            qrCodeWindow.ShowDialog();
        }
        #endregion

        #region 课例视频状泰切换
        /// <summary>
        /// Starts a download only in mask state 1 (cache icon). Clicks during a download or in the
        /// play state do nothing.
        /// </summary>
        private void btnShowStatus_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_CurtVideoLoadState == 1)
            {
                this.DownloadVedio();
            }
        }

        /// <summary>
        /// The first out value is the need-download flag. If a download is needed and none is
        /// running (state 2), the cache icon (state 1) is offered. If the cache is valid, the play
        /// icon (state 3) is shown.
        /// </summary>
        private void btnShowStatus_MouseEnter(object sender, MouseEventArgs e)
        {
            gridImageMask.Visibility = Visibility.Visible;
            bool bIsCached = false;
            bool bNeedRemove = false;
            this.DoCheckVideoLocalFile(out bIsCached, out bNeedRemove);
            if (bIsCached)
            {
                if (this.m_CurtVideoLoadState != 2)
                {
                    this.ShowMaskImage(1);
                }
            }
            else
            {
                ShowMaskImage(3);
            }
        }

        /// <summary>
        /// The mask stays visible during a download so the spinner and percentage remain on screen.
        /// </summary>
        private void btnShowStatus_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.m_IsVideoDownloading)
            {
                gridImageMask.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Records the state in m_CurtVideoLoadState and shows one of three icons. Only state 2
        /// sets the downloading flag and starts the spinner. Any other index changes only the
        /// stored state.
        /// </summary>
        private void ShowMaskImage(int nIndex)
        {
            this.m_CurtVideoLoadState = nIndex;
            switch (nIndex)
            {
                case 1:
                    this.m_IsVideoDownloading = false;
                    gridImageMask.Visibility = Visibility.Visible;
                    imgPlay.Visibility = Visibility.Collapsed;
                    imgCache.Visibility = Visibility.Visible;
                    stpLoad.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    this.m_IsVideoDownloading = true;
                    ImgRotateAni.BeginRotation(this.imgLoad);
                    gridImageMask.Visibility = Visibility.Visible;
                    imgPlay.Visibility = Visibility.Collapsed;
                    imgCache.Visibility = Visibility.Collapsed;
                    stpLoad.Visibility = Visibility.Visible;
                    break;
                case 3:
                    this.m_IsVideoDownloading = false;
                    gridImageMask.Visibility = System.Windows.Visibility.Visible;
                    imgPlay.Visibility = System.Windows.Visibility.Visible;
                    imgCache.Visibility = System.Windows.Visibility.Collapsed;
                    stpLoad.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Switches to state 2 before starting, so further status clicks are ignored while this
        /// download runs.
        /// </summary>
        private void DownloadVedio()
        {
            this.ShowMaskImage(2);
            String sLocalFile = CombinedWareDataCntr.instance.GetVideoLocalFile(m_CombinedBean, "");
            ResourceDownloadInfo oResourceDownInfo = new ResourceDownloadInfo(m_CombinedBean.video, sLocalFile, DownloadResType.Video, m_CombinedBean.id);
            oResourceDownInfo.downloadManager.OnDownloadEnd += new Download.DownloadEnd(DoOnDownloadVideoEnd);
            oResourceDownInfo.downloadManager.OnDownloadProgressChanged += new Download.HttpConnect.DownloadProgressChanged(DoOnVideoProgressChanged);
            oResourceDownInfo.StartDownload();
        }

        /// <summary>
        /// Failure and stop return the mask to state 1 so the user can retry. On success the tag is
        /// written first, then the source flag is cleared so DoShowLocalVideo loads the new file.
        /// </summary>
        private void DoOnDownloadVideoEnd(String sMsg)
        {
            if (sMsg.Equals("Error") || sMsg.Equals("NotFound"))
            {
                PromptingUser.Instance.ShowImageLine("教学课例下载失败，请检查网络", 3.0f);
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowMaskImage(1);
                    }));
            }
            else if (sMsg.Equals("Stopped"))
            {
                PromptingUser.Instance.ShowImageLine("教已停止下载课件设计，请重新下载", 3.0f);
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowMaskImage(1);
                    }));

            }
            else if (sMsg.Equals("Success"))
            {
                //保存服务器地址标记
                String sTagFile = CombinedWareDataCntr.instance.GetVideoLocalFile(m_CombinedBean, ".tg");
                FileHelper.WriteText(sTagFile, m_CombinedBean.video);

                this.Dispatcher.Invoke(new Action(() =>
                    {
                        m_VideoSourceSetted = false;
                        DoShowLocalVideo();
                    }));
            }
        }

        /// <summary>
        /// Same fraction-to-percent formatting as the design download, shown in tbLoad.
        /// </summary>
        private void DoOnVideoProgressChanged(float dProgress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.tbLoad.Text = (dProgress * 100).ToString("f0") + "%";
                }));
        }
        #endregion

        #endregion

        //选择设计了设计文件待确认样，以及正在上传状态
        #region Upload

        //判断上传结果
        private bool CheckUploadRes(Dictionary<int, String> oUploadRes)
        {
            // Key 1 holds the uploaded URL, and an empty value counts as failure. Key 2 holds a
            // server message to show. Neither key means no network. When both keys are present,
            // key 1 decides.
            bool bOk = true;
            if (oUploadRes.ContainsKey(1))
            {
                if (String.IsNullOrEmpty(oUploadRes[1]))
                {
                    PromptingUser.Instance.ShowImageLine("上传失败", 3.0f);
                    bOk = false;
                }
            }
            else if (oUploadRes.ContainsKey(2))
            {
                PromptingUser.Instance.ShowImageLine(oUploadRes[2], 3.0f);
                bOk = false;
            }
            else
            {
                PromptingUser.Instance.ShowImageLine("没有网络", 3.0f);
                bOk = false;
            }
            return bOk;
        }

        /// <summary>
        /// Uploads only if the picked file still exists. The state changes first, so the progress
        /// panel is reset and visible before the worker starts.
        /// </summary>
        private void btnConfirmUploadDesign_Click(object sender, RoutedEventArgs e)
        {
            if (m_DesignLoadInfo != null)
            {
                String sLocalFile = m_DesignLoadInfo.sPath;
                if (FileHelper.FileExists(sLocalFile))
                {
                    this.m_DesignUploadState = FileUploadState.UploadingState;
                    //更新状态
                    this.DoUpdateDesignUIs();
                    //上传文件
                    this.UploadOneFile(false);
                }
            }
        }

        //当前进度信息
        private void DoUpdateDesignProgess(long nUploadSize, long nTotalSize)
        {
            // Example: 3,000,000 of 12,000,000 bytes gives 25 and "25%". The division is in float,
            // so a zero total gives NaN or infinity instead of throwing.
            float dPercent = ((float)nUploadSize / (float)nTotalSize) * 100;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_DesignPBB.BarBindingVal = dPercent;
                String sPercent = Math.Round(dPercent) + "%";
                this.tbDesignProgress.Text = sPercent;
                m_DesignTBB.TBBindingVal = sPercent;
            }));
        }

        private void DoUpdateVedioProgess(long nUploadSize, long nTotalSize)
        {
            // Video counterpart of the design progress update, writing to the video bar and text
            // block.
            float dPercent = ((float)nUploadSize / (float)nTotalSize) * 100;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_VideoPBB.BarBindingVal = dPercent;
                String sPercent = Math.Round(dPercent) + "%";
                this.tbVideoProgress.Text = sPercent;
                m_VideoTBB.TBBindingVal = sPercent;
            }));
        }

        /// <summary>
        /// The default true uploads the video; the design confirm passes false. DoWork runs on a
        /// thread-pool thread, so the handlers must not touch controls directly.
        /// </summary>
        private void UploadOneFile(bool bUploadVedio = true)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            if (bUploadVedio)
            {
                worker.DoWork += new DoWorkEventHandler(DoUploadOneVedioFile);
            }
            else
            {
                worker.DoWork += new DoWorkEventHandler(DoUploadOneDesignFile);
            }
            WorkerArgs args = new WorkerArgs();
            worker.RunWorkerAsync(args);
        }

        /// <summary>
        /// oCurInfo keeps the same selection object that cancelling marks with isDelete, even after
        /// the field is set to null. If cancelled, the callback deletes the uploaded server file,
        /// and the URL is not sent to the server.
        /// </summary>
        private void DoUploadOneDesignFile(object oSender, DoWorkEventArgs oArgs)
        {
            UpLoadInfo oCurInfo = m_DesignLoadInfo;
            this.m_DesignPBB.BarBindingVal = 0;
            this.m_DesignTBB.TBBindingVal = "";
            String sFilePath = m_DesignLoadInfo.sPath;
            String sUserID = ClientToServer.Instance.GetUserInfo().appUserID;
            Dictionary<int, String> oUploadRes = Uploader.UploadFile(sFilePath, sUserID, false, "", sUrl =>
                {
                    if (oCurInfo.isDelete)
                    {
                        Uploader.DeleteFile(sUrl);
                    }
                }, (nUploadSize, nTotalSize) =>
                {
                    DoUpdateDesignProgess(nUploadSize, nTotalSize);
                });

            //判断上传结果
            if (oCurInfo.isDelete == false && CheckUploadRes(oUploadRes) == true)
            {
                CombinedWareEditorToServer oDesigner = new CombinedWareEditorToServer();
                oDesigner.OnSetSuccess += DoOnSetDesignSuccess;
                oDesigner.OnSetFailed += DoOnSetDesignFailed;
                oDesigner.SetDesignUrl2Server(m_CombinedBean, oUploadRes[1]);
            }
        }

        /// <summary>
        /// Same flow as DoUploadOneDesignFile for the video, with its own progress updates and
        /// server callbacks.
        /// </summary>
        private void DoUploadOneVedioFile(object oSender, DoWorkEventArgs oArgs)
        {
            //开始向服务器提交文件
            String sFilePath = m_VideoLoadInfo.sPath;
            String sUserID = ClientToServer.Instance.GetUserInfo().appUserID;
            UpLoadInfo oCurInfo = m_VideoLoadInfo;
            Dictionary<int, String> oUploadRes = Uploader.UploadFile(sFilePath, sUserID, false, "", sUrl =>
            {
                if (oCurInfo.isDelete)
                {
                    Uploader.DeleteFile(sUrl);
                }
            }, (nUploadSize, nTotalSize) =>
            {
                DoUpdateVedioProgess(nUploadSize, nTotalSize);
            });

            //判断上传结果
            if (oCurInfo.isDelete == false && CheckUploadRes(oUploadRes) == true)
            {
                CombinedWareEditorToServer oEditor = new CombinedWareEditorToServer();
                oEditor.OnSetSuccess += DoOnSetVedioSuccess;
                oEditor.OnSetFailed += DoOnSetVedioFailed;
                oEditor.SetVideoUrl2Server(m_CombinedBean, oUploadRes[1]);
            }
        }

        /// <summary>
        /// Stores the new URL and switches to UploadedState. The following UI refresh finds no
        /// cached file tagged with this URL, so the PDF is downloaded from the server.
        /// </summary>
        private void DoOnSetDesignSuccess(CombinedWareBean oBean, String sUrl, bool bShowAuditMsg)
        {
            this.m_NeedUpdateOutterUI = true;
            if (bShowAuditMsg)
            {
                PromptingUser.Instance.ShowImageLine("教学设计上传设置成功，需要重新审核哦~", 3.0f);
            }
            else
            {
                PromptingUser.Instance.ShowImageLine("教学设计上传设置成功啦~", 3.0f);
            }
            this.m_CombinedBean.design = sUrl;
            this.m_DesignUploadState = FileUploadState.UploadedState;
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.DoUpdateDesignUIs();
            }));
        }

        /// <summary>
        /// Falls back to the state given by the bean's existing design URL and redraws the page.
        /// </summary>
        private void DoOnSetDesignFailed(CombinedWareBean oBean, String sUrl)
        {
            PromptingUser.Instance.ShowImageLine("教学设计设置失败", 3.0f);
            this.SetDesignInitialState();
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.DoUpdateDesignUIs();
            }));
        }

        /// <summary>
        /// Unlike the design path, the chosen file is copied into the video cache and tagged with
        /// the new URL, so no download is needed. A failed copy is ignored; the tag is still
        /// written, and the missing file then shows as needing a download.
        /// </summary>
        private void DoOnSetVedioSuccess(CombinedWareBean oBean, String sUrl, bool bShowAuditMsg)
        {
            this.m_NeedUpdateOutterUI = true;
            if (bShowAuditMsg)
            {
                PromptingUser.Instance.ShowImageLine("教学课例上传设置成功，需要重新审核哦~", 3.0f);
            }
            else
            {
                PromptingUser.Instance.ShowImageLine("教学课例上传设置成功啦~", 3.0f);
            }
            this.m_CombinedBean.video = sUrl;
            this.m_VideoUploadState = FileUploadState.UploadedState;
            //转移文件
            if (m_VideoLoadInfo != null && FileHelper.FileExists(m_VideoLoadInfo.sPath))
            {                
                String sCacheDir = CombinedWareDataCntr.instance.GetLocalPath(m_CombinedBean, "Video");
                String sCacheFile = CombinedWareDataCntr.instance.GetVideoLocalFile(m_CombinedBean, "");
                if (FileHelper.FileExists(sCacheDir) == false)
                {
                    FileHelper.CreatDirectory(sCacheDir);
                }
                try
                {
                    File.Copy(m_VideoLoadInfo.sPath, sCacheFile, true);
                }
                catch
                {
                    
                }
                
                //保存服务器地址标记
                String sTagFile = CombinedWareDataCntr.instance.GetVideoLocalFile(m_CombinedBean, ".tg");
                FileHelper.WriteText(sTagFile, m_CombinedBean.video);
                this.m_VideoSourceSetted = false;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.DoUpdateVedioUIs();
            }));
        }

        /// <summary>
        /// Falls back to the state given by the bean's existing video URL and redraws the page.
        /// </summary>
        private void DoOnSetVedioFailed(CombinedWareBean oBean, String sUrl)
        {
            PromptingUser.Instance.ShowImageLine("教学课例设置失败", 3.0f);
            this.SetVideoInitialState();
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.DoUpdateVedioUIs();
            }));
        }

        /// <summary>
        /// Uploads only if the picked file still exists, switching to UploadingState first so the
        /// progress panel is reset.
        /// </summary>
        private void btnConfirmUploadVedio_Click(object sender, RoutedEventArgs e)
        {
            if (m_VideoLoadInfo != null)
            {
                String sLocalFile = m_VideoLoadInfo.sPath;
                if (FileHelper.FileExists(sLocalFile))
                {
                    this.m_VideoUploadState = FileUploadState.UploadingState;
                    //更新状态
                    this.DoUpdateVedioUIs();
                    //上传文件
                    this.UploadOneFile(true);
                }
            }
        }
        #endregion

        /// <summary>
        /// Marks the pending selection as deleted so a running upload drops its result and removes
        /// the server copy. This assumes a selection is pending: with a null field the first line
        /// throws.
        /// </summary>
        private void btnCancelUploadDesign_Click(object sender, RoutedEventArgs e)
        {
            this.m_DesignLoadInfo.isDelete = true;
            this.m_DesignLoadInfo = null;
            this.SetDesignInitialState();
            this.DoUpdateDesignUIs();
        }

        /// <summary>
        /// Video counterpart of the design cancel, with the same isDelete handshake and the same
        /// non-null precondition.
        /// </summary>
        private void btnCancelUploadVedio_Click(object sender, RoutedEventArgs e)
        {
            this.m_VideoLoadInfo.isDelete = true;
            this.m_VideoLoadInfo = null;
            this.SetVideoInitialState();
            this.DoUpdateVedioUIs();
        }

        /// <summary>
        /// Blocked while the embedded item is downloading. Otherwise it builds a new bean from the
        /// current one's fields, copies the rest and every element into it, and opens it in the
        /// combination panel.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (m_CombinedItem != null && m_CombinedItem.CheckCurrentStateIsLoading())
            {
                PromptingUser.Instance.ShowImageLine("正在下载课件，请稍后再试！", 3.0f);
                return;
            }

            if (this.m_CombinedBean == null)
            {
                return;
            }
            int nUnitId = this.m_CombinedBean.unitId;
            String sTitle = this.m_CombinedBean.title;
            String sTearcher = this.m_CombinedBean.teacher;
            int nBackGroundId = this.m_CombinedBean.backGroundPicId;
            String sDescription = this.m_CombinedBean.description;
            int nOpenFlag = this.m_CombinedBean.openFlag;
            CombinedWareBean oBean = new CombinedWareBean(nUnitId, sTitle, sTearcher, nBackGroundId, sDescription, nOpenFlag);

            oBean.Copy(this.m_CombinedBean, true, true);
            for(int i = 0; i < m_CombinedBean.elements.Count; i++)
            {
                oBean.AddElement(m_CombinedBean.elements[i]);
            }

            CoursewareCombination.GetInstance("", null).UpdateCombinationPanel(true, false, oBean);
        }

        #region 选择文件以及状泰切换
        /// <summary>
        /// A cancelled dialog returns null and changes nothing. Otherwise both prompt texts show
        /// the chosen title and the state moves to ConfirmState.
        /// </summary>
        private void DoSelectDesignFile(bool bUpdateUI = true)
        {
            UpLoadInfo oInfo = UpLoadInfo.GetUploadInfoByDialog(c_SelectDesignFilter, c_MaxDesignSize);
            if (oInfo != null)
            {
                this.m_DesignLoadInfo = oInfo;
                this.m_DesignUploadState = FileUploadState.ConfirmState;
                String sFileName = String.Format("已选择：{0}", this.m_DesignLoadInfo.sTitle);
                this.tbDesignChosenPrompt1.Text = sFileName;
                this.tbDesignChosenPrompt2.Text = sFileName;
                if (bUpdateUI == true)
                {
                    this.DoUpdateDesignUIs();
                }
            }
        }

        /// <summary>
        /// Pauses the video and picks a file without redrawing. The forced page switch then redraws
        /// the design page in its confirm state. If the dialog is cancelled, the page does not
        /// change.
        /// </summary>
        private void btnUploadDesignAbove_Click(object sender, RoutedEventArgs e)
        {
            this.PauseVideo();
            this.DoSelectDesignFile(false);
            if (this.m_DesignUploadState == FileUploadState.ConfirmState)
            {
                this.UpdateBtmDetailViews(DetailsViewType.DesignView, true);
            }
        }

        private void btnBelowUploadDesign_Click(object sender, RoutedEventArgs e)
        {
            this.DoSelectDesignFile();
        }

        private void btnReselectDesign_Click(object sender, RoutedEventArgs e)
        {
            this.DoSelectDesignFile();
        }

        private void DoSelectVedioFile(bool bUpdateUI = true)
        {
            UpLoadInfo oInfo = UpLoadInfo.GetUploadInfoByDialog(c_SelectVideoFilter, c_MaxVideoSize);
            if (oInfo != null)
            {
                this.m_VideoLoadInfo = oInfo;
                this.m_VideoUploadState = FileUploadState.ConfirmState;
                String sFileName = String.Format("已选择：{0}", this.m_VideoLoadInfo.sTitle);
                this.tbChosenPrompt1.Text = sFileName;
                this.tbChosenPrompt2.Text = sFileName;
                if (bUpdateUI == true)
                {
                    this.DoUpdateVedioUIs();
                }
            }
        }

        /// <summary>
        /// Video counterpart of btnUploadDesignAbove_Click.
        /// </summary>
        private void btnUploadVideoAbove_Click(object sender, RoutedEventArgs e)
        {
            this.PauseVideo();
            this.DoSelectVedioFile(false);
            if (this.m_VideoUploadState == FileUploadState.ConfirmState)
            {
                this.UpdateBtmDetailViews(DetailsViewType.VideoView, true);
            }
        }

        private void btnBelowUploadVideo_Click(object sender, RoutedEventArgs e)
        {
            this.DoSelectVedioFile();
        }

        private void btnReselectVedio_Click(object sender, RoutedEventArgs e)
        {
            this.DoSelectVedioFile();
        }

        /// <summary>
        /// Opens the reward points window as a modal dialog the size of the main window, centred on
        /// this control's window.
        /// </summary>
        private void btnRewardIllustration_Click(object sender, RoutedEventArgs e)
        {         
            RewardPointsWindow oWin = new RewardPointsWindow();
            oWin.Height = MainWindow.instance.Height;
            oWin.Width = MainWindow.instance.Width;
            oWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            oWin.Owner = Window.GetWindow(this);
            oWin.ShowDialog();
        }

        /// <summary>
        /// Returns early when the page is unchanged, unless forced. Leaving the video page pauses
        /// playback, and only the page being shown gets its upload state redrawn.
        /// </summary>
        private void UpdateBtmDetailViews(DetailsViewType oViewType, bool bForceRefresh = false)
        {
            if (this.m_PreDetailsView == oViewType && !bForceRefresh)
            {
                return;
            }
            if (this.m_PreDetailsView == DetailsViewType.VideoView)
            {
                PauseVideo();
            }
            this.m_CurDetailsView = oViewType;
            //1 更新每种类型
            //Combinde类型
            this.gCombinedCourse.Visibility = this.m_CurDetailsView == DetailsViewType.CombinedView ? Visibility.Visible : Visibility.Collapsed;
            this.gViewCombinedeChecked.Visibility = this.m_CurDetailsView == DetailsViewType.CombinedView ? Visibility.Visible : Visibility.Collapsed;
            this.gViewCombinedUnchecked.Visibility = this.m_CurDetailsView != DetailsViewType.CombinedView ? Visibility.Visible : Visibility.Collapsed;
            //Design类型
            this.gCourseDesign.Visibility = this.m_CurDetailsView == DetailsViewType.DesignView ? Visibility.Visible : Visibility.Hidden;
            this.gViewDesignChecked.Visibility = this.m_CurDetailsView == DetailsViewType.DesignView ? Visibility.Visible : Visibility.Collapsed;
            this.gViewDesignUnchecked.Visibility = this.m_CurDetailsView != DetailsViewType.DesignView ? Visibility.Visible : Visibility.Collapsed;
            if (this.m_CurDetailsView == DetailsViewType.DesignView)
            {
                this.DoUpdateDesignUIs();
            }
            //Video类型
            this.gCourseVideo.Visibility = this.m_CurDetailsView == DetailsViewType.VideoView ? Visibility.Visible : Visibility.Collapsed;
            this.gViewVideoChecked.Visibility = this.m_CurDetailsView == DetailsViewType.VideoView ? Visibility.Visible : Visibility.Collapsed;
            this.gViewVideoUnchecked.Visibility = this.m_CurDetailsView != DetailsViewType.VideoView ? Visibility.Visible : Visibility.Collapsed;
            // Called for every switch, including into the video page, so the video page always
            // opens paused.
            this.PauseVideo();
            if (this.m_CurDetailsView == DetailsViewType.VideoView)
            {
                this.DoUpdateVedioUIs();
            }
            // Recorded last, so the early-return check compares against the page that was actually
            // applied.
            this.m_PreDetailsView = oViewType;
        }

        /// <summary>
        /// The three tab buttons switch pages without forcing, so clicking the active tab does
        /// nothing.
        /// </summary>
        private void btnViewCombinedware_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateBtmDetailViews(DetailsViewType.CombinedView);
        }

        private void btnViewDesign_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateBtmDetailViews(DetailsViewType.DesignView);
        }

        private void btnViewVideo_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateBtmDetailViews(DetailsViewType.VideoView);
        }
        #endregion

    }
}
