/*
 * Update prompt that logs the given message, shows it (or a built-in default text when it is null
 * or empty), and then blocks in a modal ShowDialog; its agree button quits the application through
 * App.instence.AppQuit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
namespace MagicTeacher
{
    /// <summary>
    /// UpdatePromptDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePromptDialog : Window
    {
        public UpdatePromptDialog()
        {
            InitializeComponent();
        }

        public void SetText(string sMsg)
        {
            LogHelper.Log(sMsg);
            if (string.IsNullOrEmpty(sMsg))
                this.tbText.Text = "检测到魔法园丁新版本客户端： \r\n优化课件体验；\r\n增加几种功能；\r\n将为您自动升级，无需等待安装；";
            else
                this.tbText.Text = sMsg;

            // SetText does not return until this dialog closes, because ShowDialog is modal.
            this.ShowDialog();
        }
        

        private void btn_Agree_Click(object sender, RoutedEventArgs e)
        {
            App.instence.AppQuit();
        }

    }
}
