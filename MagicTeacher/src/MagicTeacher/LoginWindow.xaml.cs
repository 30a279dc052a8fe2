/*
 * Runs the login window: it picks the title, icon, guide images and login panel from
 * ChangeToServerUrl.PublisherType, and swaps LoginView, RegisterView, ForgetPasswordView or
 * BindingPhoneView inside gUserInfo as the user moves between login, registration, password reset
 * and phone binding. For the two AldaDex editions it also hosts an embedded Chromium browser at
 * the AldaDex login URL and forwards typed text to it as character key events. A DispatcherTimer
 * slides three guide images in rotation. The window starts with hit-testing off, and
 * Window_ContentRendered turns it on and starts the networking flow, whose OnToMainWindow event
 * shows MainWindow and closes this window. Calls that can come from other threads are marshalled
 * through the Dispatcher.
 */
using BraneTor;
using CefSharp;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MagicTeacher.Views;
using System.Windows.Media.Animation;
using MagicTeacher.Views.Other.Login;
using MagicTeacher.Views.Widgets;
using System.Management;
using CefSharp.Wpf;

namespace MagicTeacher
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Assigned before InitializeComponent, so it points at the newest window even while that
        /// window is still being built.
        /// </summary>
        public static LoginWindow instence { get; private set; } 

        private LoginView m_LoginView = null;//已登录界面
        private DispatcherTimer m_AnimTimer = null;
        /// <summary>
        /// The three guide images in display order, and m_ImageIndex is the position of the one now
        /// on screen.
        /// </summary>
        private List<Image> m_ImgList = null; 
        private int m_ImageIndex = 0;
        /// <summary>
        /// Set to this in Init and again in Window_ContentRendered. It owns the prompt and update
        /// dialogs and is the window closed in DoToMainWindow.
        /// </summary>
        private Window m_ThisWindow = null;

        private RegisterView m_RegisterView = null;
        private ForgetPasswordView m_ForgetPasswordView = null;
        /// <summary>
        /// Hosted at index 0 of gAldaDexLoginWindow when it is created.
        /// </summary>
        ChromiumWebBrowser m_View = null;
        public LoginWindow()
        {
            instence = this;
            InitializeComponent();
            //根据不同身份修改
            var pubType = ChangeToServerUrl.PublisherType;
            var width = SystemParameters.PrimaryScreenWidth;
            // Narrow screens get a fixed 900-wide window. For example, a primary screen 1024 units
            // wide gives Width 900, while a 1280-wide screen keeps the XAML width.
            if (width < 1100)
            {
                Width = 900;
            }

            // Init builds the login view and starts the guide timer, which needs the image
            // elements from InitializeComponent.
            Init();

            PublisherVersionInit();

            // The handler uses Dispatcher.Invoke, so the event may be raised off the UI thread.
            StartNetworkingSorting.Instance.OnToMainWindow += DoToMainWindow;
            UserMsgToServer.Instance.userLogonToServer.OnForgetPassRes += DoForgetPassRes;

            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_登录注册, "_登录页面", "");

            // Input stays blocked until Window_ContentRendered or SetHitVisible turns it back on.
            IsHitTestVisible = false;

            // Every edition not flagged as TORRAVIO starts with the PEP title and icon, and the
            // calls below may replace them.
            if (!ChangeToServerUrl.isTorravioPublisher)
            {
                Title = "魔法园丁(人教版)";
                Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Resource/Images/TitleBar/AppIconPEP.ico", UriKind.RelativeOrAbsolute));
            }

            // The order matters because later calls override earlier ones. The PEP title from
            // above is rewritten here, and UpdateAldaDexPage last replaces the title and the
            // visible panel for the AldaDex editions.
            UpdateShowTitleAndIconByPublisherTypeEnum();

            UpdateAldaDexPage();
        }

        /// <summary>
        /// Runs again in Window_ContentRendered, so the TORRAVIO and PEP panels are reset after the
        /// first render.
        /// </summary>
        void UpdateShowTitleAndIconByPublisherTypeEnum()
        {
            var pubType = ChangeToServerUrl.PublisherType;
            // Only TORRAVIO and PEP are handled, so when this runs again at render time the
            // AldaDex panels set by UpdateAldaDexPage are left alone.
            switch (pubType) {
                //普通版本,注册窗口正常显示
                case PublisherTypeEnum.TORRAVIO:
                    // The TORRAVIO branch leaves the title and icon untouched, so the XAML values
                    // remain.
                    gNormalLoginWindow.Visibility = Visibility.Visible;
                    gAldaDexLoginWindow.Visibility = Visibility.Hidden;
                    break;
                case PublisherTypeEnum.PEP:
                    gNormalLoginWindow.Visibility = Visibility.Visible;
                    gAldaDexLoginWindow.Visibility = Visibility.Hidden;
                    Title = "魔法园丁(人教版)";
                    Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Resource/Images/TitleBar/AppIconPEP.ico", UriKind.RelativeOrAbsolute));
                    break;
            }
        }


        /// <summary>
        /// Only the two AldaDex editions are handled. Every other edition leaves the window
        /// unchanged, and m_View stays null.
        /// </summary>
        public void UpdateAldaDexPage() {
            var pubType = ChangeToServerUrl.PublisherType;
            switch (pubType)
            {
                case PublisherTypeEnum.AldaDexTORRAVIO:
                    Title = "魔法园丁-AR魔法数学(北师大版)";                    
                    gNormalLoginWindow.Visibility = Visibility.Hidden;
                    gAldaDexLoginWindow.Visibility = Visibility.Visible;
                    // CEF can be initialized only once per process, so a second login window skips
                    // this. The cache path keeps the browser's cookies under
                    // EnvironmentPath.getWebCookiePath.
                    if (!CefSharp.Cef.IsInitialized)
                    {
                        CefSharp.Cef.Initialize(new CefSharp.CefSettings()
                        {
                            CachePath = EnvironmentPath.getWebCookiePath
                        });
                    }
                    
                    m_View = new CefSharp.Wpf.ChromiumWebBrowser();
                    // Each typed character is sent to the browser host as a Char key event. The
                    // text is then marked handled so WPF does not process it a second time.
                    m_View.PreviewTextInput += (object obj, TextCompositionEventArgs args) =>
                    {
                        var host = m_View.GetBrowser().GetHost();
                        var k = new KeyEvent();
                        foreach (char c in args.Text)
                        {
                            k.WindowsKeyCode = c;
                            k.Type = KeyEventType.Char;
                            host.SendKeyEvent(k);
                        }
                        args.Handled = true;
                    };
                    m_View.Address = ChangeToServerUrl.AldaDexLoginURL;
                    m_View.Background = System.Windows.Media.Brushes.White;

                    m_View.RegisterJsObject("JsAgentObj", new AgentForJS(), true);
                    // In a panel, earlier children are drawn beneath later ones, so index 0 puts
                    // the browser below every other child of gAldaDexLoginWindow.
                    gAldaDexLoginWindow.Children.Insert(0, m_View);

                    break;
                case PublisherTypeEnum.AldaDexPEP:
                    Title = "魔法园丁-AR魔法数学(人教版)";
                    Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Resource/Images/TitleBar/AppIconPEP.ico", UriKind.RelativeOrAbsolute));
                    gNormalLoginWindow.Visibility = Visibility.Hidden;
                    gAldaDexLoginWindow.Visibility = Visibility.Visible;
                    if (!CefSharp.Cef.IsInitialized)
                    {
                        CefSharp.Cef.Initialize(new CefSharp.CefSettings()
                        {
                            CachePath = EnvironmentPath.getWebCookiePath
                        });
                    }

                    // Set up like the AldaDexTORRAVIO branch, but characters go through the
                    // integer overload of SendKeyEvent.
                    m_View = new CefSharp.Wpf.ChromiumWebBrowser();

                    m_View.PreviewTextInput += delegate (object obj, TextCompositionEventArgs args)
                    {
                        foreach (char c in args.Text.ToCharArray())
                        {
                            // The first argument is the event type, marked by the comment as a
                            // character event, matching KeyEventType.Char in the TORRAVIO branch.
                            m_View.GetBrowser().GetHost().SendKeyEvent(256 + 2, c, 0);   //Char
                        }
                        args.Handled = true;
                    };
                    m_View.Address = ChangeToServerUrl.AldaDexLoginURL;
                    m_View.Background = System.Windows.Media.Brushes.White;

                    m_View.RegisterJsObject("JsAgentObj", new AgentForJS(), true);
                    gAldaDexLoginWindow.Children.Insert(0, m_View);
                    break;
            }
        }

        private void btnNoNetLogin_Click(object sender, RoutedEventArgs e)
        {
            // Enters the main window with the stored local user. Init shows this button only when
            // local user data exists.
            StartNetworkingSorting.Instance.LocalUserToMainWindow();
        }


        public void ShowUpdateFailed(string sMsg)
        {
            // Queued on the UI thread, so any thread can call this, and it returns before the
            // dialog appears.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                WindowPromptDialog wd = new WindowPromptDialog();
                wd.Owner = m_ThisWindow;
                wd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wd.SetText(sMsg, 1);
            }));
        }

        public void ShowUpdateWindow(string sMsg)
        {
            // Queued on the UI thread, and the progress window is centred on this window.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                WindowUpdateProgress wup = new WindowUpdateProgress();
                wup.Owner = m_ThisWindow;
                wup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wup.ShowWindow();
            }));
        }


        /// <summary>
        /// Defaults to the PEP guide images. TORRAVIO returns before any assignment, so its image
        /// sources stay unchanged.
        /// </summary>
        void PublisherVersionInit()
        {
            // These PEP paths are the default for every edition the checks below do not match,
            // including PEP itself.
            string sPath0 = "Resource/Images/GuidePage/GuidePep1.png";
            string sPath1 = "Resource/Images/GuidePage/GuidePep2.png";
            string sPath2 = "Resource/Images/GuidePage/GuidePep3.png";

            var nDefPubType = ChangeToServerUrl.isTorravioPublisher;
            var pubType = ChangeToServerUrl.PublisherType;
            // For example, AldaDexPEP replaces all three paths with the ALDADEXGuidePep images
            // before the sources are set below.
            if (pubType == PublisherTypeEnum.AldaDexTORRAVIO)
            {
                sPath0 = "Resource/Images/GuidePage/aldadexbsdGuide1.png";
                sPath1 = "Resource/Images/GuidePage/aldadexbsdGuide2.png";
                sPath2 = "Resource/Images/GuidePage/aldadexbsdGuide3.png";
            } else if (pubType == PublisherTypeEnum.AldaDexPEP)
            {
                sPath0 = "Resource/Images/GuidePage/ALDADEXGuidePep1.png";
                sPath1 = "Resource/Images/GuidePage/ALDADEXGuidePep2.png";
                sPath2 = "Resource/Images/GuidePage/ALDADEXGuidePep3.png";
            }
            else if (pubType == PublisherTypeEnum.TORRAVIO)
            {
                sPath0 = "Resource/Images/GuidePage/Guide1.png";
                sPath1 = "Resource/Images/GuidePage/Guide2.png";
                sPath2 = "Resource/Images/GuidePage/Guide3.png";
                // Returning here means these three paths are never applied, and the images keep
                // their XAML sources.
                return;
            }

            // Relative URIs are resolved against the application's base location.
            imgGuide0.Source = new BitmapImage(new Uri(sPath0, UriKind.Relative));
            imgGuide1.Source = new BitmapImage(new Uri(sPath1, UriKind.Relative));
            imgGuide2.Source = new BitmapImage(new Uri(sPath2, UriKind.Relative)); 
        }

        public void SetHitVisible(bool bVisible)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The property is written only when the requested value differs from the current
                // one.
                if (this.IsHitTestVisible != bVisible)
                    this.IsHitTestVisible = bVisible;
            }));
        }

        void DoToMainWindow()
        {
            PromptingUser.Instance.SetCurWindow();
            // Invoke blocks the calling thread until the switch to the main window has finished on
            // the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The application's MainWindow reference moves to the main window before this
                // window closes.
                App.Current.MainWindow = MainWindow.instance;
                MainWindow.instance.Show();
                gLoginWindow.Children.Remove(TitleBar);
                m_ThisWindow.Close();
            }));
        }

        private void Init()
        {
            m_ThisWindow = this;
            var pubType = ChangeToServerUrl.PublisherType;
            // All four named editions get the login view. Any other PublisherType leaves
            // m_LoginView null and keeps gUserInfo as defined in XAML.
            if (pubType == PublisherTypeEnum.TORRAVIO ||
                pubType == PublisherTypeEnum.PEP || 
                pubType == PublisherTypeEnum.AldaDexTORRAVIO ||
                pubType == PublisherTypeEnum.AldaDexPEP)
            {
                m_LoginView = new LoginView();
                m_LoginView.wdgAccountLogin.NewRegister += DoNewRegister;
                m_LoginView.wdgAccountLogin.ForgetPassword += DoForgetPassword;
                m_LoginView.wdgWechatLogin.OnBindPhone += DoBuidingPhone;
                // Hides the maximize, restore and function buttons on the title bar for the login
                // screen.
                TitleBar.btnMaxWindow.Visibility = Visibility.Hidden;
                TitleBar.btnMaxWindowRecover.Visibility = Visibility.Hidden;
                TitleBar.stpFuctionGroup.Visibility = Visibility.Collapsed;

                gUserInfo.Children.Clear();
                gUserInfo.Children.Add(m_LoginView);
            }
            // Offline login is offered only when stored local user data exists.
            if (LocalUserInfoController.Instance.hasUserData)
            {
                btnNoNetLogin.Visibility = Visibility.Visible;
            }
            else
            {
                btnNoNetLogin.Visibility = Visibility.Hidden;
            }

            InitAnimParams();
        }

        void InitAnimParams()
        {
            m_ImageIndex = 0;
            m_ImgList = new List<Image>();
            m_ImgList.Add(imgGuide0);
            m_ImgList.Add(imgGuide1);
            m_ImgList.Add(imgGuide2);
            m_AnimTimer = new DispatcherTimer();
            m_AnimTimer.Tick += new EventHandler(DoOnTimeOut);
            // The timer ticks every 6 seconds and each slide lasts 1.8 seconds, so a slide ends
            // long before the next tick.
            m_AnimTimer.Interval = new TimeSpan(0, 0, 0, 6);
            m_AnimTimer.IsEnabled = true;
        }

        void DoOnTimeOut(object sender, EventArgs e)
        {
            // Wraps around the list. With three images and index 2, (2 + 1) % 3 gives 0, so the
            // first image comes back.
            int nNewIndex = (m_ImageIndex + 1) % m_ImgList.Count;
            var nowImg = m_ImgList[m_ImageIndex];
            var Quit1 = nowImg.Margin;
            Thickness StartState = new Thickness(0, Quit1.Top, Quit1.Right, Quit1.Bottom);
            // The current image slides its left margin from 0 to -366 while keeping its other
            // three margins. The next image slides from 366 to 0 with the same margins.
            Thickness EndState = new Thickness(-366, Quit1.Top, Quit1.Right, Quit1.Bottom);
            ThicknessAnimation TA = new ThicknessAnimation(StartState, EndState, new Duration(TimeSpan.FromSeconds(1.8)));//设置平移
            var BottomImg = m_ImgList[nNewIndex];
            // Sets the base margin to the slide's start position. Once the animation ends, it
            // holds its final value by default, so the outgoing image stays at -366 until it is
            // animated again.
            BottomImg.Margin = new Thickness(366, Quit1.Top, Quit1.Right, Quit1.Bottom);
            Thickness StartState1 = new Thickness(366, Quit1.Top, Quit1.Right, Quit1.Bottom);
            Thickness EndState1 = new Thickness(0, Quit1.Top, Quit1.Right, Quit1.Bottom);
            ThicknessAnimation TB = new ThicknessAnimation(StartState1, EndState1, new Duration(TimeSpan.FromSeconds(1.8)));//设置平移
            nowImg.BeginAnimation(MarginProperty, TA);//给 Image 添加平移动画
            BottomImg.BeginAnimation(MarginProperty, TB);//给 Image 添加平移动画
            // The image that slid in becomes the current one for the next tick.
            m_ImageIndex = nNewIndex;
        }

        private void LoginWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Key presses go to whichever view is now inside gUserInfo. A BindingPhoneView matches
            // none of these checks, so no handler receives the key.
            if (gUserInfo.Children.Contains(m_LoginView))
            {
                m_LoginView.DoOnKeyDown(sender, e);
            }
            else if (gUserInfo.Children.Contains(m_RegisterView))
            {
                m_RegisterView.DoOnKeyDown(sender, e);
            }
            else if (gUserInfo.Children.Contains(m_ForgetPasswordView))
            {
                m_ForgetPasswordView.DoOnKeyDown(sender, e);
            }
        }

        /// <summary>
        /// Shared return path for the ToLogin events of the register, reset and binding views and
        /// for the forgot-password response. It restores the login view and fills in the phone
        /// number.
        /// </summary>
        void DoToLogin(string sNum)
        {
            gUserInfo.Children.Clear();
            gUserInfo.Children.Add(m_LoginView);
            m_LoginView.wdgAccountLogin.SetPhoneNum(sNum);
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_登录注册, "_登录页面", "");
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_登录注册-按钮点击-登录页-登录");
        }

        void DoForgetPassword(string sNum)
        {
            // The view is created once and then reused, so only the number from the first call
            // reaches its constructor.
            if (m_ForgetPasswordView == null)
            {
                m_ForgetPasswordView = new ForgetPasswordView(sNum);
                m_ForgetPasswordView.ToLogin += DoToLogin;
            }
            gUserInfo.Children.Clear();
            gUserInfo.Children.Add(m_ForgetPasswordView);
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_登录注册, "_忘记密码", "");
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_登录注册-按钮点击-忘记密码");
        }


        void DoNewRegister()
        {
            // Created on first use and then reused, so its handler is subscribed only once.
            if (m_RegisterView == null)
            {
                m_RegisterView = new RegisterView();
                m_RegisterView.ToLogin += DoToLogin;
            }
            gUserInfo.Children.Clear();
            gUserInfo.Children.Add(m_RegisterView);
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_登录注册, "_注册页面", "");
        }

        void DoForgetPassRes(string sNumber)
        {
            // The server response may come off the UI thread, so the view switch is queued to the
            // Dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                DoToLogin(sNumber);
            }));
        }

        void DoBuidingPhone()
        {
            // Unlike the register and reset views, a new binding view is built and subscribed on
            // every call.
            BindingPhoneView bpv = new BindingPhoneView();
            bpv.ToLogin += DoToLogin;
            gUserInfo.Children.Clear();
            gUserInfo.Children.Add(bpv);
        }


        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // After the first render, this re-registers the window, re-enables input and reapplies
            // the TORRAVIO and PEP panels, and only then prepares local user data and starts
            // networking.
            m_ThisWindow = this;
            PromptingUser.Instance.SetCurWindow(this);
            m_ThisWindow.IsHitTestVisible = true;
            UpdateShowTitleAndIconByPublisherTypeEnum();
            LocalUserInfoController.Instance.SetLocalModeUserData();
            StartNetworkingSorting.Instance.Start();

            var dc = DirecterServer.Instance;

            Webload();
        }

        /// <summary>
        /// 如果有公告则显示公告页
        /// </summary>
        private void Webload()
        {
            // Loads the announcement state first, because isFirst is read right after. The notice
            // window is shown modeless and centred on this window.
            WebLoadCtr.LoadWebLoadCtr();
            if (WebLoadCtr.isFirst)
            {
                CNPlatfromWindow windlowVice = new CNPlatfromWindow();
                windlowVice.Owner = this;
                windlowVice.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                windlowVice.Show();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Nothing is added to the base closing behaviour, so closing is never cancelled here.
            base.OnClosing(e);
        }
    }
}
