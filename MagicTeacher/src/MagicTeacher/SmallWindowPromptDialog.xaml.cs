/*
 * Confirmation dialog whose confirm button quits the whole application through
 * App.instence.AppQuit, while its cancel and close buttons only close this window and leave the
 * application running.
 */
using MagicTeacher;
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher
{
    /// <summary>
    /// SmallWindowPromptDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SmallWindowPromptDialog : Window
    {
        public SmallWindowPromptDialog()
        {
            InitializeComponent();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            App.instence.AppQuit();
        }
        
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
