/*
 * A card control for one courseware entry. BindingData fills the name, titles, page label, feature
 * badges, lock state and icon from a CoursewareBean, then checks whether the resource is already
 * downloaded and shows a marker if so. The item listens to LessonMaterialWarehouse.OnDataChange to
 * switch the add button text between "已加入" and "加入备课". It listens to
 * PlayCourseware.DoCoursewareOpen to show the downloaded marker when its own courseware is opened.
 * Both handlers are attached in BindingData and Loaded and detached in Unloaded. Clicks either
 * navigate the main window to a detail view or raise OnCourewareItemClick, depending on the
 * constructor flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MagicTeacher.CombinedWare;
using System.Windows.Threading;
using BraneTor;
using MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.Src.Business.History;
using Download;
using System.Collections.Concurrent;

namespace MagicTeacher.Views.Widgets
{
    /// <summary>
    /// Callback type that hands the clicked item's bean to a listener.
    /// </summary>
    public delegate void CourewareItemDelegate(CoursewareBean oBean);
    public partial class CoursewareItem : UserControl
    {
        /// <summary>
        /// Raised only when the item is not on the main content, since main-content items navigate
        /// directly.
        /// </summary>
        public event CourewareItemDelegate OnCourewareItemClick;
        #region 成员变量
        private CoursewareBean m_CoursewareBean; //课件的数据结构
        /// <summary>
        /// Chooses the click route: true opens the detail view in MainWindow, false raises
        /// OnCourewareItemClick.
        /// </summary>
        private bool m_IsMainContent;//是否为主界面上的CourseItem
        /// <summary>
        /// Its bookId is used for navigation, play history and the book-binding lock check.
        /// </summary>
        private BookInfo m_BookInfo;
        #endregion

        private void CoursewareItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire before BindingData, and with no bean there is nothing to match
            // against the warehouse.
            if (m_CoursewareBean == null)
            {
                return;
            }
            // Removing before adding keeps a single subscription when Loaded fires again, or when
            // BindingData has already subscribed; a delegate made from the same method and target
            // compares equal, so the removal finds it.
            LessonMaterialWarehouse.GetInstance().OnDataChange -= new DataChangeHandler(MicrolectureVideoView_OnDataChange);
            LessonMaterialWarehouse.GetInstance().OnDataChange += new DataChangeHandler(MicrolectureVideoView_OnDataChange);
            PlayCourseware.Instance.DoCoursewareOpen -= new PlayCourseware.CoursewareOpen(DownloadEnd);
            PlayCourseware.Instance.DoCoursewareOpen += new PlayCourseware.CoursewareOpen(DownloadEnd);
            // Refreshes the button text at once, since the warehouse may have changed while the
            // item was unloaded.
            MicrolectureVideoView_OnDataChange();
        }

        private void CoursewareItem_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching stops the singletons from calling into, and holding a reference to, an
            // item that has left the visual tree.
            LessonMaterialWarehouse.GetInstance().OnDataChange -= new DataChangeHandler(MicrolectureVideoView_OnDataChange);
            PlayCourseware.Instance.DoCoursewareOpen -= new PlayCourseware.CoursewareOpen(DownloadEnd);
        }

        #region 构造函数

        /// <summary>
        /// Used on its own, this leaves m_IsMainContent false and m_BookInfo null.
        /// </summary>
        public CoursewareItem()
        {
            InitializeComponent();
            InitLocalMode();
            Loaded += CoursewareItem_Loaded;
            Unloaded += CoursewareItem_Unloaded;
        }

        private void InitLocalMode()
        {
            // In local mode the add-to-lesson-prep button is hidden; BindingData can also hide it
            // later for locked items.
            if(StartNetworkingSorting.Instance.isLocalMode == true)
            {
                btnAddLessonMaterail.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public CoursewareItem(bool bIsMainContent, BookInfo oInfo)
            : this()
        {
            m_IsMainContent = bIsMainContent;
            m_BookInfo = oInfo;
        }
        #endregion
                
        #region 显示下载图标
        /// <summary>
        /// 下载资源
        /// </summary>
        private void DownloadResourcesCtr()
        {
            //other资料文件夹路径
            if (m_CoursewareBean.isOtherRes)
            {
                // "Other" resources are checked synchronously, and the marker is set both ways
                // from the result.
                JudgeDownloadManage judge = new JudgeDownloadManage();
                bool isDownload = judge.IsAlreadyDownload(m_CoursewareBean);
                if(isDownload == true)
                {
                    imgloaded.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    imgloaded.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                //课件包
                DldCoursewareMsgBuilder oDldCoursewareMsgBuilder = new DldCoursewareMsgBuilder();
                // Course packages are checked asynchronously: the builder reports the list of
                // still-needed downloads to DoMsgBuilderOver.
                oDldCoursewareMsgBuilder.OnMsgBuilderOver += new DownloadMessageBuilder.MsgBuilderOver(DoMsgBuilderOver);
                oDldCoursewareMsgBuilder.CreatMsg(m_CoursewareBean);
            }
        }

        private void DoMsgBuilderOver(List<DownloadInfo> oDownloadList)
        {
            // An empty list means nothing is left to download, so the marker is shown; a non-empty
            // list leaves the marker unchanged rather than hiding it.
            if (oDownloadList.Count == 0)
            {
                imgloaded.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// 加入备课回调
        /// </summary>
        void MicrolectureVideoView_OnDataChange()
        {
            // Locks the shared list itself, so the scan does not overlap other code that locks the
            // same list.
            lock (LessonMaterialWarehouse.GetInstance().materials)
            {
                List<LessonMaterial> stu = LessonMaterialWarehouse.GetInstance().materials;
                for (int i = 0; i < stu.Count; i++)
                {
                    // A material matches by the string form of realID and the CourseWare type; for
                    // example, realID 42 matches id "42" only when its type is CourseWare.
                    if (stu[i].id == m_CoursewareBean.realID.ToString() &&
                        stu[i].type == LessonMaterialType.CourseWare)
                    {
                        btnAddLessonMaterail.Content = "已加入";
                        return;
                    }
                }
            }
            // Reached only when no material matched, including when the list is empty.
            btnAddLessonMaterail.Content = "加入备课";
        }

        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            // Same routing as a click on the card background.
            if (m_IsMainContent)
            {
                MainWindow.instance.ToCoursewareDetailsView(m_CoursewareBean, m_BookInfo.bookId);
            }
            else
            {
                if (OnCourewareItemClick != null)
                {
                    OnCourewareItemClick(m_CoursewareBean);
                }
            }
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            Button oBtn = sender as Button;
            // Disables the button for one second to stop repeated clicks from starting the
            // courseware twice; the tick handler turns the timer off, so it fires only once.
            oBtn.IsEnabled = false;
            DispatcherTimer oTimer = new DispatcherTimer();
            oTimer.Interval = new TimeSpan(0, 0, 0, 1);
            oTimer.Tick += ((s, e1) =>
            {
                oTimer.IsEnabled = false;
                oBtn.IsEnabled = true;
            });
            oTimer.IsEnabled = true;

            // 打开课件
            PlayCourseware.Instance.StartLoadBundleAndLoadScene(m_CoursewareBean, false);

            // The play is recorded under this item's book id and the courseware realID.
            HistoryManager.Instance.AddHistory(HistoryType.course, m_BookInfo.bookId, m_CoursewareBean.realID);
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_AR课件 直接播放 " + m_CoursewareBean.realID + " " + m_CoursewareBean.name);
            MessageCenter.GetInstance().GetNewMessage();
        }
        #endregion

        #region 加入备课相关
        /// <summary>
        /// 加入备课
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddLessonMaterail_Click(object sender, RoutedEventArgs e)
        {
            // Google Analytics
            if (btnAddLessonMaterail.Content.ToString().Contains("已加入"))
            { GoogleAnalytics.Instance.LogEventBatch("PC2.1_AR课件 取消加入备课 " + m_CoursewareBean.realID + " " + m_CoursewareBean.name); }
            else if (btnAddLessonMaterail.Content.ToString() == "加入备课")
            { GoogleAnalytics.Instance.LogEventBatch("PC2.1_AR课件 加入备课 " + m_CoursewareBean.realID + " " + m_CoursewareBean.name); }

            // The button text is read for analytics before this call, so the logged event reflects
            // the state at the moment of the click. The clicked button and the bean are then
            // handed to the warehouse.
            LessonMaterialWarehouse.GetInstance().IfClickLessonMaterialBtn(
                m_CoursewareBean, sender as Button);
        }
        #endregion

        #region Bingding数据
        /// <summary>
        /// 绑定数据
        /// </summary>
        /// <param name="oCoursewareBean"></param>
        public void BindingData(CoursewareBean oCoursewareBean)
        {
            // Stored first, because DownloadResourcesCtr and every handler read m_CoursewareBean.
            m_CoursewareBean = oCoursewareBean;
            DownloadResourcesCtr();
            string sCoursewareName = oCoursewareBean.name;
            //1.课件名 
            this.tbName.Text = sCoursewareName;
            // Width is the measured name width at size 16 in Microsoft YaHei plus 3, so the text
            // block is sized to its own name.
            this.tbName.Width = VisualHelper.MeasureTextWidth(
                sCoursewareName, 16, "Microsoft YaHei")
                + 3;

            this.tbKnowledgeTitle.Text = oCoursewareBean.knowledgeTitle.Trim();
            this.tbSectionTitle.Text = oCoursewareBean.subSectionTitle.Trim();

            string sPage = ""; 
            // Example: page "12" and qNumber "3" give "第12页  第3题". A qNumber that is blank or "0"
            // gives only "第12页  ".
            if (oCoursewareBean.page != string.Empty)
            {
                sPage += "第" + oCoursewareBean.page + "页" + "  ";
                if (oCoursewareBean.qNumber.Trim() != string.Empty
                    && oCoursewareBean.qNumber.Trim() != "0")
                {
                    sPage += "第" + oCoursewareBean.qNumber + "题";
                }
            }
            this.tbPage.Text = sPage;

             // The label is hidden when page is null, empty or "0". For example, page "0" still
             // builds "第0页  ", but it is not shown.
             if (!(!String.IsNullOrEmpty(oCoursewareBean.page) && oCoursewareBean.page != "0"))
             {
                 tbPage.Visibility = System.Windows.Visibility.Hidden;
             }
            DoSetImagesVisible(oCoursewareBean);

            // A paid courseware in a book the user has not bound is locked: the lock shows and
            // both the play and add buttons are hidden.
            if (!oCoursewareBean.isFree
                && !UserMsgToServer.Instance.userInfo.BookIsBinded(m_BookInfo.bookId))
            {
                this.imgLock.Visibility = System.Windows.Visibility.Visible;
                this.btnPlay.Visibility = System.Windows.Visibility.Hidden;
                this.btnAddLessonMaterail.Visibility = System.Windows.Visibility.Hidden;
            }

            //====加载图片====//
            string sSaveImgPath = oCoursewareBean.iconUrl;
            // The icon is stored in a folder named after realID under the persistent courseware
            // path.
            string sSaveImgFolder = EnvironmentPath.persistentCoursewarePath + "/" + oCoursewareBean.realID + "/";
            WPFDowloadManager.GetInstance().DownloadImage(this, sSaveImgPath, this.imgIcon, sSaveImgFolder);

            // Each call replaces the handler; it is removed when the item is unloaded.
            LessonMaterialWarehouse.GetInstance().OnDataChange -= new DataChangeHandler(MicrolectureVideoView_OnDataChange);
            LessonMaterialWarehouse.GetInstance().OnDataChange += new DataChangeHandler(MicrolectureVideoView_OnDataChange);
            LessonMaterialWarehouse.GetInstance().GetBtnDefult(m_CoursewareBean, btnAddLessonMaterail);

            PlayCourseware.Instance.DoCoursewareOpen -= new PlayCourseware.CoursewareOpen(DownloadEnd);
            PlayCourseware.Instance.DoCoursewareOpen += new PlayCourseware.CoursewareOpen(DownloadEnd);
        }

        /// <summary>
        /// Each flag can only switch its badge on; badges whose flag is false keep the visibility
        /// set in XAML.
        /// </summary>
        private void DoSetImagesVisible(CoursewareBean oBean)
        {
            if (oBean.isAR)
            {
                btnAR.Visibility = System.Windows.Visibility.Visible;
            }
            if (oBean.is3D)
            {
                btn3D.Visibility = System.Windows.Visibility.Visible;
            }
            if (oBean.isGame)
            {
                btnGame.Visibility = System.Windows.Visibility.Visible;
            }
            if (oBean.isInteraction)
            {
                btnInteraction.Visibility = System.Windows.Visibility.Visible;
            }
            if (oBean.isPrinciple)
            {
                btnPrinciple.Visibility = System.Windows.Visibility.Visible;
            }
            if (oBean.isArithmetic)
            {
                btnArithmetic.Visibility = System.Windows.Visibility.Visible;
            }
            if (oBean.isFunPractice)
            {
                btnFunPractice.Visibility = System.Windows.Visibility.Visible;
            }
            if (oBean.isSpaceConcept)
            {
                btnSpaceConcept.Visibility = System.Windows.Visibility.Visible;
            }
            if (oBean.isNew)
            {
                btnNew.Visibility = System.Windows.Visibility.Visible;
            }
            if (oBean.isPerfect)
            {
                btnPerfect.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// DoCoursewareOpen reaches every subscribed item, so only the item whose realID matches
        /// reacts.
        /// </summary>
        private void DownloadEnd(CoursewareBean oCoursewareBean)
        {
            if (oCoursewareBean.realID.Equals(m_CoursewareBean.realID))
            {
                // The update is queued on this control's dispatcher, so the event can be raised
                // off the UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    imgloaded.Visibility = System.Windows.Visibility.Visible;
                }));
            }
        }

        #endregion

        /// <summary>
        /// A click anywhere on the card routes the same way as the detail button.
        /// </summary>
        private void gCoursewareItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_IsMainContent)
            {
                MainWindow.instance.ToCoursewareDetailsView(m_CoursewareBean, m_BookInfo.bookId);
            }
            else
            {
                if (OnCourewareItemClick != null)
                {
                    OnCourewareItemClick(m_CoursewareBean);
                }
            }
        }
    }
}
