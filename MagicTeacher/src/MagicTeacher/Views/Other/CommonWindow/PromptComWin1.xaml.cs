/*
 * Shows the given message in a window whose button closes it; ResInHistoryItem sets its owner and
 * opens it modally with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.Other.CommonWindow
{
    /// <summary>
    /// PromptComWin1.xaml 的交互逻辑
    /// </summary>
    public partial class PromptComWin1 : Window
    {
        /// <summary>
        /// 显示文本
        /// </summary>
        /// <param name="sPrompt"></param>
        public PromptComWin1(string sPrompt)
        {
            InitializeComponent();
            tbPrompt.Text = sPrompt;
        }

        private void btn_Know_Click(object sender, RoutedEventArgs e)
        {
            // Closing also ends the caller's ShowDialog.
            this.Close();
        }
    }
}
