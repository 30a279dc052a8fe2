/*
 * Shows a web page whose URL is built from a server template and the current user's app user ID,
 * hosted inside the window's main grid. Both close buttons first tear the page viewer down and
 * then close the window.
 */
using System.Windows;

namespace MagicTeacher.Views.Other.RewardPoints
{
    /// <summary>
    /// RewardPointsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RewardPointsWindow : Window
    {
        WebPageViewer m_WebViewer = null;

        public RewardPointsWindow()
        {
            InitializeComponent();

            // string.Format puts the user's appUserID into the placeholder of the template URL
            // that ChangeToServerUrl returns.
            string strUrl = string.Format(ChangeToServerUrl.GetUrlForRewardPointsIntroductionPage(), BraneTor.ClientToServer.Instance.GetUserInfo().appUserID);
            m_WebViewer = new WebPageViewer(strUrl);
            
            gdMain.Children.Add(m_WebViewer);
        }

        private void btnClickClose_Click(object sender, RoutedEventArgs e)
        {
            DoCloseWebViewer();

            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DoCloseWebViewer();

            this.Close();
        }

        /// <summary>
        /// Calls ClosePage, removes the viewer from the grid and clears the field. The null check
        /// makes any later call do nothing, so the viewer is closed at most once.
        /// </summary>
        private void DoCloseWebViewer()
        {
            if (m_WebViewer != null)
            {
                m_WebViewer.ClosePage();
                gdMain.Children.Clear();
                m_WebViewer = null;
            }
        }
    }
}
