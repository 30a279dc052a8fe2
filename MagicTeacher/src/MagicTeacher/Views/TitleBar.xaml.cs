/*
 * Implements a custom window title bar. It picks the edition logo, drags the window, and maximizes
 * or restores it by double-click or by button. It also handles minimize, and close with an update
 * check, and runs the user-center, message-center and WeChat popups. Most buttons record an event
 * string through GoogleAnalytics.Instance and raise one of the public events or OnBtnBeeClick, so
 * the hosting view does the real work. User details are read from
 * UserMsgToServer.Instance.userInfo and pushed into the user popup by SetUserMsg, which runs again
 * after user info is fetched anew. The owning Window is captured in UserControl_Loaded, and server
 * and user-info callbacks are marshalled onto the control's Dispatcher before any element changes.
 */
using BraneTor;
using MagicTeacher.Views.CombinedWare;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WPFMediaKit.DirectShow.Controls;

namespace MagicTeacher.Views
{
    /// <summary>
    /// TitleBar.xaml 的交互逻辑
    /// </summary>
    public partial class TitleBar : UserControl
    {
        #region 变量


        /// <summary>
        /// 个人中心
        /// </summary>
        public event TitleBarDelegate OnPersonCenterClick;

        /// <summary>
        /// 扫码
        /// </summary>
        public event TitleBarDelegate OnBtnScanClick;

        /// <summary>
        /// 设置
        /// </summary>
        public event TitleBarDelegate OnBtnSetingClick;
        
        /// <summary>
        /// 收藏
        /// </summary>
        public event TitleBarDelegate OnBtnCollectionClick;

        /// <summary>
        /// 历史记录
        /// </summary>
        public event TitleBarDelegate OnBtnHistoryClick;


        /// <summary>
        /// 搜索
        /// </summary>
        public event TitleBarHandler OnBtnSearchClick;

        /// <summary>
        /// BtnBee点击回调
        /// </summary>
        public TitleBar.GoMainViewHandler OnBtnBeeClick = null;

        /// <summary>
        /// 本控件的实例
        /// </summary>
        public static TitleBar mInstance = null;                                                        

        /// <summary>
        /// 当前是最大还是最小
        /// </summary>
        private bool m_IsMaxWindow = false;

        /// <summary>
        /// 当前使用的窗体
        /// </summary>
        private Window m_ThisWindow = null;

        /// <summary>
        /// 单击计写
        /// </summary>
        private int m_OneClickCount = 0;
        /// <summary>
        /// 正常的大小
        /// </summary>
        private Rect rcnormal;



        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public TitleBar()
        {
            // The static mInstance is overwritten by every construction, so it always points at
            // the most recently created title bar.
            TitleBar.mInstance = this;
            this.InitializeComponent();
            // DoRes is subscribed here for the control's whole lifetime; any server information
            // response updates the new-message marker.
            ClientToServer.Instance.informationToServer.OnInformationServerRes += new InformationToServer.InformationServerRes(DoRes);

            // The publisher logos and edition-specific panels are set up once here; a later change
            // of ChangeToServerUrl.PublisherType is not picked up unless PublisherVersionInit is
            // called again.
            PublisherVersionInit();
            // This runs after PublisherVersionInit, so btnScan ends up collapsed in every edition,
            // whatever that method did to it.
            this.btnScan.Visibility = System.Windows.Visibility.Collapsed;

            InitLocalMode();
        }

