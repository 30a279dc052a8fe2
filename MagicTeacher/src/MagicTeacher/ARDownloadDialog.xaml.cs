/*
 * Dialog offering the AR card download. Building it records a screen view. One button opens the AR
 * card link in a browser and logs an event, showing a red error hint if that fails. The other
 * button closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MagicTeacher
{
    /// <summary>
    /// ARDownloadDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ARDownloadDialog : Window
    {
        public ARDownloadDialog()
        {
            InitializeComponent();
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_AR卡片, "", "");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            bool ret = false;
            string errorMsg = "浏览器异常";
            try
            {
                ret = FileHelper.OpenWebBrowserSafely(ChangeToServerUrl.GerUrlForARCard());
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_AR卡片-立即下载AR卡片");
            }
            catch (System.Exception ex)
            {
                ret = false;
                errorMsg = "浏览器异常：" + ex.Message + "\r\n";
                errorMsg += "请复制链接，尝试更换其他浏览器下载~";
            }
            // This is reached both when the browser helper returns false and when it throws; only
            // a throw adds the exception text and the copy-link advice.
            if (ret == false)
            {
                tbHint.Foreground = new SolidColorBrush(Colors.Red);
                tbHint.Text = errorMsg;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
