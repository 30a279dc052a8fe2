/*
 * Dialog shown after a failed publish, owned by and centered on the main window, that reports the
 * user's choice through DialogResult. The close and continue-edit buttons both return true; the
 * return-to-list button returns false.
 */
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.CombinedWare
{
    /// <summary>
    /// CombinationCoursewarePublishFailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CombinationCoursewarePublishFailWindow : Window
    {
        public CombinationCoursewarePublishFailWindow()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            base.Owner = MainWindow.instance;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws InvalidOperationException unless the window was opened
            // with ShowDialog.
            base.DialogResult = true;
            this.Close();
        }

        private void ContinueEditBtn_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = true;
            this.Close();
        }

        private void ReturnListBtn_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = false;
            this.Close();
        }
    }
}
