/*
 * Shows a prompt window with one of several panels: a plain message, an update-failure panel, a
 * quit panel, a lost-PPT notice, or a PPT choice that reports back to the caller. Each entry
 * method sets the panels' visibility before showing the window. SetText and OpenGetPPTLost block
 * in ShowDialog until the window closes, while ShowText returns at once. The button handlers close
 * the window, quit or restart the app through App.instence, or open a server page first.
 */
using System.Windows;

using System.Windows.Controls;
using BraneTor;
using MagicTeacher.Views.Other.FloatingWindow;
using MagicTeacher.Views.Other.Tools;

namespace MagicTeacher
{
    /// <summary>
    /// WindowPromptDialog.xaml 的交互逻辑
    /// </summary>
    public partial class WindowPromptDialog : Window
    {
        /// <summary>
        /// OpenGetPPTLost stores a callback of this type, and btn_GetPPTLost calls it with "PPT".
        /// </summary>
        public delegate void ClickBtn(string sBtn);

        private ClickBtn m_OnClickBtn;

        public WindowPromptDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// nType picks the panel: 0 shows the message panel, 1 the update-failure panel and 2 the
        /// quit panel. Any other value leaves those three unchanged. The message text is set and
        /// OpenPPtLost is hidden in every case. GetPPtLost is never touched here.
        /// </summary>
        public void SetText(string sMsg, int nType = 0)
        {
            tbMsg.Text = sMsg;
            OpenPPtLost.Visibility = Visibility.Hidden;
            if (nType == 0)
            {
                gQuit.Visibility = Visibility.Hidden;
                stpPrompt.Visibility = Visibility.Visible;
                gUpdateFail.Visibility = Visibility.Hidden;
            }

            if (nType == 1)
            {
                gQuit.Visibility = Visibility.Hidden;
                stpPrompt.Visibility = Visibility.Hidden;
                gUpdateFail.Visibility = Visibility.Visible;
            }

            if(nType == 2)
            {
                stpPrompt.Visibility = Visibility.Hidden;
                gUpdateFail.Visibility = Visibility.Hidden;
                gQuit.Visibility = Visibility.Visible;
            }

       
            // Blocks the caller until the window is closed by one of the buttons.
            ShowDialog();
        }

        /// <summary>
        /// Uses the modeless Show, so the caller continues while the lost-PPT notice stays open.
        /// </summary>
        public void ShowText()
        {
            stpPrompt.Visibility = Visibility.Hidden;
            gUpdateFail.Visibility = Visibility.Hidden;
            gQuit.Visibility = Visibility.Hidden;

            OpenPPtLost.Visibility = Visibility.Visible;
            Show();
        }

        /// <summary>
        /// The callback is stored before ShowDialog because btn_GetPPTLost fires while the modal
        /// loop is running. A null callback is allowed and is simply skipped.
        /// </summary>
        public void OpenGetPPTLost(ClickBtn oClickBtn)
        {
            m_OnClickBtn = oClickBtn;
            gQuit.Visibility = Visibility.Hidden;
            stpPrompt.Visibility = Visibility.Hidden;
            gUpdateFail.Visibility = Visibility.Hidden;
            OpenPPtLost.Visibility = Visibility.Hidden;
            GetPPtLost.Visibility = Visibility.Visible;

            ShowDialog();
        }

        private void btn_Quit_Click(object sender, RoutedEventArgs e)
        {
            //强制退出
            App.instence.AppQuit();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btn_Restart_Click(object sender, RoutedEventArgs e)
        {
            //退出并打开
            App.instence.UserQuit();
        }

        private void btn_Open_Click(object sender, RoutedEventArgs e)
        {
            //强制退出
            ChangeToServerUrl.OpenOrgUrl();
            App.instence.AppQuit();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btn_Confirm_Click(object sender, RoutedEventArgs e)
        {
            App.instence.AppQuit();
        }
        /// <summary>
        /// Resets the shared update object's isUpdateFailed flag before closing, so it no longer
        /// reads as failed.
        /// </summary>
        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            StartNetworkingSorting.Instance.updateToServer.isUpdateFailed = false;
            Close();
        }

        /// <summary>
        /// The callback runs while the dialog is still open, and Close follows.
        /// </summary>
        private void btn_GetPPTLost(object sender, RoutedEventArgs e)
        {
            if (m_OnClickBtn != null)
            {
                m_OnClickBtn("PPT");
            }

            Close();
        }

        private void btn_GetPPTHelp(object sender, RoutedEventArgs e)
        {
            //打开安装引导
            CloseDialog();
        }

        /// <summary>
        /// Opens the install guide page, hides the floating window and the paint menu, then closes
        /// this dialog.
        /// </summary>
        private void CloseDialog()
        {
            //打开安装引导
            ChangeToServerUrl.OpenInstallHelp();
            FloatingWindow.instance.HideFloating();
            PaintMenu.instance.HideMenu();
            Close();
        }
    }
}
