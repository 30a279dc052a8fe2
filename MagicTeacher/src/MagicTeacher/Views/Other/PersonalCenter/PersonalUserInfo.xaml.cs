/*
 * Shows the logged-in user's profile from the shared user info object: avatar, VIP or business
 * badges, points, nickname, real name and sex. It also opens dialogs for binding codes, school
 * settings and reward points. Init reads the shared object at construction, and again after the
 * binding web dialog closes. At that point the user info is fetched from the server and applied
 * with SetUserInfo, and Init re-reads it. The edit button passes the current label contents up,
 * and Update writes saved values back into the labels without re-reading the shared object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MagicTeacher.Views.Other.PersonalCenter
{
    /// <summary>
    /// PersonalUserInfo.xaml 的交互逻辑
    /// </summary>
    public partial class PersonalUserInfo : UserControl
    {
        public PersonalUserInfo()
        {
            InitializeComponent();
            Init();
        }

        private BraneTor.UserInfo m_UserInfo;
        void Init()
        {
            // The deadline stays hidden unless the VIP branch below shows it.
            tbDeadline.Visibility = Visibility.Hidden;
            m_UserInfo = BraneTor.UserMsgToServer.Instance.userInfo;
            string sDir = BraneTor.EnvironmentPath.persistentUserPath;
            if (!string.IsNullOrEmpty(m_UserInfo.mUrl))
            {
                // bOK records whether the URL could be parsed and the image initialised; on
                // failure the current icon is kept.
                bool bOK = true;
                BitmapImage oImg = new BitmapImage();
                try
                {
                    oImg.BeginInit();
                    oImg.UriSource = new Uri(m_UserInfo.mUrl, UriKind.Absolute);
                    oImg.EndInit();
                }
                catch
                {
                    bOK = false;
                }
                // Invoke runs synchronously on the UI thread, so the icon is set before the rest
                // of Init runs.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (bOK)
                    {
                        imgUserIcon.Source = oImg;
                    }
                }));
            }

            // Flag 1 shows the VIP badge and expiry and collapses the lock panel, flag 3 shows the
            // business label, and any other flag changes neither.
            if (m_UserInfo.app_user_flag == 1)
            {
                imgIsVIP.Visibility = Visibility.Visible;
                tbDeadline.Visibility = Visibility.Visible;
                // Keeps only the text before the first space of vipEndTime, dropping a time part
                // after it.
                tbDeadline.Text = "VIP有效期至：" + m_UserInfo.vipEndTime.Split(" ".ToCharArray())[0];
                stpLockPanel.Visibility = Visibility.Collapsed;
            }
            else if(m_UserInfo.app_user_flag == 3)
            {
                lblIsBusiness.Visibility = Visibility.Visible;
            }

            lblPoints.Content = m_UserInfo.points;
            lblNickName.Content = m_UserInfo.nickName;
            lblName.Content = m_UserInfo.realName;
            lblSex.Content = m_UserInfo.sexStr;


            //调研现在不要限制绑定码.
            switch (ChangeToServerUrl.PublisherType)
            {
                // For these two publisher types the lock panel is hidden whatever the user flag
                // is; Hidden still keeps its layout space, while Collapsed does not.
                case PublisherTypeEnum.AldaDexPEP:
                case PublisherTypeEnum.AldaDexTORRAVIO:
                    stpLockPanel.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }

        public event PersonalUserInfoDelegate OnEditInfoClick;
        private void btnEditInfo_Click(object sender, RoutedEventArgs e)
        {
            if (OnEditInfoClick != null)
            {
                // The label contents are cast to strings, and these are the values Init and Update
                // put there.
                OnEditInfoClick((string)lblNickName.Content, (string)lblName.Content, (string)lblSex.Content);
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_个人信息-编辑");
            }
        }

        public void Update(string sNickName, string sName, string sSex)
        {
            lblNickName.Content = sNickName;
            lblName.Content = sName;
            lblSex.Content = sSex;
        }

        private Window m_ThisWindow;
        WebDialog m_Dialog;
        /// <summary>
        /// Callback passed to SendPost; the dialog is created through the dispatcher, and an empty
        /// URL opens nothing.
        /// </summary>
        void DoShowBinding(string sUrl)
        {
            if (string.IsNullOrEmpty(sUrl) == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        m_Dialog = new WebDialog(sUrl);
                        // Removing before adding keeps a single close handler on the dialog.
                        m_Dialog.OnCloseClick -= new WebDialogDelegate(DoCloseClick);
                        m_Dialog.OnCloseClick += new WebDialogDelegate(DoCloseClick);
                        // m_ThisWindow is captured when the button is clicked, before the request
                        // is sent.
                        m_Dialog.Owner = m_ThisWindow;
                        m_Dialog.ShowDialog();
                    }));
            }
        }
        private void btnBindingCode_Click(object sender, RoutedEventArgs e)
        {
            m_ThisWindow = Window.GetWindow(this);
            BraneTor.UserMsgToServer.Instance.userBindBook.SendPost(DoShowBinding);
        }

        void DoCloseClick()
        {
            // Once the binding page closes, the user info is fetched again, since the binding may
            // have changed the account.
            BraneTor.UserMsgToServer.Instance.GetUserInfoPost(GetUserInfoRes);
        }

        void GetUserInfoRes()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Applies the fetched server data to the shared user info first, so that Init
                // shows the new values.
                BraneTor.UserMsgToServer.Instance.userInfoToServer.SetUserInfo();
                Init();
            }));
        }

        private void HowGetBindingCode_Click(object sender, RoutedEventArgs e)
        {
            m_ThisWindow = Window.GetWindow(this);
            string sUrl = ChangeToServerUrl.GetHowToGetBinding();
            WebDialog oWebDialog = new WebDialog(sUrl);
            oWebDialog.Owner = m_ThisWindow;
            oWebDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            oWebDialog.ShowDialog();
        }

        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            Window oWindow = Window.GetWindow(this);

            SetSchoolWindow window = new SetSchoolWindow();
            window.Owner = oWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        private void btnScore_Click(object sender, RoutedEventArgs e)
        {
            RewardPoints.RewardPointsWindow window = new RewardPoints.RewardPointsWindow();
            // Sized to match the main window rather than sized from its own content.
            window.Height = MainWindow.instance.Height;
            window.Width = MainWindow.instance.Width;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
        }
    }
}
