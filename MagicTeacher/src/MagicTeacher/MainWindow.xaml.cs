/*
 * Main application window: it is built once through the lazy instance property and shows one page
 * at a time inside gViewContent. Pages change in response to tab buttons, title-bar actions, book
 * scanning, search and server callbacks. Tab pages are built on first use by CreateUIElement and
 * cached by button name, while m_IsSelectBookState routes tab clicks to the book list until
 * DoClickBook records a chosen book. Startup shows a loading prompt and disables hit testing until
 * DoBookMsgEnd checks the courseware tab and starts the activity VIP query, a blocking JSON POST
 * whose URL and body are passed through the m_Url and m_ParamData fields. Activation, minimizing
 * and closing coordinate with the player windows, upload collection and history, and save local
 * records.
 */
using BraneTor;
using MagicTeacher.CombinedWare;
using MagicTeacher.Src.Business.Other.Tools;
using MagicTeacher.Views;
using MagicTeacher.Views.Collection;
using MagicTeacher.Views.Componets;
using MagicTeacher.Views.Courseware;
using MagicTeacher.Views.History;
using MagicTeacher.Views.MyResources;
using MagicTeacher.Views.Other.PersonalCenter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MagicTeacher.Views.CombinedWare;
using MagicTeacher.Src.Business.Other.Animation;
using System.IO;
using MagicTeacher.Views.Other.Search;
using MagicTeacher.Src.Business.Other.Beans;
using LitJson;
using MagicTeacher.Views.Microlecture;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Net;
using System.Text;
using System.Reflection;
using MagicTeacher.Views.PPT;
using MagicTeacher.Src.Utils.Interfaces;

namespace MagicTeacher
{
    public partial class MainWindow : Window
    {
        #region Fields

        /// <summary>
        /// Backing field for the instance property; it stays null until the first access constructs
        /// the window.
        /// </summary>
        private static MainWindow s_Instance;
        /// <summary>
        /// Set once DoBookMsgEnd has run, so that Window_ContentRendered does not block input and
        /// show the loading prompt after the courseware list has already arrived.
        /// </summary>
        private bool m_CourewareEvent;
        /// <summary>
        /// Page that DoCoursewareDetailsReturn puts back; only the search result and scan result
        /// pages are stored here, so a details page opened from a tab has nothing to return to
        /// until one of those has been shown.
        /// </summary>
        private UIElement m_CurrentView;
        /// <summary>
        /// Book chosen in SelectBookView; it is used only while m_IsSelectBookState is true, by
        /// SetUIElementBookID and DoSetBookAndUnit.
        /// </summary>
        private string m_CurrentBookId;
        /// <summary>
        /// Cache of tab pages keyed by button name, such as "btnPPT". Each page is created once and
        /// then reused, so later calls with different arguments do not rebuild it.
        /// </summary>
        private Dictionary<string, UIElement> m_UIDictionary;
        /// <summary>
        /// Tab button that was checked most recently. GetCurrentInterface, GoToSelectBookView,
        /// DoReturn and DoClickBook read its Name without a null check, so they need a tab to have
        /// been checked first.
        /// </summary>
        private TableButton m_CurrentButton;
        /// <summary>
        /// Copied at startup from the user info's activity permission and used only to decide
        /// whether the activity entrance is shown.
        /// </summary>
        private bool m_IsNeedShowActivity;
        /// <summary>
        /// One-shot request read by Window_Activated: when true, the next activation brings the
        /// active player back to the front, and the flag is then reset in a finally block.
        /// </summary>
        public bool refresh2Desktop { set; get; }
        /// <summary>
        /// Current scanner page. A non-null value means scanning is open, and DoBtnScanClick
        /// ignores clicks while it is set.
        /// </summary>
        private ScanningBook m_ScanningBook;
        /// <summary>
        /// Tab that was checked before the current one. TableButton_Checked re-checks it when a
        /// switch is refused, such as while the combined-courseware list is still updating or no
        /// book has been chosen yet.
        /// </summary>
        private TableButton m_LastButton;
        private SelectBookView m_SelectBookView;
        /// <summary>
        /// True while a tab click should open the book list instead of the tab page.
        /// JudgeIsGoToSelectBookView sets it at startup, ClickLog sets it again, and DoClickBook
        /// clears it after the chosen book has been applied.
        /// </summary>
        private bool m_IsSelectBookState;
        /// <summary>
        /// Guards MinimizeWindowState so that repeated calls do not overwrite m_StoredState with
        /// Minimized. Window_StateChanged clears it when the window leaves the minimized state.
        /// </summary>
        private bool m_MinimizeFlag;
        /// <summary>
        /// Window state captured just before minimizing; ResumeWindowState puts it back.
        /// </summary>
        private WindowState m_StoredState;
        /// <summary>
        /// True when a courseware book ID was already saved. It lets the resource and
        /// combined-courseware tabs open while m_IsSelectBookState is still set.
        /// </summary>
        private bool m_IsSelectBookState2;
        /// <summary>
        /// Collection page built by CollectionServerEnd; DoCollectionDetailReturn puts it back.
        /// </summary>
        private UIElement m_CurtCollectionView;
        /// <summary>
        /// History page built by HistoryServerEnd; DoHistoryDetailReturn puts it back.
        /// </summary>
        private UIElement m_CurtHistoryView;
        /// <summary>
        /// VIP type reported by the "getActivityUsersVip" response. While it is non-empty, hiding
        /// the award sends the acknowledgement, and a successful "setActivityUsersVip" response
        /// clears it again.
        /// </summary>
        private string sGetActivityVipId = "";
        /// <summary>
        /// Set for one second after ShowOpenPPTPrompt shows its dialog, so calls in that window are
        /// ignored.
        /// </summary>
        private bool m_OpenPPTLock;
        /// <summary>
        /// Target URL for the next HttpPost; the caller must set it together with m_ParamData
        /// before calling HttpPost.
        /// </summary>
        private string m_Url;
        /// <summary>
        /// JSON body for the next HttpPost; its UTF-8 byte count becomes the request's
        /// Content-Length.
        /// </summary>
        private string m_ParamData;
        #endregion Fields 

        #region Constructors

        /// <summary>
        /// Construction order matters here. InitializeComponent must run before any named control
        /// is touched, and InitLocalMode runs last so that local mode can hide buttons that
        /// PublisherVersionInit made visible. For example, a TORRAVIO build in local mode first
        /// shows btnMicroCourse and then collapses it.
        /// </summary>
        private MainWindow()
        {
           
            InitializeComponent();

            m_MinimizeFlag = false;
            refresh2Desktop = false;

            DoInitTimers();

            this.Deactivated += MainWindow_Deactivated;

            double fwidth = SystemParameters.PrimaryScreenWidth;

            // On a primary screen narrower than 1100 device-independent units, such as 1024, the
            // window width is set to 980 so it still fits.
            if (fwidth < 1100)
            {
                this.Width = 980;
            }

            Init();

            PublisherVersionInit();

            // Default title and icon for non-TORRAVIO builds;
            // UpdateShowTitleAndIconByPublisherTypeEnum may replace them right after.
            if (!ChangeToServerUrl.isTorravioPublisher)
            {
                this.Title = "魔法园丁(人教版)";
                this.Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/Resource/Images/TitleBar/AppIconPEP.ico", UriKind.RelativeOrAbsolute));
            }

            UpdateShowTitleAndIconByPublisherTypeEnum();

            DIYAnalytics dIYAnalytics = new DIYAnalytics();
            dIYAnalytics.GetPhoneHomeLocation();
            BraneTor.UserBehaviourDataCtr.Instence.InitNewData();

            InitLocalMode();
            InnerUpdateTest();
        }
        #endregion Constructors 

