/*
 * Hint dialog owned by and centered on the main window. Confirming calls
 * UpdateCombinationPanel(true, false, null) on the CoursewareCombination instance and then closes;
 * cancelling closes with no change.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.CombinedWare
{
    /// <summary>
    /// CombinedCoursewareHintInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CombinedCoursewareHintInfoWindow : Window
    {
        public CombinedCoursewareHintInfoWindow()
        {
            InitializeComponent();
            // Off the taskbar, so the dialog shows only as a child of the main window.
            this.ShowInTaskbar = false;
            base.Owner = MainWindow.instance;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        private void ShowHintInfoBgSureBtn_Click(object sender, RoutedEventArgs e)
        {
            CoursewareCombination.GetInstance(String.Empty, null).UpdateCombinationPanel(true, false, null);
            this.Close();
        }

        private void ShowHintInfoBgCancleBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
