/*
 * Edits nickname, real name and sex, then saves them to the server. The constructor fills the
 * fields and, when the shared user info has a URL, loads its avatar. On save, OnBtnSaveClick is
 * raised at once with the untrimmed text. The trimmed values are then written into the shared user
 * info, an upload starts and a progress prompt appears. When the server answers, DoUpUserInfoEnd
 * unhooks itself and, only on success, raises OnBtnSaveClick again. In every case it closes the
 * prompt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MagicTeacher.Views.Other.PersonalCenter
{
    /// <summary>
    /// PersonalEditInfo.xaml 的交互逻辑
    /// </summary>
    public partial class PersonalEditInfo : UserControl
    {

        public PersonalEditInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the exact string "True" counts as success; any other message skips the event but
        /// still closes the progress prompt.
        /// </summary>
        void DoUpUserInfoEnd(string sMsg)
        {
            BraneTor.UserMsgToServer.Instance.userInfoToServer.OnUpUserInfoEnd -= new BraneTor.UserInfoToServer.UpUserInfoEnd(DoUpUserInfoEnd);
            // The result may arrive off the UI thread, so the text boxes are read and the event is
            // raised through the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (sMsg.Equals("True"))
                {
                    if (OnBtnSaveClick != null)
                    {
                        OnBtnSaveClick(tbNickName.Text, tbName.Text, m_Sex);
                    }
                }
                BraneTor.PromptingUser.Instance.Close();
            }));
        }

        public PersonalEditInfo(string sNickName,string sName, string sSex)
            : this()
        {
            tbName.Text = sName;
            tbNickName.Text = sNickName;
            BraneTor.UserInfo mUserInfo = BraneTor.UserMsgToServer.Instance.userInfo;
            string sDir = BraneTor.EnvironmentPath.persistentUserPath;
            if (!string.IsNullOrEmpty(mUserInfo.mUrl))
            {
                // A null result leaves the image set in XAML.
                BitmapFrame bitmapFrame = FileHelper.LoadImageFromUri(mUserInfo.mUrl);
                if (bitmapFrame != null)
                {
                    imgUserIcon.Source = bitmapFrame;
                }
            }
            // Only the exact strings "男" and "女" preselect a radio button; for any other value
            // m_Sex stays null until the user picks one.
            if ("男".Equals(sSex))
            {
                rbMan.IsChecked = true;
                m_Sex = "男";
            }
            else if ("女".Equals(sSex))
            {
                rbWomen.IsChecked = true;
                m_Sex = "女";
            }
        }

        public event PersonalEditInfoDelegate OnBtnSaveClick;
        private string m_Sex;
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (OnBtnSaveClick != null)
            {
                // The container swaps back to the profile view on this call, before the upload has
                // started.
                OnBtnSaveClick(tbNickName.Text, tbName.Text, m_Sex);
                string sNickName = tbNickName.Text.Trim();
                string sName = tbName.Text.Trim();

                // The trimmed values go into the shared user info object that the upload reads
                // from.
                BraneTor.UserMsgToServer.Instance.userInfo.ChangeUserBaseInfo(sNickName, sName, m_Sex, null, null, null);
                // The shared server object reports the upload result through this event, which is
                // hooked for this save only: DoUpUserInfoEnd unhooks it.
                BraneTor.UserMsgToServer.Instance.userInfoToServer.OnUpUserInfoEnd += new BraneTor.UserInfoToServer.UpUserInfoEnd(DoUpUserInfoEnd);
                BraneTor.UserMsgToServer.Instance.userInfoToServer.UpdateUserBaseInfoToServer();

                GoogleAnalytics.Instance.LogEventBatch("PC2.1_个人信息-保存信息修改");
                BraneTor.PromptingUser.Instance.ShowImageCirle("保存中", 3);
            }
        }

        /// <summary>
        /// Maps the checked radio button, by its XAML name, to the sex string that is sent on save.
        /// </summary>
        private void RadioGroup_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton senders = (RadioButton)sender;
            if (senders.Name.Equals("rbMan"))
            {
                m_Sex = "男";
            }
            else if (senders.Name.Equals("rbWomen"))
            {
                m_Sex = "女";
            }
        }
    }
}
