/*
 * Shows the details of one courseware item: its title, book and chapter, page and question number,
 * credits, feature badges, lock state, collection state and an embedded web page with the detail
 * content. A caller constructs the view and then calls BindingData. BindingData fills the labels,
 * subscribes to lesson-material and collection events, and asks the server for the detail URL. The
 * URL comes back through OnSetDetailUrl, and DoSetDetailUrl turns it into a WebPageViewer inside
 * gMain. Messages from DirecterServer switch the collect icon or rebuild the page. Loaded and
 * Unloaded attach and detach the two server handlers, and m_CurUrl records whether a URL has
 * already arrived.
 */
using BraneTor;
using MagicTeacher.CombinedWare;
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.Src.Business.Collection;
using MagicTeacher.Src.Business.History;
using MagicTeacher.Src.Commons;
using MagicTeacher.Src.Utils.UIHelper;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MagicTeacher.Views.Courseware
{
    /// <summary>
    /// Parameterless callback type for OnReturnClick.
    /// </summary>
    public delegate void CoursewareDetailsDelegate();

    public partial class CoursewareDetailsView : UserControl
    {
        /// <summary>
        /// Raised by btnReturn_Click only when the view was built with bIsReturnMain false;
        /// otherwise MainWindow handles the return.
        /// </summary>
        public event CoursewareDetailsDelegate OnReturnClick;

        /// <summary>
        /// Set by BindingData; nearly every handler dereferences it, so BindingData must run before
        /// the view can be used.
        /// </summary>
        private CoursewareBean m_CoursewareBean;

        /// <summary>
        /// Chooses the return path in btnReturn_Click: true calls MainWindow directly, false raises
        /// OnReturnClick.
        /// </summary>
        private Boolean m_IsReturnMain;

        /// <summary>
        /// Book id from BindingData, used for the lock check, collection calls and history entries.
        /// </summary>
        private String m_BookID;

        /**
         *  指挥端返回的服务器中课件详情的Url
         **/
        private String m_CurUrl = "";

        /**
         *  课件详情网页显示
         **/
        private WebPageViewer m_WebPage;

        /// <summary>
        /// Both server handlers are attached here, before Loaded fires, so a URL sent while the
        /// control is still being built is still received.
        /// </summary>
        public CoursewareDetailsView(Boolean bIsReturnMain = false)
        {
            InitializeComponent();

            m_IsReturnMain = bIsReturnMain;
            GetCoursewareToServer.Instance.coursewareDetailsToServer.OnSetDetailUrl += DoSetDetailUrl;
            DirecterServer.Instance.OnCoursewarePlayerMsg += DoCoursewarePlayerMsg;
            Loaded += DoAttachServerEvents;
            Unloaded += DoDetachServerEvents;

        }

        /// <summary>
        /// Removing each handler before adding it again leaves a single subscription when Loaded
        /// follows the constructor's subscription; without the -= every message would be handled
        /// twice. The URL handler is only restored while no URL has arrived, because DoSetDetailUrl
        /// unsubscribes itself once it has one.
        /// </summary>
        private void DoAttachServerEvents(object sender, System.Windows.RoutedEventArgs e)
        {
            DirecterServer.Instance.OnCoursewarePlayerMsg -= DoCoursewarePlayerMsg;
            DirecterServer.Instance.OnCoursewarePlayerMsg += DoCoursewarePlayerMsg;
            if (string.IsNullOrEmpty(m_CurUrl))
            {
                GetCoursewareToServer.Instance.coursewareDetailsToServer.OnSetDetailUrl -= DoSetDetailUrl;
                GetCoursewareToServer.Instance.coursewareDetailsToServer.OnSetDetailUrl += DoSetDetailUrl;
            }
        }

        /// <summary>
        /// Once unloaded, the view stops reacting to server messages until Loaded attaches the
        /// handlers again.
        /// </summary>
        private void DoDetachServerEvents(object sender, System.Windows.RoutedEventArgs e)
        {
            GetCoursewareToServer.Instance.coursewareDetailsToServer.OnSetDetailUrl -= DoSetDetailUrl;
            DirecterServer.Instance.OnCoursewarePlayerMsg -= DoCoursewarePlayerMsg;
        }

        /**
         *  和课件同步显示
         *  处理课件通过RC通知过来的信息
         **/
        private void DoCoursewarePlayerMsg(String sMsg)
        {
            // Any message containing "Collection" lands here. Only the exact text "CollectionTrue"
            // shows the collected icon; every other such message, for example "CollectionFalse",
            // shows the uncollected one. Invoke runs the update on this control's UI thread and
            // blocks the caller until it finishes.
            if (sMsg.Contains("Collection"))
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if (sMsg.Equals("CollectionTrue"))
                    {
                        imgCollected.Visibility = System.Windows.Visibility.Visible;
                        imgCollect.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        imgCollected.Visibility = System.Windows.Visibility.Collapsed;
                        imgCollect.Visibility = System.Windows.Visibility.Visible;
                    }
                }));

            }
            // "Close" rebuilds the detail page from the stored m_CurUrl.
            if (sMsg.Equals("Close"))
            {
                this.Dispatcher.Invoke((Action)(() => {
                    DoRefreshWebPage();
                }));
            }
        }

        /// <summary>
        /// Handles OnDataChange from the lesson-material warehouse. It scans the shared list while
        /// holding its lock for an entry whose id equals realID as a string and whose type is
        /// CourseWare. On a match it sets "已加入" and returns early; otherwise the loop ends and the
        /// default label "加入备课" is set.
        /// </summary>
        private void MicrolectureVideoView_OnDataChange()
        {
            lock (LessonMaterialWarehouse.GetInstance().materials)
            {
                List<LessonMaterial> oList = LessonMaterialWarehouse.GetInstance().materials;
                for (int i = 0; i < oList.Count; i++)
                {
                    if (oList[i].id == m_CoursewareBean.realID.ToString()
                        && oList[i].type == LessonMaterialType.CourseWare)
                    {
                        btnAddLessonMaterial.Content = "已加入";
                        return;
                    }
                }
            }

            btnAddLessonMaterial.Content = "加入备课";
        }

        /// <summary>
        /// In local mode, hides the network features and loads the page from a local file. Hidden
        /// keeps the rating and share buttons' layout space, while Collapsed removes it. For
        /// sceneName "abc" the path is persistentDataPath\pages\abc.html; if that file is missing,
        /// no page is shown.
        /// </summary>
        private void InitLocalMode()
        {
            if (StartNetworkingSorting.Instance.isLocalMode)
            {
                btnAddLessonMaterial.Visibility = System.Windows.Visibility.Collapsed;
                btnCollect.Visibility = System.Windows.Visibility.Collapsed;
                btnEstimate.Visibility = System.Windows.Visibility.Hidden;
                btnShare.Visibility = System.Windows.Visibility.Hidden;

                String sPath = EnvironmentPath.persistentDataPath + "\\pages\\" + m_CoursewareBean.sceneName + ".html";
                if (!FileHelper.FileExists(sPath))
                {
                    return;
                }

                DoSetDetailUrl(sPath);
            }
        }

        /// <summary>
        /// Closes the viewer and clears the field, so a second call does nothing.
        /// </summary>
        public void DoCloseWebPage()
        {

            if (m_WebPage != null)
            {
                m_WebPage.ClosePage();
                m_WebPage = null;
            }
        }

        /// <summary>
        /// Stores the URL for DoRefreshWebPage. In a WPF panel, inserting at index 0 puts the page
        /// behind the other children of gMain. The handler then unsubscribes, so a later URL event
        /// cannot add a second viewer.
        /// </summary>
        private void DoSetDetailUrl(String sUrl)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                m_CurUrl = sUrl;

                m_WebPage = new WebPageViewer(sUrl);
                gMain.Children.Insert(0, m_WebPage);

                GetCoursewareToServer.Instance.coursewareDetailsToServer.OnSetDetailUrl -= DoSetDetailUrl;
            }));
        }

        /// <summary>
        /// Only ever makes badges visible and never hides one, so each badge shows exactly when its
        /// flag is true on the bean that is passed in.
        /// </summary>
        private void DoSetImagesVisible(CoursewareBean oBean)
        {
            if (oBean.isAR == true)
            {
                btnAR.Visibility = System.Windows.Visibility.Visible;
            }

            if (oBean.is3D == true)
            {
                btn3D.Visibility = System.Windows.Visibility.Visible;
            }

            if (oBean.isGame == true)
            {
                btnGame.Visibility = System.Windows.Visibility.Visible;
            }

            if (oBean.isInteraction == true)
            {
                btnInteraction.Visibility = System.Windows.Visibility.Visible;
            }

            if (oBean.isPrinciple == true)
            {
                btnPrinciple.Visibility = System.Windows.Visibility.Visible;
            }

            if (oBean.isArithmetic == true)
            {
                btnArithmetic.Visibility = System.Windows.Visibility.Visible;
            }

            if (oBean.isFunPractice == true)
            {
                btnFunPractice.Visibility = System.Windows.Visibility.Visible;
            }

            if (oBean.isSpaceConcept == true)
            {
                btnSpaceConcept.Visibility = System.Windows.Visibility.Visible;
            }

            if (oBean.isNew == true)
            {
                btnNew.Visibility = System.Windows.Visibility.Visible;
            }

            if (oBean.isPerfect == true)
            {
                btnPerfect.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Must be called once after construction. It stores the bean and book id, subscribes to
        /// warehouse and collection events, fills every label, applies the lock and local-mode
        /// rules, and finally requests the detail URL. In local mode with the HTML file present,
        /// InitLocalMode has already loaded the page and removed the URL handler, so the server's
        /// reply is not shown.
        /// </summary>
        public void BindingData(CoursewareBean oBean, String sBookId)
        {
            m_BookID = sBookId;
            m_CoursewareBean = oBean;
            LessonMaterialWarehouse.GetInstance().OnDataChange += MicrolectureVideoView_OnDataChange;
            LessonMaterialWarehouse.GetInstance().GetBtnDefult(m_CoursewareBean, btnAddLessonMaterial);
            CollectionManager.Instance.DoOnClickCollection += DoOnClickCollection;

            tbName.Text = oBean.name;
            // The play button is sized to the title's measured width at 16 in Microsoft YaHei,
            // plus 3.
            btnRightPlay.Width = VisualHelper.MeasureTextWidth(oBean.name, 16, "Microsoft YaHei") + 3;

            DoSetImagesVisible(oBean);

            // The label "章节：" gets the book name; lblUnit gets the chapter that contains realID.
            lblGrade.Content = "章节：" + BookInfoList.GetInstance().GetBookBean(sBookId).bookName;
            lblUnit.Content = BookMessage.Instance.GetBookInfo(sBookId).GetChapterName(oBean.realID);
            String sTemp = "";

            // An empty sub-section title leaves lblSectionTitle blank and collapses the separator
            // lblInterval2.
            if (oBean.subSectionTitle != String.Empty)
            {
                sTemp = sTemp + oBean.subSectionTitle;
            }
            else
            {
                lblInterval2.Visibility = System.Windows.Visibility.Collapsed;
            }

            lblSectionTitle.Content = sTemp;

            // 知识点
            String sTemp2 = "";
            // The knowledge label shows "知识点：" plus the title, or is collapsed when the title is
            // empty.
            if (oBean.knowledgeTitle != String.Empty)
            {
                sTemp2 = sTemp2 + "知识点：" + oBean.knowledgeTitle;
            }
            if (sTemp2 == "")
            {
                lblKnowledgeTitle.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                lblKnowledgeTitle.Content = sTemp2;
            }
            String sTemp1 = "";
            // Builds the page and question text only when page is not empty. For page "12" and
            // qNumber "3" it gives "第12页  第3题". A qNumber of "0" or only spaces gives just "第12页
            // ". The untrimmed qNumber is what gets appended.
            if (oBean.page != String.Empty)
            {
                sTemp1 = sTemp1  + "第" + oBean.page + "页  ";

                String sQNumber = oBean.qNumber.Trim();
                if(sQNumber != String.Empty && sQNumber != "0")
                {
                    sTemp1 = sTemp1 + "第" + oBean.qNumber + "题";
                }
            }

            lblPage.Content = sTemp1;
            // Visibility is decided separately from the text: page "0" still builds "第0页  ", but
            // the label is hidden while keeping its layout space.
            Boolean bIsShowPage = (!string.IsNullOrEmpty(oBean.page))
                                  && (oBean.page != "0");
            if (!bIsShowPage)
            {
                lblPage.Visibility = System.Windows.Visibility.Hidden;
            }

            // The initial collect icon comes from CollectionManager's stored state for this book
            // and courseware.
            if (CollectionManager.Instance.IsCollected(CollectionType.course.ToString(), sBookId, m_CoursewareBean.realID) == true)
            {
                imgCollected.Visibility = System.Windows.Visibility.Visible;
                imgCollect.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                imgCollected.Visibility = System.Windows.Visibility.Collapsed;
                imgCollect.Visibility = System.Windows.Visibility.Visible;
            }

            // 显示制作人等额外信息
            if (!string.IsNullOrEmpty(oBean.schemer))
            {
                // Each credit (schemer, first audit, second audit) is shown with its prefix, or
                // collapsed when it is null or empty.
                lblSchemer.Content = "策划：" + oBean.schemer;
            }
            else
            {
                lblSchemer.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(oBean.audit))
            {
                lblAudit1.Content = "一审：" + oBean.audit;
            }
            else
            {
                lblAudit1.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(oBean.audit2))
            {
                lblAudit2.Content = "二审：" + oBean.audit2;
            }
            else
            {
                lblAudit2.Visibility = System.Windows.Visibility.Collapsed;
            }

            // 如果课件是锁定课件 且未解锁整本书 写点什么东西表示
            if (!oBean.isFree && UserMsgToServer.Instance.userInfo.BookIsBinded(sBookId) == false)
            {
                // A locked courseware whose book is not bound loses its add, play and rating
                // buttons and shows the lock image. btnPlay_Click and btnEstimate_Click repeat
                // this same check.
                btnAddLessonMaterial.Visibility = System.Windows.Visibility.Collapsed;
                btnPlay.Visibility = System.Windows.Visibility.Collapsed;
                btnEstimate.Visibility = System.Windows.Visibility.Collapsed;
                imgLock.Visibility = System.Windows.Visibility.Visible;
            }
            // Runs after the lock handling, so in local mode it can collapse further buttons on
            // top of those already hidden.
            InitLocalMode();
            string sUrl = oBean.iconUrl;
            // The icon is downloaded into a per-courseware folder under persistentCoursewarePath,
            // named by realID.
            string localPath = EnvironmentPath.persistentCoursewarePath + "/" + oBean.realID + "/";
            WPFDowloadManager.GetInstance().DownloadImage(this, sUrl, imgIcon, localPath);

            UserBehaviourDataCtr.Instence.EnterPage(m_CoursewareBean);
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_AR课件详情, " " + oBean.realID, " " + oBean.name);

            // The reply arrives through OnSetDetailUrl and is handled by DoSetDetailUrl.
            GetCoursewareToServer.Instance.coursewareDetailsToServer.GetCoursewareDetailUrl(oBean);
        }

        /// <summary>
        /// Acts only when bCollection is true and the list contains this item, and then shows the
        /// not-collected icon. A false bCollection never changes the icon here. It may be raised
        /// on the player-connection thread, so the body runs on this control's UI thread.
        /// </summary>
        private void DoOnClickCollection(Boolean bCollection, List<CollectionBean> oList)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                for (int i = 0; i < oList.Count; i++)
                {
                    if (oList[i].resId.Equals(m_CoursewareBean.realID))
                    {
                        if (bCollection == true)
                        {
                            imgCollected.Visibility = System.Windows.Visibility.Collapsed;
                            imgCollect.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// The web page is closed before leaving, whichever return path is taken.
        /// </summary>
        private void btnReturn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DoCloseWebPage();
            if (m_IsReturnMain == true)
            {
                MainWindow.instance.DoCoursewareDetailsReturn();
            }
            else
            {
                if (OnReturnClick != null)
                {
                    OnReturnClick();
                }
            }
        }

        private void btnARCardDownload_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ARDownloadDialog oDialog = new ARDownloadDialog();
            oDialog.Owner = System.Windows.Window.GetWindow(this);
            oDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            oDialog.ShowDialog();
        }

        /// <summary>
        /// Disables the three play buttons and starts a one-second DispatcherTimer to turn them
        /// back on, which blocks quick repeat clicks. The timer disables itself on its first tick,
        /// so it runs only once. A locked courseware only shows a prompt and returns; the timer
        /// still re-enables the buttons. Otherwise the scene is loaded, the page closed and a
        /// history entry added.
        /// </summary>
        private void btnPlay_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            btnRightPlay.IsEnabled = false;
            btnLeftPlay.IsEnabled = false;
            btnPlay.IsEnabled = false;
            DispatcherTimer oTimer = new DispatcherTimer();
            // Days, hours, minutes, seconds: one second.
            oTimer.Interval = new TimeSpan(0, 0, 0, 1);
            oTimer.Tick += (object s, EventArgs e1) =>
            {
                oTimer.IsEnabled = false;
                btnRightPlay.IsEnabled = true;
                btnLeftPlay.IsEnabled = true;
                btnPlay.IsEnabled = true;
            };
            oTimer.IsEnabled = true;

            //如果课件是锁定课件 且未解锁整本书 写点什么东西表示
            if (!m_CoursewareBean.isFree && UserMsgToServer.Instance.userInfo.BookIsBinded(m_BookID) == false)
            {
                String sMsg = "课件解锁后才能使用哦~";
                PromptingUser.Instance.ShowImageLine(sMsg, 3);
                return;
            }

            CanClickBtn(false);
            PlayCourseware.Instance.StartLoadBundleAndLoadScene(m_CoursewareBean, false);
            CanClickBtn(true);
            DoCloseWebPage();

            HistoryManager.Instance.AddHistory(HistoryType.course, m_BookID, m_CoursewareBean.realID);
        }

        /// <summary>
        /// Does nothing when no URL is stored. Otherwise it builds a new viewer and clears every
        /// child of gMain first, so the new page ends up as gMain's only child.
        /// </summary>
        private void DoRefreshWebPage()
        {
            if (!string.IsNullOrEmpty(m_CurUrl))
            {
                m_WebPage = new WebPageViewer(m_CurUrl);
                gMain.Children.Clear();
                gMain.Children.Insert(0, m_WebPage);
            }
        }

        private void CanClickBtn(Boolean bClick)
        {
            btnLeftPlay.IsEnabled = bClick;
            btnPlay.IsEnabled = bClick;
            btnRightPlay.IsEnabled = bClick;
        }

        // 点击加入备课按钮
        private void btnAddLessonMaterial_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The warehouse toggles the lesson-material entry and updates the clicked button.
            LessonMaterialWarehouse.GetInstance().IfClickLessonMaterialBtn(m_CoursewareBean, sender as Button);
        }

        // 点击收藏按钮
        private void btnCollection_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A true result is treated as removal from the collection: the uncollected icon and
            // "已取消收藏" are shown. False shows the collected icon and "收藏成功！". Either way the
            // courseware player is told about the change afterwards.
            if (CollectionManager.Instance.ClickCollectionBtn(CollectionType.course.ToString(), m_BookID, m_CoursewareBean.realID) == true)
            {
                PromptingUser.Instance.ShowImageLine("已取消收藏", 3);
                imgCollected.Visibility = System.Windows.Visibility.Collapsed;
                imgCollect.Visibility = System.Windows.Visibility.Visible;

                GoogleAnalytics.Instance.LogEventBatch("PC2.1_AR课件 取消收藏 " + m_CoursewareBean.realID + " " + m_CoursewareBean.name);
            }
            else
            {
                imgCollected.Visibility = System.Windows.Visibility.Visible;
                imgCollect.Visibility = System.Windows.Visibility.Collapsed;

                GoogleAnalytics.Instance.LogEventBatch("PC2.1_AR课件 收藏 " + m_CoursewareBean.realID + " " + m_CoursewareBean.name);

                PromptingUser.Instance.ShowImageLine("收藏成功！", 3);
            }

            DirectorToCoursewarePlayer.Instance.CoursewareCollection(m_CoursewareBean.realID);
        }

        /// <summary>
        /// Opens a modal QR-code window the size of the main window, then logs the share after the
        /// window closes.
        /// </summary>
        private void btnShare_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            QRCodeWindow qrCodeWindow = new QRCodeWindow();
            qrCodeWindow.Height = MainWindow.instance.Height;
            qrCodeWindow.Width = MainWindow.instance.Width;
            qrCodeWindow.imgQRCode.Source = GetImageSource();
            qrCodeWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            qrCodeWindow.Owner = System.Windows.Window.GetWindow(this);

            qrCodeWindow.ShowDialog();

            GoogleAnalytics.Instance.LogEventBatch("PC2.1_AR课件 分享 " + m_CoursewareBean.realID + " " + m_CoursewareBean.name);
        }

        private System.Windows.Media.ImageSource GetImageSource()
        {
            // For realID 42 the content is the server prefix followed by
            // "42&from=singlemessage&isappinstalled=0", drawn as a 300 by 300 image.
            String sContent = ChangeToServerUrl.GetUrlForQRCode() + m_CoursewareBean.realID + "&from=singlemessage&isappinstalled=0";

            return QRCodeManager.Instance.CreateQRCode(sContent, 300, 300);
        }

        private void btnEstimate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Rating is refused for a locked courseware whose book is not bound, with the same
            // test used by BindingData and btnPlay_Click.
            if (!m_CoursewareBean.isFree && UserMsgToServer.Instance.userInfo.BookIsBinded(m_BookID) == false)
            {
                String sMsg = "加锁课件暂不支持评论哦~";
                PromptingUser.Instance.ShowImageLine(sMsg, 3);
                return;
            }

            EstimateWindow oEstimateWindow = new EstimateWindow(m_CoursewareBean);
            oEstimateWindow.Owner = System.Windows.Window.GetWindow(this);
            oEstimateWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            oEstimateWindow.ShowDialog();
        }
    }
}
