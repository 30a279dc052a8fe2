/*
 * Hosts the personal centre screen by swapping the contents of one grid between a profile view and
 * an edit form. Init creates a single PersonalUserInfo and keeps it. Its edit event builds a new
 * PersonalEditInfo pre-filled with the current values. The editor's save event puts the same
 * profile view back, updates its labels and refreshes the user name in the main title bar. The
 * return button only raises OnReturnClick for whatever hosts this control.
 */
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.Other.PersonalCenter
{
    /// <summary>
    /// PersonalCenter.xaml 的交互逻辑
    /// </summary>
    public partial class PersonalCenter : UserControl
    {
        public PersonalCenter()
        {
            InitializeComponent();
            Init();

            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_个人中心, "", "");
        }

        /// <summary>
        /// Kept so the same profile view, with its state, can be shown again after editing.
        /// </summary>
        private PersonalUserInfo m_PersonalUserInfo;
        public event PersonalCenterDelegate OnReturnClick;
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            if (OnReturnClick != null)
            {
                OnReturnClick();
            }
        }

        void Init()
        {
            m_PersonalUserInfo = new PersonalUserInfo();
            m_PersonalUserInfo.OnEditInfoClick += new PersonalUserInfoDelegate(DoEditInfoClick);
            gPersonlContent.Children.Clear();
            gPersonlContent.Children.Add(m_PersonalUserInfo);
        }

        private void DoEditInfoClick(string sNickName, string sName, string sSex)
        {
            // A new editor is built on each edit, and its handler is hooked to that instance only.
            PersonalEditInfo okPersonalEditInfo = new PersonalEditInfo(sNickName, sName, sSex);
            okPersonalEditInfo.OnBtnSaveClick += new PersonalEditInfoDelegate(DoBtnSaveClick);
            gPersonlContent.Children.Clear();
            gPersonlContent.Children.Add(okPersonalEditInfo);
        }

        void DoBtnSaveClick(string sNickName, string sName, string sSex)
        {
            gPersonlContent.Children.Clear();
            gPersonlContent.Children.Add(m_PersonalUserInfo);
            // Update only rewrites the labels; the profile view does not re-read the shared user
            // info here.
            m_PersonalUserInfo.Update(sNickName, sName, sSex);
            MainWindow.instance.titleBar.SetUserName();
        }
    }
}