        #region Properties

        /// <summary>
        /// Lazily creates the window on first access. Because WPF windows must be created on a UI
        /// thread, that first access must come from the UI thread, and it runs the whole startup
        /// sequence in the constructor.
        /// </summary>
        public static MainWindow instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new MainWindow();
                }

                return s_Instance;
            }
        }

        #endregion Properties 

        #region Methods

        #region Public Methods

        /// <summary>
        /// Appends the element without removing anything, so callers that want to replace the page
        /// call ClearContent first.
        /// </summary>
        public void AddContend(UIElement oElement)
        {
            gViewContent.Children.Add(oElement);
        }

        /// <summary>
        /// Removes the current pages from the host. Before removal, any courseware details page
        /// closes its embedded web page; after removal, a cached courseware tab page that was
        /// showing details is switched back to its list.
        /// </summary>
        public void ClearContent()
        {
            DoBeforeClearContent();

            this.gViewContent.Children.Clear();

            DoAfterClearContent();
        }

        /// <summary>
        /// Opens a courseware details page in place of the current page. m_CurrentView is not
        /// changed here, so DoCoursewareDetailsReturn goes back to the search or scan result stored
        /// earlier.
        /// </summary>
        public void ToCoursewareDetailsView(CoursewareBean oCoursewareBean, string sBookId)
        {
            CoursewareDetailsView oDetailsView = new CoursewareDetailsView(true);
            oDetailsView.BindingData(oCoursewareBean, sBookId);

            ClearContent();

            this.AddContend(oDetailsView);

            MemoryManager.ClearMemory();
        }

        /// <summary>
        /// Does nothing when m_CurrentView was never set, which leaves the details page showing.
        /// </summary>
        public void DoCoursewareDetailsReturn()
        {
            if (m_CurrentView != null)
            {
                ClearContent();

                this.AddContend(m_CurrentView);
            }
        }
        
        /// <summary>
        /// Closes any open scanner and shows the main tab bar before restoring the stored
        /// collection page.
        /// </summary>
        public void DoCollectionDetailReturn()
        {
            IsMianRadioBtn(true);
            ScanningClose();            
            ClearContent();            
            AddContend(m_CurtCollectionView);
        }
        /// <summary>
        /// Restores the stored history page with the history tab bar showing instead of the main
        /// one.
        /// </summary>
        public void DoHistoryDetailReturn()
        {
            IsMianRadioBtn(false);
            ScanningClose();            
            ClearContent();
            AddContend(m_CurtHistoryView);
        }

        /// <summary>
        /// Checking btnCourseware is skipped when it was already the last accepted tab, so the page
        /// is not switched again.
        /// </summary>
        public void CheckCourseware()
        {
            if (m_LastButton == btnCourseware)
            {
                return;
            }

            btnCourseware.IsChecked = true;
        }

        /// <summary>
        /// Toggles between two mutually exclusive bars: true shows the main tab bar, false shows
        /// the history unit bar. In both cases the resources overlay is hidden.
        /// </summary>
        public void IsMianRadioBtn(bool bIsShowMainTitle)
        {        
            IsShowgViewPEPResources(false);
                
            if (bIsShowMainTitle)
            {
                this.gridMainRadioBtn.Visibility = System.Windows.Visibility.Visible;
                this.girdHistoryRadioBtn.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.gridMainRadioBtn.Visibility = System.Windows.Visibility.Collapsed;
                this.girdHistoryRadioBtn.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Reads the maximized state from the title bar's restore button being visible, not from
        /// WindowState, so it follows whatever the title bar shows.
        /// </summary>
        public bool IsWindowMaximized()
        {
            return this.titleBar.btnMaxWindowRecover.Visibility == System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Posted to the dispatcher so it can be called from any thread. The flag is set inside the
        /// posted action, so two calls made before it runs can both be queued, but only the first
        /// one sees a non-minimized state.
        /// </summary>
        public void MinimizeWindowState(bool bUseTimer = true)
        {
            if (!m_MinimizeFlag)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    m_StoredState = this.WindowState;
                    this.WindowState = WindowState.Minimized;
                    m_MinimizeFlag = true;
                }));
            }
        }

        /// <summary>
        /// Posts the page switch to the UI thread. Whatever sBtnName is, the tab bar always ends
        /// with btnWisdomCourse checked and the other four content tabs unchecked.
        /// </summary>
        public void OpenAssignPanelByBtnName(string sBtnName, string sMessageInfo, List<LessonMaterial> oAddList = null)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SwitchPage(sBtnName, sMessageInfo, oAddList);

                if (this.btnCourseware != null)
                {
                    this.btnCourseware.IsChecked = false;
                }

                if (this.btnMicroCourse != null)
                {
                    this.btnMicroCourse.IsChecked = false;
                }

                if (this.btnPPT != null)
                {
                    this.btnPPT.IsChecked = false;
                }

                if (this.btnMyResource != null)
                {
                    this.btnMyResource.IsChecked = false;
                }

                if (this.btnWisdomCourse != null)
                {
                    this.btnWisdomCourse.IsChecked = true;
                }
            }));
        }

        /// <summary>
        /// Acts only if MinimizeWindowState minimized the window and it has not been restored
        /// since. After restoring, the combined-courseware player window is raised when that player
        /// holds the baton.
        /// </summary>
        public void ResumeWindowState()
        {
            if (m_MinimizeFlag)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.WindowState = m_StoredState;

                    if (CombinedwarePlayer.Instance.curOpenWindow != null
                        && ToolDispatcher.instance.batonPlayer == BatonPlayer.CombinedwarePlayer)
                    {
                        CombinedwarePlayer.Instance.curOpenWindow.BringToFront();
                    }
                }));
            }
        }

        /// <summary>
        /// Posted to the dispatcher so background callers can toggle input. The value is assigned
        /// only when it changes.
        /// </summary>
        public void SetHitTestVisible(bool bVisible)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.IsHitTestVisible != bVisible)
                {
                    this.IsHitTestVisible = bVisible;
                }
            }));
        }
        #endregion Public Methods 

        #region Private Methods

        /// <summary>
        /// Any change to a state other than Minimized re-arms MinimizeWindowState by clearing the
        /// flag.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState != WindowState.Minimized)
            {
                m_MinimizeFlag = false;
            }
        }

        private void DoBeforeClearContent()
        {
            if (gViewContent.Children.Count > 0)
            {
                // Closes the web page of every details page before the children are removed, so
                // pages that are dropped from the tree do not keep their web content open.
                for (int i = 0; i < gViewContent.Children.Count; i++)
                {
                    CoursewareDetailsView oDetailsView = gViewContent.Children[i] as CoursewareDetailsView;

                    if (oDetailsView != null)
                    {
                        oDetailsView.DoCloseWebPage();
                    }
                }
            }
        }

        private void DoAfterClearContent()
        {
            // Only the courseware tab is handled: its cached page, if it is in details mode, is
            // reset to the list so that returning to the tab always starts from the list.
            if (m_CurrentButton != null && m_CurrentButton.Name.Equals("btnCourseware"))
            {
                UIElement oElement = null;

                if (m_UIDictionary.ContainsKey(m_CurrentButton.Name))
                {
                    oElement = m_UIDictionary[m_CurrentButton.Name];
                }

                if (oElement != null)
                {
                    MagicTeacher.Views.CoursewareView oCourse = oElement as MagicTeacher.Views.CoursewareView;

                    if (oCourse != null && oCourse.CurIsDetailView())
                    {
                        oCourse.ResumeListView();
                    }
                }
            }
        }

        /// <summary>
        /// Title-bar action wired in DoBookMsgEnd. It hides the material panel, forces
        /// book-selection mode and checks the courseware tab, then opens the book list directly so
        /// the list appears after the check.
        /// </summary>
        private void ClickLog()
        {
            if (MaterialLibraryView.GetInstance() != null)
            {
                MaterialLibraryView.GetInstance().ShowOrHidePanel(false);
            }

            IsMianRadioBtn(true);

            m_IsSelectBookState = true;
            btnCourseware.IsChecked = true;
            GoToSelectBookView();
        }

        /// <summary>
        /// Spins VipBgLight without end. Each cycle is one second from 0 to 360 degrees, and
        /// SpeedRatio 2 halves that, so one full turn takes 0.5 seconds.
        /// </summary>
        private void BeginRotation()
        {
            Storyboard oStoryboard = new Storyboard();
            oStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            oStoryboard.SpeedRatio = 2;

            DoubleAnimation oAnimation = new DoubleAnimation();
            oAnimation.From = 0.0;
            oAnimation.To = 360;
            oAnimation.Duration = new Duration(new TimeSpan(0, 0, 1));
            
            // A fresh RotateTransform is assigned so that the "RenderTransform.Angle" property
            // path has an Angle to animate.
            RotateTransform oWjRT = new RotateTransform();
            VipBgLight.RenderTransform = oWjRT;

            Storyboard.SetTarget(oAnimation, VipBgLight);
            Storyboard.SetTargetProperty(oAnimation, new PropertyPath("RenderTransform.Angle"));

            //将Animation添加到Storyboard
            oStoryboard.Children.Add(oAnimation);

            oStoryboard.Begin(VipBgLight);
        }

        private void btnAcitivityClose_Click(object sender, RoutedEventArgs e)
        {
            ActivityEntranceGrid.Visibility = Visibility.Hidden;
        }

        private void btnAcitivityEntrance_Click(object sender, RoutedEventArgs e)
        {
            // Opens the activity address through the shell, which hands it to the default handler.
            System.Diagnostics.Process.Start(ChangeToServerUrl.GetPEPActivityPath());
        }

        private void btnMyResource_Click(object sender, RoutedEventArgs e)
        {
            MyResourcesMainView.GetInstance().ReturnMyResourceView();
        }

        private void btn_NetWork_Click(object sender, RoutedEventArgs e)
        {
            // Disconnecting from the network tab is handled by logging the user out.
            App.instence.UserQuit();
        }

        /// <summary>
        /// Load-end callback from the collection loader. It is posted to the UI thread, and it only
        /// appends the page because DoBtnCollectionClick already cleared the content.
        /// </summary>
        private void CollectionServerEnd()
        {
            
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                BraneTor.PromptingUser.Instance.Close();

                Views.Collection.CollectionMainView oview = new CollectionMainView();
                m_CurtCollectionView = oview;
                // The collection page's return goes through DoReturn, which needs m_CurrentButton
                // to be set.
                oview.OnClickReturn += new Views.Collection.CollectionMainView.OnReturnHandler(DoReturn);

                IsMianRadioBtn(true);
                this.AddContend(oview);
            }));
        }

        /// <summary>
        /// Replaces the current page with a new scanner and unchecks the current tab. The handlers
        /// are removed and then added again, which keeps exactly one subscription of each.
        /// </summary>
        private void CreatScaning()
        {
            this.ClearContent();
            
            if (null != m_CurrentButton)
            {
                m_CurrentButton.IsChecked = false;
            }
            
            m_ScanningBook = new ScanningBook();
            m_ScanningBook.OnScanningBookClose -= new ScanningBook.ScanningBookClose(this.DoReturn);
            m_ScanningBook.OnScanningBookRes -= new ScanningBook.ScanningBookRes(this.DnScanningBookRes);
            m_ScanningBook.OnScanningBookClose += new ScanningBook.ScanningBookClose(this.DoReturn);
            m_ScanningBook.OnScanningBookRes += new ScanningBook.ScanningBookRes(this.DnScanningBookRes);

            IsMianRadioBtn(true);

            AddContend(m_ScanningBook);
        }

        /// <summary>
        /// Stops detection and drops the scanner reference, so the next scan click creates a new
        /// scanner. Calling it when no scanner is open does nothing.
        /// </summary>
        private void ScanningClose()
        {
            if (m_ScanningBook != null)
            {
                m_ScanningBook.CloseDetect();
                m_ScanningBook = null;
            }
        }

        /// <summary>
        /// Maps each known tab name to its analytics panel type and returns PanelType.Null for
        /// other names. m_CurrentButton must not be null.
        /// </summary>
        private PanelType GetCurrentInterface()
        {
            PanelType oCurrentInter = PanelType.Null;

            switch (m_CurrentButton.Name)
            {
                case "btnCourseware":
                    oCurrentInter = PanelType.PC_AR课件列表;
                    break;
                case "btnMicroCourse":
                    oCurrentInter = PanelType.PC_AR课件列表;
                    break;
                case "btnPPT":
                    oCurrentInter = PanelType.PC_AR课件列表;
                    break;
                case "btnMyResource":
                    oCurrentInter = PanelType.PC_AR课件列表;
                    break;
                case "btnWisdomCourse":
                    oCurrentInter = PanelType.PC_AR课件列表;
                    break;
            }

            return oCurrentInter;
        }

        /// <summary>
        /// Creates a new book list for the current tab on every call. The list's book click goes to
        /// DoClickBook, and the instance is kept so that DoReturn can show it again.
        /// </summary>
        private void GoToSelectBookView()
        {
            m_SelectBookView = new SelectBookView();
            m_SelectBookView.InitData(m_CurrentButton.Name);
            m_SelectBookView.ClickBook += new ClickBookDelegate(DoClickBook); 

            ClearContent();

            this.AddContend(m_SelectBookView);
        }

        /// <summary>
        /// Load-end callback from the history loader, posted to the UI thread. It wires the history
        /// tab bar so that choosing a unit scrolls the new page to that unit, and so that its
        /// return goes through OnHistoryReturn.
        /// </summary>
        private void HistoryServerEnd()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                BraneTor.PromptingUser.Instance.Close();

                HistoryMainView oHistoryView = new HistoryMainView();

                oHisRadioBtn.m_HistoryView = oHistoryView;
                oHisRadioBtn.OnReturn = new DoHistoryReturn(OnHistoryReturn);
                oHisRadioBtn.OnHistoryCheck = new DoCheckBtn((object s) =>
                {
                    string sUnitName = s as string;
                    oHistoryView.ScrollToUnitLabel(sUnitName);
                });

                m_CurtHistoryView = oHistoryView;

                IsMianRadioBtn(false);
                this.AddContend(oHistoryView);
            }));
        }

        /// <summary>
        /// In test builds that have an update client, it subscribes to update failure and then
        /// sends the post-login update request.
        /// </summary>
        private void InnerUpdateTest()
        {
            if (ChangeToServerUrl.isTestVerson && null != BraneTor.StartNetworkingSorting.Instance.updateToServer)
            {
                BraneTor.StartNetworkingSorting.Instance.updateToServer.OnUpdateFailed += ShowUpdateFailed;
                BraneTor.StartNetworkingSorting.Instance.updateToServer.SendUpdateAfterLogin();
            }
        }

        /// <summary>
        /// Opens the update progress window centred on the main window; it is posted so it can be
        /// called off the UI thread.
        /// </summary>
        public void ShowUpdateWindow(string sMsg)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                WindowUpdateProgress oWindow = new WindowUpdateProgress();
                oWindow.Owner = this;
                oWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                oWindow.ShowWindow();
            }));
        }

        /// <summary>
        /// Replaces the title by publisher type. The AldaDexTORRAVIO case keeps whatever icon was
        /// set before, and types without a case keep the constructor's title.
        /// </summary>
        private void UpdateShowTitleAndIconByPublisherTypeEnum()
        {
            PublisherTypeEnum type = ChangeToServerUrl.PublisherType;
            switch (type)
            {
                case PublisherTypeEnum.PEP:
                    this.Title = "魔法园丁(人教版)";
                    this.Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/Resource/Images/TitleBar/AppIconPEP.ico", UriKind.RelativeOrAbsolute));
                    break;
                case PublisherTypeEnum.AldaDexTORRAVIO:
                    this.Title = "魔法园丁-AR魔法数学(北师大)";
                    break;
                case PublisherTypeEnum.AldaDexPEP:
                    this.Title = "魔法园丁-AR魔法数学(人教版)";
                    this.Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/Resource/Images/TitleBar/AppIconPEP.ico", UriKind.RelativeOrAbsolute));
                    break;
            }
        }

        /// <summary>
        /// Local mode hides entries that need the network, shows the no-network prompt and forces
        /// the PPT tab visible. Online mode only hides that prompt.
        /// </summary>
        private void InitLocalMode()
        {
            stpNoNetWorkPrompt.Visibility = Visibility.Collapsed;

            if (BraneTor.StartNetworkingSorting.Instance.isLocalMode)
            {
                btnPEP.Visibility = Visibility.Collapsed;
                btnMyResource.Visibility = Visibility.Collapsed;
                btnWisdomCourse.Visibility = Visibility.Collapsed;
                stpNoNetWorkPrompt.Visibility = Visibility.Visible;
                titleBar.stpFuctionGroup.Visibility = Visibility.Hidden;
                materialLibrasy.Visibility = Visibility.Collapsed;
                btnMicroCourse.Visibility = Visibility.Collapsed;
                btnPPT.Visibility = Visibility.Visible;
                ActivityEntranceGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The loading prompt shown here stays until DoBookMsgEnd closes it. DoBookMsgEnd posts its
        /// work through the dispatcher and the constructor runs on the UI thread, so that work
        /// cannot run before m_UIDictionary below exists, even though the courseware request starts
        /// first.
        /// </summary>
        private void Init()
        {
            this.titleBar.InitUserInfo();
            this.materialLibrasy.Init();

            JudgeIsGoToSelectBookView();

            MessageCenter.GetInstance().OnMessgeAllRead +=new MessageCenterDelegate(DoMessageAllRead);
            this.titleBar.imgNewMessage.Visibility = InformationManager.HasUnreadMsg() ? Visibility.Visible : Visibility.Hidden;

            BraneTor.GetCoursewareToServer.Instance.OnBookMsgWaitingRes += new GetCoursewareToServer.BookMsgWaiting(DoBookMsgEnd);

            BraneTor.PromptingUser.Instance.ShowImageCirle("加载中", 6);

            // In local mode the courseware request is started from Window_ContentRendered instead.
            if (!BraneTor.StartNetworkingSorting.Instance.isLocalMode)
            {
                BraneTor.GetCoursewareToServer.Instance.Start();
            }

            m_UIDictionary = new Dictionary<string, UIElement>();
            
            titleBar.OnPersonCenterClick += new TitleBarDelegate(DoPersonCenterClick);
            titleBar.OnBtnScanClick += new TitleBarDelegate(DoBtnScanClick);
            titleBar.OnBtnSetingClick += new TitleBarDelegate(DoBtnSetClick);
            titleBar.OnBtnSearchClick += new TitleBarHandler(DoBtnSearchClick);
            titleBar.OnBtnCollectionClick += new TitleBarDelegate(DoBtnCollectionClick);
            titleBar.OnBtnHistoryClick += new TitleBarDelegate(DoBtnHistoryOnClick);

            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_教材列表,"","");

            // Reads the activity permission once at startup; a later change in the user info does
            // not update the entrance.
            m_IsNeedShowActivity = UserMsgToServer.Instance.userInfoToServer.m_IsCanHavePEPActivity;
            ActivityEntranceGrid.Visibility = m_IsNeedShowActivity ? Visibility.Visible : Visibility.Hidden;

        }

        /// <summary>
        /// Book-selection mode is always switched on at startup. The second flag is set only when a
        /// courseware book ID was saved earlier, which unlocks the tabs that do not need a book.
        /// </summary>
        private void JudgeIsGoToSelectBookView()
        {
            string sBookId = UserRecordBeans.instance.GetBookID(UserRecordBeans.CoursewareType);

            if (!String.IsNullOrEmpty(sBookId))
            {
                m_IsSelectBookState2 = true ;
            }

            m_IsSelectBookState = true;
        }

        /// <summary>
        /// Courseware-list completion callback, posted to the UI thread. It marks the list as
        /// loaded, lifts the input block set in Window_ContentRendered, closes the loading prompt,
        /// checks the courseware tab, tells the networking sorter the courseware message is over,
        /// and then starts the VIP query.
        /// </summary>
        private void DoBookMsgEnd()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_CourewareEvent = true;

                BraneTor.PromptingUser.Instance.OpenWindowHit(true);
                BraneTor.PromptingUser.Instance.Close();
                
                LogHelper.Log("出来吧课件！");

                // The bee button is wired only from this point on, so it does nothing before the
                // courseware list has arrived.
                titleBar.OnBtnBeeClick = ClickLog;

                btnCourseware.IsChecked = true;

                BraneTor.StartNetworkingSorting.Instance.CoursewareMsgOver();

                SetHitTestVisible(true);

                JudgeUserGetVIP();
            }));
        }

        
        /// <summary>
        /// Clears the page and unchecks the current tab, then shows a prompt while the collection
        /// loads. CollectionServerEnd builds the page when the loader reports it has finished.
        /// </summary>
        private void DoBtnCollectionClick()
        {
            ScanningClose();

            if (MaterialLibraryView.GetInstance() != null)
            {
                MaterialLibraryView.GetInstance().ShowOrHidePanel(false);
            }

            this.ClearContent();
            
            if (null != m_CurrentButton)
            {
                m_CurrentButton.IsChecked = false;
            }
            
            BraneTor.PromptingUser.Instance.ShowImageCirle("收藏", 3);

            // The callback is assigned rather than added, so it replaces whatever handler the
            // loader had before.
            BraneTor.GetCollectionToServer.Instance.OnLoadEnd = CollectionServerEnd;
            BraneTor.GetCollectionToServer.Instance.GetInformation(); 
        }

        /// <summary>
        /// Same flow as the collection button, using the history loader and HistoryServerEnd.
        /// </summary>
        private void DoBtnHistoryOnClick()
        {
            ScanningClose();

            if (MaterialLibraryView.GetInstance() != null)
            {
                MaterialLibraryView.GetInstance().ShowOrHidePanel(false);
            }
            this.ClearContent();

            if (null != m_CurrentButton)
            {
                m_CurrentButton.IsChecked = false;
            }

            BraneTor.PromptingUser.Instance.ShowImageCirle("历史记录", 3);
           
            BraneTor.GetHistroyToServer.Instance.OnLoadEnd = HistoryServerEnd;
            BraneTor.GetHistroyToServer.Instance.GetInformation();
        }

        /// <summary>
        /// The handler is removed before it is added so that repeated searches keep one
        /// subscription. An empty query sends nothing but is still logged as a search click.
        /// </summary>
        private void DoBtnSearchClick(string sContent)
        {
            ScanningClose();
            IsMianRadioBtn(true);
            SearchToServer.getInstence.OnSearchRes -= DoOnSearchRes;             
            SearchToServer.getInstence.OnSearchRes += DoOnSearchRes;
            if (!String.IsNullOrEmpty(sContent))
            {
                SearchToServer.getInstence.SearchToServerPost(sContent);
            }
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_搜索按钮");
        }

        /// <summary>
        /// Search result callback, posted to the UI thread. The result page becomes m_CurrentView,
        /// so returning from a details page opened there comes back to the results.
        /// </summary>
        private void DoOnSearchRes(string sContent)//搜索结果返回
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ClearContent();
                if (null != m_CurrentButton)
                {
                    m_CurrentButton.IsChecked = false;
                }
                SearchResult oSearchResult = new SearchResult(gViewContent);
                oSearchResult.BindingData(sContent);
                m_CurrentView = oSearchResult;
                oSearchResult.OnReturnClick += new SearchResult.SearchResultDelegate(DoReturn);
                this.AddContend(oSearchResult);
            }));
        }

        /// <summary>
        /// Opens settings in place of the current page; its return goes through DoReturn.
        /// </summary>
        private void DoBtnSetClick()
        {
            ScanningClose();
            this.ClearContent();

            if (null != m_CurrentButton)
            {
                m_CurrentButton.IsChecked = false;
            }
            
            SettingView oSettingView = new SettingView();
            oSettingView.OnSettingViewReturn += new SettingView.SettingViewReturn(DoReturn);

            IsMianRadioBtn(true);

            this.AddContend(oSettingView);
        }

        /// <summary>
        /// Ignored while a scanner is already open.
        /// </summary>
        private void DoBtnScanClick()
        {
            if (m_ScanningBook == null)
            {
                CreatScaning();
            }
        }

        /// <summary>
        /// Opens the personal centre in place of the current page; its return goes through
        /// DoReturn.
        /// </summary>
        private void DoPersonCenterClick()
        {
            ScanningClose();
            this.ClearContent();

            if (null != m_CurrentButton)
            {
                m_CurrentButton.IsChecked = false;
            }

            Views.Other.PersonalCenter.PersonalCenter oPersonalCenter = new Views.Other.PersonalCenter.PersonalCenter();
            oPersonalCenter.OnReturnClick += new PersonalCenterDelegate(DoReturn);

            IsMianRadioBtn(true);

            this.AddContend(oPersonalCenter);
        }

        /// <summary>
        /// Shared return path for several pages. It shows the stored book list only when the saved
        /// courseware book ID is exactly an empty string, then re-checks the current tab.
        /// m_CurrentButton must not be null.
        /// </summary>
        private void DoReturn()
        {
            ScanningClose();

            string sBookId = UserRecordBeans.instance.GetBookID(UserRecordBeans.CoursewareType);

            if (sBookId == "")
            {
                ClearContent();
                this.AddContend(m_SelectBookView);
            }

            m_CurrentButton.IsChecked = true;
        }

        private void DoMessageAllRead()
        {
            titleBar.imgNewMessage.Visibility = Visibility.Hidden;
        }

        private void DoReScanningResult()
        {
            CreatScaning();
        }

        /// <summary>
        /// Scan result callback: it closes the scanner and shows the result page, stored as
        /// m_CurrentView. A re-scan request from that page builds a new scanner.
        /// </summary>
        private void DnScanningBookRes(int nType, BookInfo oBookInfo, List<CoursewareBean> arrSubBookInfo)
        {
            this.ScanningClose();
            this.ClearContent();
            
            ScanningResult oView = new ScanningResult();
            m_CurrentView = oView;
            oView.ScanningBookRes(nType, oBookInfo, arrSubBookInfo);
            oView.OnReScanningResult += new ScanningResult.ScanningResultDelegate(this.DoReScanningResult);

            this.AddContend(oView);
        }

        private void IsShowgViewPEPResources(bool bIsShow)
        {
            if (bIsShow)
            {
                gViewPEPResources.Visibility = Visibility.Visible;
            }
            else
            {
                gViewPEPResources.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returning from history restores the main tab bar before the shared return path runs.
        /// </summary>
        private void OnHistoryReturn()
        {
            IsMianRadioBtn(true);
            DoReturn();
        }

        /// <summary>
        /// First pass: btnPEP is collapsed in both branches, and btnMicroCourse is hidden for
        /// non-TORRAVIO builds. The type switch below then overrides by publisher type. For
        /// example, AldaDexTORRAVIO shows the micro-course and PPT tabs, PEP and AldaDexPEP hide
        /// micro-course and leave PPT unchanged, and other types keep the first-pass result.
        /// </summary>
        private void PublisherVersionInit()
        {
            if (!ChangeToServerUrl.isTorravioPublisher)
            {
                btnMicroCourse.Visibility = Visibility.Collapsed;
                btnPEP.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnPEP.Visibility = Visibility.Collapsed;
            }


            PublisherTypeEnum type = ChangeToServerUrl.PublisherType;
            switch (type)
            {
                case PublisherTypeEnum.AldaDexTORRAVIO:
                    btnMicroCourse.Visibility = Visibility.Visible;
                    btnPPT.Visibility = Visibility.Visible;
                    break;
                case PublisherTypeEnum.AldaDexPEP:
                    btnMicroCourse.Visibility = Visibility.Collapsed;
                    break;
                case PublisherTypeEnum.TORRAVIO:
                    btnMicroCourse.Visibility = Visibility.Visible;
                    btnPPT.Visibility = Visibility.Visible;
                    break;
                case PublisherTypeEnum.PEP:
                    btnMicroCourse.Visibility = Visibility.Collapsed;
                    break;
                default:
                   
                    break;
            }
        }
                                       
        /// <summary>
        /// Passes the chosen book to the grade widget of the courseware, micro-course or PPT page.
        /// Other tab names, or an element of a different type, are ignored.
        /// </summary>
        private void SetUIElementBookID(UIElement oUIElement, string sBtnName)
        {
            MagicTeacher.Views.CoursewareView oCourse;
            MicrolectureMainView oMicro;
            PPTMainView oPPT;
            switch (sBtnName)
            {
                case "btnCourseware":
                    oCourse = oUIElement as MagicTeacher.Views.CoursewareView;

                    if (oCourse != null)
                    {
                        oCourse.wdgBookUnit.InitGrade(m_CurrentBookId);
                    }
                    break;
                case "btnMicroCourse":
                    oMicro = oUIElement as MicrolectureMainView;

                    if (oMicro != null)
                    {
                        oMicro.wdgBookUnit.InitGrade(m_CurrentBookId);
                    }
                    break;
                case "btnPPT":
                    oPPT = oUIElement as PPTMainView;

                    if (oPPT != null)
                    {
                        oPPT.wdgBookUnit.InitGrade(m_CurrentBookId);
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Not posted to the dispatcher, so it must be called on the UI thread, as it is from
        /// Window_ContentRendered and the update failure event.
        /// </summary>
        private void ShowUpdateFailed()
        {
            WindowPromptDialog oWindow = new WindowPromptDialog();
            oWindow.Owner = this;
            oWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            oWindow.SetText(string.Empty, 1);
        }

        /// <summary>
        /// Posted to the UI thread; the dialog receives the caller's button callback.
        /// </summary>
        public void ShowGetPPTLost(WindowPromptDialog.ClickBtn oClickBtn)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                WindowPromptDialog oWindow = new WindowPromptDialog();
                oWindow.Owner = this;
                oWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                oWindow.OpenGetPPTLost(oClickBtn);
            }));
        }

        /// <summary>
        /// A DispatcherTimer of 1000 ms releases the lock. For example, a second call 300 ms after
        /// the first returns at once, while a call after 1.2 s shows a new dialog.
        /// </summary>
        public void ShowOpenPPTPrompt()
        {
            if (m_OpenPPTLock)
            {
                return;
            }

            DispatcherTimer oTimer = new DispatcherTimer();
            oTimer.Interval = new TimeSpan(0,0,0,0,1000);
            oTimer.Tick += (s, e1) =>
            {
                m_OpenPPTLock = false;
                oTimer.IsEnabled = false;
            };
            oTimer.IsEnabled = true;
            m_OpenPPTLock = true;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_OpenPPTLock = true;

                WindowPromptDialog oWindow = new WindowPromptDialog();
                oWindow.Owner = MainWindow.instance;
                oWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                oWindow.ShowText();

            }));
        }

        /// <summary>
        /// Gets the cached page for the tab or builds and caches it. The material panel is shown
        /// only for btnWisdomCourse. An unknown name yields null, and the current page then stays.
        /// User state, new messages and memory cleanup run on every call, even when no page
        /// changed.
        /// </summary>
        private void SwitchPage(string sBtnName, string sMessageInfo = "", List<LessonMaterial> oAddList = null)
        {
            ScanningClose();

            UIElement oElement = null;

            if (m_UIDictionary.ContainsKey(sBtnName))
            {
                oElement = m_UIDictionary[sBtnName];
            }
            else
            {
                oElement = CreateUIElement(sBtnName, sMessageInfo, oAddList);
                m_UIDictionary.Add(sBtnName, oElement);
            }

            if (sBtnName.Equals("btnWisdomCourse"))
            {
                if (MaterialLibraryView.GetInstance() != null)
                {
                    MaterialLibraryView.GetInstance().ShowOrHidePanel(true);
                }
            }
            else
            {
                if (MaterialLibraryView.GetInstance() != null)
                {
                    MaterialLibraryView.GetInstance().ShowOrHidePanel(false);
                }
            }

            if (oElement != null)
            {
                this.ClearContent();
                AddContend(oElement);
                
                // While a book is being chosen, the cached page also receives the new book,
                // because a cached page does not get it from DoSetBookAndUnit again.
                if (m_IsSelectBookState)
                {
                    SetUIElementBookID(oElement, sBtnName);
                }
            }

            ClientToServer.Instance.GetUserStatePost();
            MessageCenter.GetInstance().GetNewMessage();     
            MemoryManager.ClearMemory();
        }

        /// <summary>
        /// Normally uses the book and unit saved for the page type. While a book is being chosen,
        /// it uses m_CurrentBookId and an empty unit instead, so the new book opens without a stale
        /// unit.
        /// </summary>
        public void DoSetBookAndUnit(string sTypeName, MagicTeacher.Src.Utils.Interfaces.IViewProvider oProvider)
        {
            string sBookId = string.Empty;
            string sUnitId = string.Empty;

            sBookId = UserRecordBeans.instance.GetBookID(sTypeName);
            sUnitId = UserRecordBeans.instance.GetUnitID(sTypeName);

            if (m_IsSelectBookState)
            {
                sBookId = m_CurrentBookId;
                sUnitId = "";
            }

            oProvider.SetBook(sBookId);
            oProvider.SetUnit(sUnitId);
        }

        /// <summary>
        /// Builds the page for a tab name and returns null for unknown names. The courseware,
        /// micro-course and PPT pages receive their book and unit before GetUI is called.
        /// </summary>
        private UIElement CreateUIElement(string sBtnName, string sMessageInfo = "", List<LessonMaterial> oAddList = null)
        {
            ScanningClose();

            UIElement element = null;

            IViewProvider oProvider = null;

            switch (sBtnName)
            {
                case "btnCourseware":
                    oProvider = new CoursewareView();
                    DoSetBookAndUnit(UserRecordBeans.CoursewareType,oProvider);
                    element = oProvider.GetUI();
                    break;
                case "btnMicroCourse":
                    
                    oProvider = new MicrolectureMainView();
                    DoSetBookAndUnit(UserRecordBeans.MicroCourseType,oProvider);
                    element = oProvider.GetUI();
                    break;
                case "btnPPT":
                    oProvider = new PPTMainView();
                    DoSetBookAndUnit(UserRecordBeans.PPTType,oProvider);
                    element = oProvider.GetUI();
                    break;
                case "btnMyResource":
                    element = new MyResourcesMainView();
                    break;
                case "btnWisdomCourse":
                    // A non-empty sMessageInfo opens the combination editor as a new courseware
                    // with the add panel open. The default "" takes the else branch, which opens
                    // the finished-courseware view. The page is cached afterwards, so this choice
                    // is made only the first time the tab is built.
                    if (!String.IsNullOrEmpty(sMessageInfo) || sMessageInfo.Equals("OpenCombinationCoursewarePanel"))
                    {
                        oProvider = new CoursewareCombination(CoursewareCombination.EditCombinedCoursewareState.NewCreateCourseware);
                        CoursewareCombination oView = (CoursewareCombination)oProvider;
                        oView.UpdateCombinationPanel(true, false, null);//打开组合课件面板

                        if (oAddList != null)
                        {
                            // An empty list only shows a prompt, while a null list skips adding
                            // altogether.
                            if (oAddList.Count == 0)
                            {
                                BraneTor.PromptingUser.Instance.ShowImageLine("请选择想要添加的资源！", 3);
                            }
                            else
                            {
                                if (oAddList.Count > 0)
                                {
                                    List<LessonMaterial> oArrRightList = new List<LessonMaterial>();
                                    string sRightInfo = "";
                                    // When the add is not fully accepted, sRightInfo holds the
                                    // message that is shown to the user.
                                    bool bRight = oView.AddLessonMaterialList(oAddList, out oArrRightList, out sRightInfo);
                                    if (!bRight)
                                    {
                                        BraneTor.PromptingUser.Instance.ShowImageLine(sRightInfo, 3);
                                    }
                                    // Materials that AddLessonMaterialList accepted are removed
                                    // from the warehouse; the rejected ones (oArrRightList) stay
                                    // stored.
                                    for (int i = 0; i < oAddList.Count; i++)
                                    {
                                        if (!oArrRightList.Contains(oAddList[i]))
                                        {
                                            LessonMaterialWarehouse.GetInstance().Delete(oAddList[i]);  //已加入组合的资料删除
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        oProvider = new CoursewareCombination(CoursewareCombination.EditCombinedCoursewareState.WatchHadDoneCourseware);
                    }

                    element = oProvider.GetUI();
                   
                    break;
            }

            return element;
        }

        /// <summary>
        /// Looks up a non-public instance field by name, ignoring case, and reads it from this
        /// window. Fields generated for x:Name elements are internal, so they are found this way. A
        /// missing field or a failed cast returns default(T).
        /// </summary>
        private T GetControlObject<T>(string controlName)
        {
            try
            {
                Type oType = this.GetType();
                FieldInfo oField = oType.GetField(controlName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.NonPublic);

                if (oField != null)
                {
                    T oControl = (T)oField.GetValue(this);
                    return oControl;
                }

                return default(T);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// base.OnClosing raises the Closing event, so any Closing handlers run before the uploads
        /// below. Collection and history are uploaded only when online, and temporary files are
        /// moved in every mode.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            BraneTor.PromptingUser.Instance.SetCurWindow();

            if (!BraneTor.StartNetworkingSorting.Instance.isLocalMode)
            {
                BraneTor.AddCollectionToServer.Instance.AddCollectionInfoToServer();
                BraneTor.AddHistoryToServer.Instance.AddHistoryInfoToServer();
            }

            TempManager.Instance.MoveAllTemp();
        }

        /// <summary>
        /// Saves the user record and messages to local storage while the window closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UserRecordBeans.instance.Save2File();
            InformationManager.SaveMsg();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            Console.WriteLine(string.Format("###Main_Deactivated:{0}", DateTime.Now));
        }

        /// <summary>
        /// Deletes the persistent temp folder on load, before the add-material animation is given
        /// its canvas and target images.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
            string tempPath = BraneTor.EnvironmentPath.persistentTempPath;
            FileHelper.DeleteDir(tempPath);

            AddLessonMaterailAni.Instance.InitData(this.cavAnimation, materialLibrasy.imgFolder, imgAddLes, null, null, null);
        }

        /// <summary>
        /// Posted to the UI thread: it applies the fetched user info, then refreshes the title
        /// bar's user display.
        /// </summary>
        private void GetUserInfoRes()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UserMsgToServer.Instance.userInfoToServer.SetUserInfo();
                MagicTeacher.Views.TitleBar.mInstance.SetUserMsg();
            }));
        }
        
        #endregion Private Methods 

        #region PEP Activiity

        /// <summary>
        /// Raw body of the last activity response. It is reset to empty at the start of every post
        /// made while online.
        /// </summary>
        public string result { get; private set; }

        #region Judge User Is Get Vip

        /// <summary>
        /// Must run after login, because it sends the user's app ID. The response is handled inside
        /// HttpPost, which may show the award panel.
        /// </summary>
        public void JudgeUserGetVIP()
        {
            m_Url = ChangeToServerUrl.GetPEPActivityVIPInfo();
            JsonData jd = new JsonData();
            jd["type"] = "getActivityUsersVip";
            jd["userId"] = UserMsgToServer.Instance.userInfo.appUserID;
            m_ParamData = jd.ToJson().ToString();
            HttpPost();
        }

        /// <summary>
        /// Acknowledges the award only when a VIP type was received. A successful response clears
        /// the ID, so hiding the award again sends nothing more.
        /// </summary>
        private void MessageNetWorkUserHadGetVIP()
        {
            if (string.IsNullOrEmpty(sGetActivityVipId))
            {
                return;
            }

            m_Url = ChangeToServerUrl.SetPEPActivityVIPTips(); ;
            JsonData jd = new JsonData();
            jd["type"] = "setActivityUsersVip";
            jd["userId"] = UserMsgToServer.Instance.userInfo.appUserID;
            jd["vipType"] = sGetActivityVipId;
            m_ParamData = jd.ToJson().ToString();
            HttpPost();
        }

        #endregion

        /// <summary>
        /// Sends m_ParamData to m_Url as a synchronous JSON POST on the calling thread and
        /// dispatches on the response's "type" field. Any network or parse error is logged and
        /// leaves sGetActivityVipId unchanged. In local mode nothing is sent and result keeps its
        /// previous value.
        /// </summary>
        private void HttpPost()
        {
            if (BraneTor.StartNetworkingSorting.Instance.isLocalMode)
            {
                return;
            }

            result = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_Url);
                request.Method = "POST";
                request.ContentType = "application/json";
                // Content-Length is the UTF-8 byte count, not the character count, which matches
                // the UTF-8 output of StreamWriter's default encoding; a two-byte character such
                // as "é" counts as 2.
                request.ContentLength = Encoding.UTF8.GetByteCount(m_ParamData);

                using (Stream stream = request.GetRequestStream())
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(m_ParamData);
                    }
                }

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        result = reader.ReadToEnd();
                        Console.WriteLine("!!!!!!!!pep activity result=" + result);
                        JsonData jd = (JsonData)JsonMapper.ToObject(result);

                        if (jd["type"].ToString() == "getActivityUsersVip")
                        {
                            string istips = jd["data"]["isTips"].ToString();

                            // The VIP type is stored even when isTips is not "1", so a later hide
                            // of the award can still acknowledge it.
                            sGetActivityVipId = jd["data"]["vipType"].ToString();
                            if (istips == "1")
                            {
                                string sAwardDay = "";

                                // vipType "1" shows the 7-day award panel and "2" shows the
                                // 120-day one; any other value shows nothing.
                                if (sGetActivityVipId == "1")
                                {
                                    sAwardDay = "7";
                                    ShowOrHideVIPAward(true, sAwardDay);
                                }
                                else if (sGetActivityVipId == "2")
                                {
                                    sAwardDay = "120";
                                    ShowOrHideVIPAward(true, sAwardDay);
                                }
                            }
                        }
                        else if (jd["type"].ToString() == "setActivityUsersVip")
                        {
                            sGetActivityVipId = "";
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                LogHelper.Log(ex.Message);
            }

        }


        #endregion

        #region PEP Activiity Loading

        /// <summary>
        /// Second step of the 7-day award: the offer panel is swapped for its claim panel.
        /// </summary>
        private void send7VIP_Click(object sender, RoutedEventArgs e)
        {
            Send7VipGridBg.Visibility = System.Windows.Visibility.Hidden;
            GET7VipGridBg.Visibility = System.Windows.Visibility.Visible;

            Send120VipGridBg.Visibility = System.Windows.Visibility.Hidden;
            GET120VipGridBg.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Claiming closes the award, which also sends the acknowledgement through
        /// ShowOrHideVIPAward.
        /// </summary>
        private void get7VIP_Click(object sender, RoutedEventArgs e)
        {
           
            ShowOrHideVIPAward(false);
        }

        /// <summary>
        /// Second step of the 120-day award: the offer panel is swapped for its claim panel.
        /// </summary>
        private void send120VIP_Click(object sender, RoutedEventArgs e)
        {
            Send7VipGridBg.Visibility = System.Windows.Visibility.Hidden;
            GET7VipGridBg.Visibility = System.Windows.Visibility.Hidden;

            Send120VipGridBg.Visibility = System.Windows.Visibility.Hidden;
            GET120VipGridBg.Visibility = System.Windows.Visibility.Visible;
        }

        private void get120VIP_Click(object sender, RoutedEventArgs e)
        {
            
            ShowOrHideVIPAward(false);
        }

        /// <summary>
        /// Showing with "7" or "120" displays that award's offer panel and hides the activity
        /// entrance. Any other day value shows only the outer grid. Hiding closes all four panels
        /// and sends the acknowledgement; it does not bring the entrance back.
        /// </summary>
        private void ShowOrHideVIPAward(bool bIsShow, string sAwardDay = "")
        {
            ShowActivityAwardGrid.Visibility = bIsShow ? Visibility.Visible : Visibility.Hidden;

            if (bIsShow)
            {
                if (sAwardDay == "7")
                {
                    Send7VipGridBg.Visibility = System.Windows.Visibility.Visible;
                    GET7VipGridBg.Visibility = System.Windows.Visibility.Hidden;

                    Send120VipGridBg.Visibility = System.Windows.Visibility.Hidden;
                    GET120VipGridBg.Visibility = System.Windows.Visibility.Hidden;

                    ActivityEntranceGrid.Visibility = Visibility.Hidden;
                }
                else if (sAwardDay == "120")
                {
                    Send7VipGridBg.Visibility = System.Windows.Visibility.Hidden;
                    GET7VipGridBg.Visibility = System.Windows.Visibility.Hidden;

                    Send120VipGridBg.Visibility = System.Windows.Visibility.Visible;
                    GET120VipGridBg.Visibility = System.Windows.Visibility.Hidden;

                    ActivityEntranceGrid.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                Send7VipGridBg.Visibility = System.Windows.Visibility.Hidden;
                GET7VipGridBg.Visibility = System.Windows.Visibility.Hidden;

                Send120VipGridBg.Visibility = System.Windows.Visibility.Hidden;
                GET120VipGridBg.Visibility = System.Windows.Visibility.Hidden;

                MessageNetWorkUserHadGetVIP();
            }
        }

        #endregion

        /// <summary>
        /// If the courseware list has not arrived yet, input is blocked and a loading prompt is
        /// shown until DoBookMsgEnd lifts both. An update failure recorded during startup is
        /// reported here, and local mode starts its courseware load here. When the web load has no
        /// data, a message is sent to the platform.
        /// </summary>
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            BraneTor.PromptingUser.Instance.SetCurWindow(this);

            if (!m_CourewareEvent)
            {
                this.SetHitTestVisible(false);
                BraneTor.PromptingUser.Instance.OpenWindowHit(false);
                BraneTor.PromptingUser.Instance.ShowImageCirle("加载中", 3);
            }

            if (null != BraneTor.StartNetworkingSorting.Instance.updateToServer
                    && BraneTor.StartNetworkingSorting.Instance.updateToServer.isUpdateFailed)
            {
                this.ShowUpdateFailed();
            }

            if (BraneTor.StartNetworkingSorting.Instance.isLocalMode)
            {
                BraneTor.GetCoursewareToServer.Instance.Start();
            }

            if (!BraneTor.WebLoadCtr.hasData)
            {
                BraneTor.UserMsgToPaltform msgpaltform = new BraneTor.UserMsgToPaltform();
                msgpaltform.SendMsgToPaltform();
            }
        }

        /// <summary>
        /// Restores the window when this class minimized it and the tool dispatcher allows it. A
        /// pending refresh2Desktop request brings back whichever player holds the baton: a
        /// combined-courseware window is raised, the PPT player gets its paint menu, and the course
        /// player resumes its courseware unless it is in full-screen mode, where its sub-windows
        /// are resumed instead.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (MaterialLibraryView.GetInstance() != null)
            {
                MaterialLibraryView.GetInstance().PopGarbage_Activated(true);
            }

            if (m_MinimizeFlag && ToolDispatcher.instance.ShouldResumeWindowState())
            {
                ResumeWindowState();
            }

            if (refresh2Desktop)
            {
                try
                {
                    if (CombinedwarePlayer.Instance.curOpenWindow != null && ToolDispatcher.instance.batonPlayer == BatonPlayer.CombinedwarePlayer)
                    {
                        CombinedwarePlayer.Instance.curOpenWindow.BringToFront();
                    }

                    if (ToolDispatcher.instance.batonPlayer == BatonPlayer.PPTPlayer)
                    {
                        ToolDispatcher.instance.ResumePaintMenu();
                    }

                    if (ToolDispatcher.instance.batonPlayer == BatonPlayer.CoursePlayer)
                    {
                        if (ToolDispatcher.instance.subToolMode != ToolScreenMode.FullScreenMode)
                        {
                            BraneTor.PlayCourseware.Instance.ResumeCurCourseware();
                        }
                        else
                        {
                            ToolDispatcher.instance.ResumeSubWindows();
                        }
                    }
                }
                finally { refresh2Desktop = false; }
            }
        }

        /// <summary>
        /// Tells the material library that the main window lost focus, mirroring the activated call
        /// above.
        /// </summary>
        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            if (MaterialLibraryView.GetInstance() != null)
            {
                MaterialLibraryView.GetInstance().PopGarbage_Activated(false);
            }
        }

        /// <summary>
        /// Runs when a tab button becomes checked. A combined-courseware click while its list is
        /// still updating is refused and the previous tab is re-checked. In book-selection mode,
        /// tabs that need a book open the book list, and the two tabs that do not need one open
        /// only when a book was saved before. Otherwise the page switches directly.
        /// </summary>
        private void TableButton_Checked(object sender, RoutedEventArgs e)
        {
            IsShowgViewPEPResources(false);

            ScanningClose();
            m_CurrentButton = (TableButton)sender;

            string sBtnName = m_CurrentButton.Name;//记住当前按下的按钮
            if (sBtnName.Equals("btnWisdomCourse") == true
                            && CombinedWareToServer.GetInstance() != null//可能存在没有组合课件Get的请求
                            && CombinedWareToServer.GetInstance().isUpdateEnd == false)
            {
                // m_LastButton is not updated on this refusal, so it still names the tab that was
                // accepted last.
                if (null != m_LastButton)
                {
                    m_LastButton.IsChecked = true;
                }
                BraneTor.PromptingUser.Instance.ShowImageLine("智汇备课列表更新中，请耐心等待哦~", 3);
                return;
            }

            // Example: on a first login with no saved book, clicking btnMyResource shows a prompt
            // and re-checks the last tab. With a saved book, it clears book-selection mode and
            // opens the page.
            if (m_IsSelectBookState == true)//是一账号下第一次登陆，判断是不是需求选教材界面
            {
                if (m_CurrentButton == btnMyResource || m_CurrentButton == btnWisdomCourse)
                {
                    if (m_IsSelectBookState2)
                    {
                        m_IsSelectBookState = false;
                        SwitchPage(sBtnName);
                    }
                    else
                    {
                        BraneTor.PromptingUser.Instance.ShowImageLine("请您先选择教材哦~", 3);
                        m_LastButton.IsChecked = true;
                    }
                }
                else
                {
                    GoToSelectBookView();
                }
            }
            else
            {
                SwitchPage(sBtnName);
            }

            // Still in book-selection mode here means the book list was opened, so a hint matching
            // the checked tab is shown.
            if (m_IsSelectBookState == true)
            {
                if (btnCourseware.IsChecked == true)
                {
                    BraneTor.PromptingUser.Instance.ShowImageLine("点击教材，可查看AR&互动资源", 3);
                }
                else if (btnMicroCourse.IsChecked == true)
                {
                    BraneTor.PromptingUser.Instance.ShowImageLine("点击教材，可查看视频微课", 3);
                }
                else if (btnPPT.IsChecked == true)
                {
                    BraneTor.PromptingUser.Instance.ShowImageLine("点击教材，可查看配套ppt", 3);
                }
            }

            m_LastButton = m_CurrentButton;
        }

        /// <summary>
        /// Book click from the book list. The flag is cleared only after SwitchPage, because while
        /// it is still true SwitchPage and DoSetBookAndUnit apply the chosen book to the page.
        /// </summary>
        private void DoClickBook(string sBookID)
        {
            ScanningClose();
            m_CurrentBookId = sBookID;
            SwitchPage(m_CurrentButton.Name);

            m_IsSelectBookState = false;
        }

        #region PPT

        private void DoInitTimers()
        {
        }

        private void DoOnStateTimerElapsed(object sender, EventArgs e)
        {
        }

        private void DoOnDelayTimerElapsed(object sender, EventArgs e)
        {
        }

        #endregion

        #endregion Methods
    }
}