        private void DoRes(string sMsg)
        {
            // The callback is queued onto the control's Dispatcher because WPF elements such as
            // imgNewMessage can only be changed on the thread that owns them.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Any reply other than the exact string "0" shows the marker at once. On "0" the
                // decision falls back to the locally known unread state, so a marker is still
                // shown while unread messages remain.
                if (!sMsg.Equals("0"))
                {
                    imgNewMessage.Visibility = System.Windows.Visibility.Visible;
                    return;
                }

                // Hidden rather than Collapsed keeps the marker's layout space reserved, so the
                // title bar does not shift when it toggles.
                imgNewMessage.Visibility = InformationManager.HasUnreadMsg()?System.Windows.Visibility.Visible:System.Windows.Visibility.Hidden;
            }));
            
        }
        #endregion

        #region 初始化  年级的初始化

        public void PublisherVersionInit()
        {
            bool isTorravio = ChangeToServerUrl.isTorravioPublisher;
            PublisherTypeEnum currentPublisher = ChangeToServerUrl.PublisherType;


            // Each branch shows exactly one edition logo. A publisher value not listed here keeps
            // the XAML defaults, where only the TORRAVIO logo is visible.
            switch (currentPublisher)
            {
                case PublisherTypeEnum.TORRAVIO:
                    Logo_Torravio.Visibility = System.Windows.Visibility.Visible;
                    Logo_Pep.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_TorravioThird.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_PepThird.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_AldaDexTorravio.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_AldaDexPep.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case PublisherTypeEnum.PEP:
                    Logo_Torravio.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_Pep.Visibility = System.Windows.Visibility.Visible;
                    Logo_TorravioThird.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_PepThird.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_AldaDexTorravio.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_AldaDexPep.Visibility = System.Windows.Visibility.Collapsed;
                    btnScan.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case PublisherTypeEnum.AldaDexTORRAVIO:
                    // The AldaDex editions also remove the message button grid and the pull-down
                    // arrow image, which the TORRAVIO and PEP branches leave untouched.
                    this.gridBtnMessage.Visibility = System.Windows.Visibility.Collapsed;
                    this.PullImage.Visibility = System.Windows.Visibility.Collapsed;
                    // In the AldaDex editions the user-center popup is hidden and sized to zero.
                    // Opening it shows nothing, and SetUserMsg sends these editions straight to
                    // the personal center instead.
                    this.popUserCenter.Visibility = System.Windows.Visibility.Hidden;
                    this.popUserCenter.Width = 0;
                    this.popUserCenter.Height = 0;

                    Logo_Torravio.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_Pep.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_AldaDexTorravio.Visibility = System.Windows.Visibility.Visible;
                    Logo_AldaDexPep.Visibility = System.Windows.Visibility.Collapsed;
                    

                    break;
                // Same as the AldaDexTORRAVIO branch except for which AldaDex logo is visible and
                // that btnScan is collapsed here too.
                case PublisherTypeEnum.AldaDexPEP:
                    this.gridBtnMessage.Visibility = System.Windows.Visibility.Collapsed;
                    this.PullImage.Visibility = System.Windows.Visibility.Collapsed;
                    this.popUserCenter.Visibility = System.Windows.Visibility.Hidden;
                    this.popUserCenter.Width = 0;
                    this.popUserCenter.Height = 0;

                    Logo_Torravio.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_Pep.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_AldaDexTorravio.Visibility = System.Windows.Visibility.Collapsed;
                    Logo_AldaDexPep.Visibility = System.Windows.Visibility.Visible;
                    btnScan.Visibility = System.Windows.Visibility.Collapsed;

                    break;
            }

        }

        /// <summary>
        /// 初始化本地模式
        /// </summary>
        private void InitLocalMode()
        {
            
        }

        #endregion

        #region 双击，点击移动窗口 
        /// <summary>
        /// 整个标题条点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the first click of a sequence starts a drag. A second click in WPF's
            // double-click interval arrives with ClickCount 2 and goes straight to the counting
            // below.
            if (e.ClickCount == 1)
            {
                if (MaterialLibraryView.GetInstance() != null)
                {
                    // A click anywhere on the title bar first closes the material library panel if
                    // that view exists.
                    MaterialLibraryView.GetInstance().ShowOrHidePanel(false);
                }
                        
                try
                {
                    // DragMove runs a modal move loop and returns only when the mouse button is
                    // released. It throws if the button is no longer down, and it also fails if
                    // m_ThisWindow is still null before UserControl_Loaded; the empty catch
                    // swallows both cases.
                    this.m_ThisWindow.DragMove();
                }
                catch { }
            }
            // m_OneClickCount pairs clicks into double-clicks. Trace: click one gives 1 and arms a
            // 300 ms timer; a second click within that time gives 2, which is even, so the window
            // toggles and the count goes back to 0.
            m_OneClickCount++;

            // 获取一个计时器
            DispatcherTimer oTimer = new DispatcherTimer();
            // Each click builds its own 300 ms timer; when it ticks it stops itself and resets the
            // count, so two clicks further apart than that never add up to 2.
            oTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            oTimer.Tick += new EventHandler(
                    (object s, EventArgs e1) =>
                    {
                        oTimer.IsEnabled = false;
                        m_OneClickCount = 0;
                    }
                );
            oTimer.IsEnabled = true;

            // The toggle only happens while one of the maximize or restore buttons is visible, so
            // a layout that hides both also disables double-click resizing.
            if (m_OneClickCount % 2 == 0)
            {
                oTimer.IsEnabled = false;
                m_OneClickCount = 0;
                if (btnMaxWindow.Visibility == System.Windows.Visibility.Visible || btnMaxWindowRecover.Visibility == Visibility.Visible)
                {
                    if (m_IsMaxWindow == true)
                    {
                        // m_IsMaxWindow picks the direction. The button handlers set the same
                        // flag, so double-clicks and button clicks stay in step.
                        btnMaxWindowRecover_Click(sender, e);
                        m_IsMaxWindow = false;
                    }
                    else
                    {
                        btnMaxWindow_Click(sender, e);
                        m_IsMaxWindow = true;
                    }
                }
            }
        }
        #endregion 
        #region 最小，关闭,回复，你要的东西

        private void btnMinWindow_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow is looked up on each click rather than using m_ThisWindow, so
            // minimizing works even before Loaded has stored the window.
            Window window = Window.GetWindow(this);
            window.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The window is not put into WindowState.Maximized. It is moved to 0,0 and sized to
        /// SystemParameters.WorkArea, which leaves the taskbar area uncovered.
        /// </summary>
        private void btnMaxWindow_Click(object sender, RoutedEventArgs e)
        {
            btnMaxWindow.Visibility = Visibility.Collapsed;
            btnMaxWindowRecover.Visibility = Visibility.Visible;
            Window window = Window.GetWindow(this);
            // The current bounds are saved in rcnormal before resizing; btnMaxWindowRecover_Click
            // reads them back, so maximize must run before restore.
            this.rcnormal = new Rect(window.Left, window.Top, window.Width, window.Height);
            window.Left = 0;
            window.Top = 0;
            Rect rc = System.Windows.SystemParameters.WorkArea;
            window.Width = rc.Width;
            window.Height = rc.Height;
            m_IsMaxWindow = true;
        }

        /// <summary>
        /// Restores the bounds saved by btnMaxWindow_Click. rcnormal has no other writer, so
        /// without an earlier maximize it holds default(Rect), with zero width and height.
        /// </summary>
        private void btnMaxWindowRecover_Click(object sender, RoutedEventArgs e)
        {
            btnMaxWindow.Visibility = Visibility.Visible;
            btnMaxWindowRecover.Visibility = Visibility.Collapsed;
            Window window = Window.GetWindow(this);
            window.Left = this.rcnormal.Left;
            window.Top = this.rcnormal.Top;
            window.Width = this.rcnormal.Width;
            window.Height = this.rcnormal.Height;
            m_IsMaxWindow = false;
        }

        /// <summary>
        /// Closing is routed through an update check instead of quitting the application directly.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            String sUpdateMsg = string.Empty;
            //先检测有无升级
            if (StartNetworkingSorting.Instance.updateToServer == null)
            {
                App.instence.AppQuit();
                return;
            }
            // GetUpdateMsg reports whether an update message exists and hands its text out through
            // sUpdateMsg, which is shown in the update dialog.
            if (StartNetworkingSorting.Instance.updateToServer.GetUpdateMsg(out sUpdateMsg) == true)
            {
                UpdatePromptDialog updatePromptDialog = new UpdatePromptDialog();
                // m_ThisWindow is only set after Loaded; while it is null the dialog has no owner
                // and CenterOwner has no window to center on.
                updatePromptDialog.Owner = m_ThisWindow;
                updatePromptDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                updatePromptDialog.SetText(sUpdateMsg);
                updatePromptDialog.ShowDialog();
                
            }
            else
            {
                // Without a pending update a small prompt dialog is shown instead. Either way
                // ShowDialog blocks, and this handler itself does not quit.
                SmallWindowPromptDialog smallPromptDialog = new SmallWindowPromptDialog();
                smallPromptDialog.Owner = m_ThisWindow;
                smallPromptDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                smallPromptDialog.ShowDialog();
               
            }
        }

        #endregion 
        #region 个人中心 用户信息
        /// <summary>
        /// Fills the user-center popup from the current user info. It is called after the popup
        /// opens and again after user info is refreshed through GetUserInfoRes.
        /// </summary>
        public void SetUserMsg()
        {
            UserInfo mUserModel = UserMsgToServer.Instance.userInfo;
            this.lblName.Text = mUserModel.nickName;
            // SetImageIcon runs first. The default branch below may then overwrite
            // btnBinding.Content, for example with "继续解锁" for bound users.
            this.SetImageIcon(mUserModel.app_user_flag, mUserModel.hasBinding);

            PublisherTypeEnum currentPublisher = ChangeToServerUrl.PublisherType;

            switch (currentPublisher)
            {
                case PublisherTypeEnum.AldaDexTORRAVIO:
                case PublisherTypeEnum.AldaDexPEP:
                    {

                        // In the AldaDex editions the popup is not used: it is closed again and
                        // the personal-center event is raised in its place.
                        popUserCenter.IsOpen = false;
                        if (this.OnPersonCenterClick != null)//个人中心
                        {
                            this.OnPersonCenterClick();
                        }

                    }
                    break;
                default:
                    {
                        // VIP status takes priority over binding; a VIP who also has bindings
                        // still sees only the VIP panel.
                        if (mUserModel.app_user_flag == (int)UserType.utVIP)
                        {
                            this.stpNoBook.Visibility = Visibility.Collapsed;
                            this.stpBinding.Visibility = Visibility.Collapsed;
                            this.stpVIP.Visibility = Visibility.Visible;
                            // Only the text before the first space of vipEndTime is shown. A value
                            // with no space is shown whole.
                            this.lblVIPDate.Text = "VIP权限到期日期：" + mUserModel.vipEndTime.Split(" ".ToCharArray())[0];

                        }
                        else
                        {
                            // A non-VIP user shows the binding panel when hasBinding is true and
                            // the no-book panel otherwise; exactly one of the three panels is
                            // visible after either branch.
                            if (mUserModel.hasBinding == true)
                            {
                                this.stpNoBook.Visibility = Visibility.Collapsed;
                                this.stpBinding.Visibility = Visibility.Visible;
                                this.stpVIP.Visibility = Visibility.Collapsed;
                                this.lblBindingBook.Text = "已解锁：" + mUserModel.GetBindBookName();
                                // The earliest expiry gets the same first-space trimming as the
                                // VIP date.
                                this.lblBindingDate.Text = "最早到期：" + mUserModel.GetBindEarlyBindTime().Split(" ".ToCharArray())[0];
                                this.btnBinding.Content = "继续解锁";
                            }
                            else
                            {
                                this.stpNoBook.Visibility = Visibility.Visible;
                                this.stpBinding.Visibility = Visibility.Collapsed;
                                this.stpVIP.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets the badge icons for a user type. nType is cast straight to UserType, so a value
        /// matching no checked member leaves all three badges collapsed.
        /// </summary>
        private void SetImageIcon(int nType, bool bIsBind)
        {
            // The badges are reset to collapsed first, so a badge from a previous user or call
            // never lingers.
            this.imgPay.Visibility = Visibility.Collapsed;//大类
            this.imgVIP.Visibility = Visibility.Collapsed;//大类
            this.lblBusiness.Visibility = Visibility.Collapsed;//大类


            UserType ut = (UserType)nType;
            if (ut == UserType.utVIP)
            {
                this.imgVIP.Visibility = Visibility.Visible;
                // For VIP and business users the binding button is Hidden rather than Collapsed,
                // so its layout space stays reserved.
                this.btnBinding.Visibility = Visibility.Hidden;

            }

            if (ut == UserType.utBusiness)
            {
                this.lblBusiness.Visibility = Visibility.Visible;
                this.btnBinding.Visibility = Visibility.Hidden;
            }
            else if (ut == UserType.utCommon)
            {
                // Only a bound common user gets the pay icon and a visible binding button.
                if (bIsBind == true)
                {
                    this.imgPay.Visibility = Visibility.Visible;
                    this.btnBinding.Visibility = Visibility.Visible;
                    this.btnBinding.Content = "解锁AR互动资源";
                }
            }

            // For an unbound common user only the button text is set; its visibility stays as it
            // was, and SetUserMsg shows the no-book panel for such users.
            if (ut == UserType.utCommon && bIsBind == false)
            {
                this.btnBinding.Content = "解锁AR互动资源";
            }
        }
        #endregion
        #region 个人中心点击事件


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The owning window is captured here rather than in the constructor, because a control
            // has no parent window until it is loaded. GetWindow returns null if it is hosted
            // outside a Window.
            m_ThisWindow = Window.GetWindow(this);

            if(m_ThisWindow!=null)
            {
                // A WPF Popup is its own top-level window and does not follow its owner when the
                // owner moves. Moving the offset by 1 and back makes each popup recompute its
                // position while keeping its net offset.
                m_ThisWindow.LocationChanged += (object sender2, EventArgs args) =>
                {
                    double _temp_horizontalOffset = this.popUserCenter.HorizontalOffset;
                    this.popUserCenter.HorizontalOffset = _temp_horizontalOffset + 1;
                    this.popUserCenter.HorizontalOffset = _temp_horizontalOffset;

                    double _temp_horizontalOffset2 = this.popMessageCenter.HorizontalOffset;
                    this.popMessageCenter.HorizontalOffset = _temp_horizontalOffset2 + 1;
                    this.popMessageCenter.HorizontalOffset = _temp_horizontalOffset2;

                    double _temp_horizontalOffset3 = this.popWeChatAccount.HorizontalOffset;
                    this.popWeChatAccount.HorizontalOffset = _temp_horizontalOffset3 + 1;
                    this.popWeChatAccount.HorizontalOffset = _temp_horizontalOffset3;
                };

                // The same one-pixel nudge is repeated on resize, so the three popups stay
                // attached to their anchors after the window changes size.
                m_ThisWindow.SizeChanged += (object sender3, SizeChangedEventArgs e2) =>
                {
                    double _temp_horizontalOffset = this.popUserCenter.HorizontalOffset;
                    this.popUserCenter.HorizontalOffset = _temp_horizontalOffset + 1;
                    this.popUserCenter.HorizontalOffset = _temp_horizontalOffset;

                    double _temp_horizontalOffset2 = this.popMessageCenter.HorizontalOffset;
                    this.popMessageCenter.HorizontalOffset = _temp_horizontalOffset2 + 1;
                    this.popMessageCenter.HorizontalOffset = _temp_horizontalOffset2;

                    double _temp_horizontalOffset3 = this.popWeChatAccount.HorizontalOffset;
                    this.popWeChatAccount.HorizontalOffset = _temp_horizontalOffset3 + 1;
                    this.popWeChatAccount.HorizontalOffset = _temp_horizontalOffset3;
                };
            }
        }



        /// <summary>
        /// 初始化用户信息
        /// </summary>
        public void InitUserInfo()
        {

            // The avatar is replaced only when an image URL exists and loading it returns a frame;
            // otherwise the previous image stays.
            UserInfo userInfo = UserMsgToServer.Instance.userInfo;

            if (!string.IsNullOrEmpty(userInfo.mUrl))
            {
                BitmapFrame frame = FileHelper.LoadImageFromUri(userInfo.mUrl);
                if (frame != null)
                {
                    this.imgUserIcon.Source = frame;
                }
            }

            SetUserName();
        }
        public void SetUserName()
        {
            UserInfo userInfo = UserMsgToServer.Instance.userInfo;
            string sUserName = userInfo.nickName;
            // Names of six or more characters are cut to the first six: "abcdefgh" becomes
            // "abcdef". This applies only to tbUserName; lblName in SetUserMsg shows the full
            // nickname.
            if (sUserName.Length >= 6)
            {
                sUserName = sUserName.Substring(0, 6);
            }

            this.tbUserName.Text = sUserName;

        }

        #endregion

        #region 点击个人中心，我的绑定等
        //点击了个人信息部分
        private void btnPersonalCenter_Click(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_用户-个人中心");
            // The popup is closed before the event is raised, so the personal-center view does not
            // open under an open popup.
            popUserCenter.IsOpen = false;
            if (this.OnPersonCenterClick != null)//个人中心
            {
                this.OnPersonCenterClick();
            }
            // Marking the routed event handled stops it from bubbling to ancestor handlers of the
            // same click.
            e.Handled = true;
        }
        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            // The popup is closed before UserQuit, so it does not stay open over whatever follows
            // the logout.
            popUserCenter.IsOpen = false;
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_登录注册-退出登录");
            App.instence.UserQuit();
        }

        #endregion

        #region 扫码
        /// <summary>
        /// 扫码button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //点击扫码
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            //使用扫描功能前需要检查是否有摄像头
            if (MultimediaUtil.VideoInputNames.Length == 0)
            {
                //如果没有摄像头则不能启用扫描功能
                //弹出提示
                PromptingUser.Instance.ShowImageLine("当前设备无摄像头，请连接摄像头", 3);
                // WPFMediaKit lists the DirectShow video input devices; with none present the user
                // gets a three-second prompt and no scan event is raised.
                return;
            }
            else 
            {
                // The check for a subscriber avoids a NullReferenceException when no view has
                // attached to OnBtnScanClick.
                if (OnBtnScanClick != null)
                {
                    OnBtnScanClick();
                }
            }
        }

        #endregion


        /// <summary>
        /// 关闭个人中心、消息中心、微信公众号，统一调用此方法
        /// </summary>
        public void CloseMessageCenterUserCenter()
        {
            // Closes all three popups in one call, so callers need not know which one is open.
            popMessageCenter.IsOpen = false;
            popUserCenter.IsOpen = false;
            popWeChatAccount.IsOpen = false;
        }
        #region 点击消息
        private void btnMessage_Click(object sender, RoutedEventArgs e)
        {
            // stpContent is cleared before RefreshMessage is given the panel, so entries from an
            // earlier opening do not remain.
            popMessageCenter.IsOpen = true;
            stpContent.Children.Clear();
            MessageCenter.GetInstance().RefreshMessage(stpContent);
            // The all-read button is refreshed after the list is rebuilt, so it reflects the
            // current unread state.
            UpdateAllReadBtnStatus();
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_标题-打开消息中心");
        }
        #endregion

        #region 我的绑定
        private void btnBinding_Click(object sender, RoutedEventArgs e)
        {
            // The window is looked up again here, so the dialog gets an owner even if this runs
            // before Loaded stored one.
            m_ThisWindow = Window.GetWindow(this);
            String sWebUrl = ChangeToServerUrl.GetHowToGetBinding();
            WebDialog Dialog = new WebDialog(sWebUrl);
            Dialog.Owner = m_ThisWindow;
            Dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the web dialog closes, so the event string below is recorded
            // after the dialog is dismissed.
            Dialog.ShowDialog();

            GoogleAnalytics.Instance.LogEventBatch("PC2.1_个人信息-绑定激活码");

        }


        private void DoShowBinding(String sUrl)
        {
            // A null or empty URL is ignored and no dialog opens.
            if (!string.IsNullOrEmpty(sUrl))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.popUserCenter.IsOpen = false;
                    WebDialog dialog = new WebDialog(sUrl);
                    // Closing this dialog starts DoCloseClick, which fetches user info again, so
                    // the user panel shows any binding made in the dialog.
                    dialog.OnCloseClick += this.DoCloseClick;
                    dialog.Owner = m_ThisWindow;
                    dialog.ShowDialog();
                }));
            }
        }

        private void DoCloseClick()
        {
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_用户-绑定激活码页-关闭");
            // The user info request completes through GetUserInfoRes, which applies the result on
            // the UI thread.
            UserMsgToServer.Instance.GetUserInfoPost(new GetUserInfoRes(this.GetUserInfoRes));
        }


        /// <summary>
        /// 获取到个人信息后
        /// </summary>
        private void GetUserInfoRes()
        {
            // The response is queued onto the Dispatcher; it stores the fetched info first and
            // then calls SetUserMsg. In the AldaDex editions SetUserMsg raises
            // OnPersonCenterClick, so a refresh there also opens the personal center.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UserMsgToServer.Instance.userInfoToServer.SetUserInfo();
                SetUserMsg();
            }), null);
        }
        #endregion



        #region 消息中心基本功能
        private void btnMessageClose_Click(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_标题-打开消息中心-关闭");
            popMessageCenter.IsOpen = false;

            // Message state is saved when the message center is closed, after any read marks made
            // while it was open.
            InformationManager.SaveMsg();

        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_标题-设置");
            if (this.OnBtnSetingClick != null)//设置
            {
                this.OnBtnSetingClick();
            }
        }

        /// <summary>
        /// Marks every message read, then recomputes the button state from InformationManager's
        /// unread check.
        /// </summary>
        private void btnAllRead_Click(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_标题-消息中心-全部已读");
           
            
             MessageCenter.GetInstance().AllReadMessage();
            UpdateAllReadBtnStatus();
        }

        private void UpdateAllReadBtnStatus()
        {
            // The button is enabled and given the active colour only while unread messages exist;
            // otherwise it is disabled and shown in the muted colour.
            bool bFlag = InformationManager.HasUnreadMsg();
            btnAllRead.IsEnabled = bFlag;
            if (bFlag)
            {
                btnAllRead.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#4a95ff"));
            }
            else
            {
                btnAllRead.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#8d8d8d"));
            }
        }

        #endregion

        #region 搜索
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // A search needs non-empty text and a subscriber; otherwise the click does nothing and
            // no event string is recorded.
            if (!string.IsNullOrEmpty(tbSearchContent.Text) && this.OnBtnSearchClick != null)
            {
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_标题-点击搜索");
                string sWord = tbSearchContent.Text;
                // Every whitespace character is removed, not just the ends: " a b " becomes "ab".
                // Text made only of spaces passes the check above and reaches the handler as an
                // empty string.
                sWord = Regex.Replace(sWord, @"\s", "");
                this.OnBtnSearchClick(sWord);
            }
        }
        #endregion

        #region 微信公众号
        private void btnWeChatAccount_Click(object sender, RoutedEventArgs e)
        {
            // Only opens the popup; it is closed through CloseMessageCenterUserCenter.
            this.popWeChatAccount.IsOpen = true;
        }
        #endregion

        #region 历史记录
        private void btnHistory_Click(object sender, RoutedEventArgs e)
        {
            // The event string is recorded only when a subscriber exists, so clicks with no
            // listener leave no trace.
            if (this.OnBtnHistoryClick != null)//历史记录
            {
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_标题-打开历史记录");
                this.OnBtnHistoryClick();
            }
        }
        #endregion
        #region 收藏
        private void btnCollect_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as history: without a subscriber the click is ignored entirely.
            if (this.OnBtnCollectionClick != null)//收藏
            {
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_标题-打开收藏");
                this.OnBtnCollectionClick();
            }
           
        }
        #endregion
        #region 点击用户图标弹出个人中心
        private void gUserInfo_Click(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_标题-用户头像");
            // The popup opens first and SetUserMsg is queued after it on the Dispatcher, so the
            // click handler returns before the panel contents change.
            popUserCenter.IsOpen = true;
            // The panel is filled after the popup has opened. For AldaDex editions SetUserMsg
            // then closes it again.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.SetUserMsg();
            }), null);
            // Handled stops the routed click from reaching ancestor handlers.
            e.Handled = true;
        }
        #endregion
        #region 当鼠标划过按钮时，出现提示
        private void btnMinWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            // The as cast yields null when the sender is not a Button, and EnterBtn returns on
            // null.
            EnterBtn(sender as Button);
        }

        private void EnterBtn(Button oBtn)
        {
            if (oBtn == null)
            {
                return;
            }
        }

        private void btnUserInfo_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as btnPersonalCenter_Click but without recording an event string.
            popUserCenter.IsOpen = false;
            if (this.OnPersonCenterClick != null)//个人中心
            {
                this.OnPersonCenterClick();
            }
            e.Handled = true;
        }
        #endregion


        /// <summary>
        /// Delegate type of OnBtnBeeClick, which is a public field rather than an event, so outside
        /// code can replace or clear it directly.
        /// </summary>
        public delegate void GoMainViewHandler();
        private void btnGoMainView_Click(object sender, RoutedEventArgs e)
        {
            // A null OnBtnBeeClick makes the button do nothing.
            if (this.OnBtnBeeClick != null)
            {
                this.OnBtnBeeClick();
            }
        }

        private void gBack_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // If the OS puts the window into WindowState.Maximized, it is set back to Normal.
            // Full-size display is then left to the work-area sizing in btnMaxWindow_Click, which
            // keeps rcnormal for restoring.
            if (this.m_ThisWindow != null && this.m_ThisWindow.WindowState == WindowState.Maximized)
            {
                this.m_ThisWindow.WindowState = WindowState.Normal;
            }
        }

        private void tbSearchContent_GotFocus(object sender, RoutedEventArgs e)
        {
            // The hint is hidden on focus whatever the text, so it never overlaps typed input.
            tbSearchHint.Visibility = Visibility.Collapsed;
        }

        private void tbSearchContent_LostFocus(object sender, RoutedEventArgs e)
        {
            // The hint comes back only when the box is empty, so typed text is never covered.
            if (string.IsNullOrEmpty(tbSearchContent.Text))
            {
                tbSearchHint.Visibility = Visibility.Visible;
            }
        }

        private void tbSearchContent_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter starts the same search as btnSearch_Click, under the same conditions and with
            // the same whitespace removal.
            if (e.Key == Key.Enter && !string.IsNullOrEmpty(tbSearchContent.Text) && this.OnBtnSearchClick != null)
            {
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_标题-点击搜索");
                string sWord = tbSearchContent.Text;
                sWord = Regex.Replace(sWord, @"\s", "");
                this.OnBtnSearchClick(sWord);
            }
        }

    }
}
