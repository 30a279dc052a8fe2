/*
 * Settings panel that shows account details, device count, bound book, version and cache size, and
 * opens the dialogs and pages that change them. The constructor fills the labels from
 * UserMsgToServer and DeviceToServer, then adjusts the layout for the publisher type and user
 * flag. Dialogs report back through events (device count, cache cleared, web dialog closed), and
 * the handlers re-read state through the dispatcher to refresh labels. Most buttons also log an
 * analytics event, and the return button raises OnSettingViewReturn for the hosting view to
 * handle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BraneTor;
using System.Diagnostics;

namespace MagicTeacher
{
    /// <summary>
    /// 设置界面（绑定码、检查更新、清除缓存）
    /// </summary>
    public partial class SettingView : UserControl
    {
        /// <summary>
        /// Owner for web dialogs, captured in the click handlers; btnBinding_Click stores it before
        /// the asynchronous bind request so DoShowBinding can set the owner when its callback
        /// arrives later.
        /// </summary>
        private Window m_ThisWindow;

        public SettingView()
        {
            InitializeComponent();
            SetMsg();

            UpdateShowByPublisher();

            // Runs after UpdateShowByPublisher, so a user flag of 1 collapses the AR lock panel
            // even when the publisher branch has already made it Hidden.
            UserTypeSetting();

            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_设置, "", "");
        }

        private void UserTypeSetting()
        {
            if(UserMsgToServer.Instance.userInfo.app_user_flag == 1)
            {
                this.stpARLockCourseware.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 根据出版社更新显示
        /// </summary>
        private void UpdateShowByPublisher()
        {
            // Common and the first pair push the content down by 50; the other pair pulls it up by
            // 50, hides the login info, AR lock and privacy entries, and relabels the about
            // button. Any other publisher value keeps the XAML layout.
            PublisherTypeEnum publisher = ChangeToServerUrl.PublisherType;
            switch (publisher)
            {
                case PublisherTypeEnum.Common:
                case PublisherTypeEnum.PEP:
                    this.gPersonlContent.Margin = new Thickness(0, 50, 0, 0);
                    break;
                case PublisherTypeEnum.AldaDexTORRAVIO:
                case PublisherTypeEnum.AldaDexPEP:
                    this.gPersonlContent.Margin = new Thickness(0, -50, 0, 0);
                    this.stpLoginInfoRoot.Visibility = Visibility.Hidden;
                    this.stpARLockCourseware.Visibility = Visibility.Hidden;
                    this.btnAbout.Content = "关于我们";
                    this.btnPrivacy.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 设置绑定号、微信昵称、手机号
        /// </summary>
        private void SetMsg()
        {
            UserInfo userInfo = UserMsgToServer.Instance.userInfo;
            this.tblWeChatName.Text = userInfo.nickName;
            this.tblPhoneNum.Text = userInfo.phoneNum;

            // SetMsg is called both at construction and after a user-info refresh, so every label
            // here must be rebuilt from current data rather than appended to.
            this.SetDeviceNumText();

            string sBindBookName = UserMsgToServer.Instance.userInfo.GetBindBookName();
            // An empty bound-book name leaves the label's previous or XAML-defined text in place
            // instead of blanking it.
            if (!string.IsNullOrEmpty(sBindBookName))
            {
                this.lblBindText.Content = sBindBookName;
            }

            this.lblVerText.Content = ApplicationInfo.version;

            this.SetTextCache();
        }

        private void SetDeviceNumText()
        {
            // Reads the live count of DeviceToServer.deviceMsg, so calling this again after a
            // device is removed updates the text.
            this.lblDevice.Content = "已经绑定" + DeviceToServer.deviceMsg.Count + "设备";
        }

        private void SetTextCache()
        {
            this.lblCacheText.Content = GetCacheSumNum();
        }

        #region private Methods
        private string GetCacheSumNum()
        {
            float fCacheNum = CoursewareCache.GetCoursewareCacheSize();
            // The float is rounded to two decimals and given an " M" suffix; for example, a size
            // of 12.3456 becomes "12.35 M".
            string str = Math.Round(fCacheNum, 2) + " M";

            return str;
        }

        private void DoShowBinding(string sUrl)
        {
            // The bind request's callback passes the URL here; when it is empty, no dialog opens.
            // BeginInvoke queues the dialog onto this control's dispatcher, where WPF windows are
            // created.
            if (!string.IsNullOrEmpty(sUrl))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!string.IsNullOrWhiteSpace(sUrl))
                    {
                        WebDialog wb = new WebDialog(sUrl);
                        // Removing the handler before adding it leaves exactly one subscription to
                        // DoCloseClick.
                        wb.OnCloseClick -= this.DoCloseClick;
                        wb.OnCloseClick += this.DoCloseClick;
                        wb.Owner = this.m_ThisWindow;
                        wb.ShowDialog();
                    }
                }));
            }
        }

        private void DoCloseClick()
        {
            // Once the bind page closes, user info is fetched again from the server, because
            // binding may have changed the bound book.
            UserMsgToServer.Instance.GetUserInfoPost(GetUserInfoRes);
        }

        private void GetUserInfoRes()
        {
            // The result is applied on the dispatcher, then SetMsg refreshes every label from the
            // new data.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UserMsgToServer.Instance.userInfoToServer.SetUserInfo();
                SetMsg();
            }));
        }
        #endregion
        #region Events
        public delegate void SettingViewReturn();
        public event SettingViewReturn OnSettingViewReturn;
        #endregion
        #region Event Methods
        /// <summary>
        /// Raises OnSettingViewReturn so the host can navigate away; with no subscriber the click
        /// does nothing.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnSettingViewReturn != null)
            {
                this.OnSettingViewReturn();
            }
        }
        #endregion
        #region Private Methods
        private void btnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            string sPhoneNum = UserMsgToServer.Instance.userInfo.phoneNum;
            // The find-password dialog is reused with the current phone number and a changed
            // title. ShowDialog blocks, so the event is logged after the dialog closes.
            FindPasswordDialog fd = new FindPasswordDialog(sPhoneNum);
            fd.tbTitle.Text = "修改密码";
            fd.Owner =  Window.GetWindow(this);

            fd.ShowDialog();

            GoogleAnalytics.Instance.LogEventBatch("PC2.1_设置-修改密码");
        }

        private void btnBinding_Click(object sender, RoutedEventArgs e)
        {
            // Captured now because DoShowBinding runs later from the request callback and needs an
            // owner.
            this.m_ThisWindow = Window.GetWindow(this);

            UserMsgToServer.Instance.userBindBook.SendPost(this.DoShowBinding);
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_设置-绑定");
        }

        private void btnHowGetBindingCode_Click(object sender, RoutedEventArgs e)
        {
            this.ShowWebBrower(ChangeToServerUrl.GetHowToGetBinding());
        }

        private void ShowWebBrower(string sUrl)
        {
            this.m_ThisWindow = Window.GetWindow(this);

            WebDialog wb = new WebDialog(sUrl);
            wb.Owner = this.m_ThisWindow;
            wb.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wb.ShowDialog();
        }

        private void btnDevice_Click(object sender, RoutedEventArgs e)
        {
            RemoveDeviceDialog dlg = new RemoveDeviceDialog();
            dlg.Owner =  Window.GetWindow(this);
            // The dialog raises OnChangeDeviceNum after a removal, and the label is then recounted
            // on the dispatcher.
            dlg.OnChangeDeviceNum -= this.ChangeTextDevice;
            dlg.OnChangeDeviceNum += this.ChangeTextDevice;
            dlg.ShowDialog();
        }

        private void ChangeTextDevice()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.SetDeviceNumText();
            }));
        }

        private void btnClearCache_Click(object sender, RoutedEventArgs e)
        {
            // A new dialog is created and subscribed for each click. The cache label refresh runs
            // during ShowDialog, before the event is logged.
            SettingCache dlg = new SettingCache();
            dlg.OnSettingCacheSuccess += this.DoSettingCacheSuccess;
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_设置-清除缓存");
        }

        private void DoSettingCacheSuccess()
        {
            this.SetTextCache();
        }

        private void btnCheckVer_Click(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_设置-检查更新");
        }

        private void btnOpinion_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://wj.qq.com/s/2086121/8c0e");

            GoogleAnalytics.Instance.LogEventBatch("PC2.1_设置-意见反馈");
        }

        private void btnUserQuit_Click(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_设置-退出登录");
            App.instence.UserQuit();
        }

        private void btnQus_Click(object sender, RoutedEventArgs e)
        {
            PublisherTypeEnum publisher = ChangeToServerUrl.PublisherType;
            // Each publisher pair gets its own FAQ page in the in-app web dialog; other values
            // open nothing.
            switch (publisher)
            {
                case PublisherTypeEnum.Common:
                case PublisherTypeEnum.PEP:
                    this.ShowWebBrower(ChangeToServerUrl.GetCommonQuestion());
                    break;
                case PublisherTypeEnum.AldaDexTORRAVIO:
                case PublisherTypeEnum.AldaDexPEP:
                    this.ShowWebBrower(ChangeToServerUrl.GetCommonAldaDexQuestion());
                    break;
                default:
                    break;
            }
        }

        private void btnAgree_Click(object sender, RoutedEventArgs e)
        {
            this.ShowWebBrower(ChangeToServerUrl.GetAgreementPC());
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            PublisherTypeEnum publisher = ChangeToServerUrl.PublisherType;
            switch (publisher)
            {
                case PublisherTypeEnum.Common:
                case PublisherTypeEnum.PEP:
                    // Unlike the FAQ and agreements, the about pages open through Process.Start
                    // with the system's default handler instead of the in-app WebDialog.
                    Process.Start(ChangeToServerUrl.GetAboutMagicTeacher());
                    break;
                case PublisherTypeEnum.AldaDexTORRAVIO:
                case PublisherTypeEnum.AldaDexPEP:
                    Process.Start(ChangeToServerUrl.GetAboutAldaDex());
                    break;
                default:
                    break;
            }
        }

        private void btnPrivacy_Click(object sender, RoutedEventArgs e)
        {
            this.ShowWebBrower(ChangeToServerUrl.GetPrivacyAgreementPC());
        }

        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            // The user's app id is appended as the final query value, and the page opens in the
            // default browser; btnReport_Click builds its URL the same way.
            String userId = UserMsgToServer.Instance.userInfo.appUserID;
            String url = "http://system.eduyun.cn/bmp-web/getSpAppDetail_index?appId=YOUR_APP_ID&userId=" + userId;
            Process.Start(url);
        }

        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            String userId = UserMsgToServer.Instance.userInfo.appUserID;
            String url = "http://system.eduyun.cn/bmp-web/sysAppReport/appReport?appId=YOUR_APP_ID&userId=" + userId;
            Process.Start(url);
        }
        #endregion
    }
}
