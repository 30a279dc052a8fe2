/*
 * Dialog for abandoning the combined courseware being edited, owned by and centered on the main
 * window. Only the confirm button tells the CoursewareCombination instance to cancel the current
 * edit panel; the close and cancel buttons just close.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.CombinedWare
{
    /// <summary>
    /// CancleEditCombinedCoursewareWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CancleEditCombinedCoursewareWindow : Window
    {
        public CancleEditCombinedCoursewareWindow()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            // Setting the owner keeps the dialog above the main window and lets CenterOwner place
            // it.
            base.Owner = MainWindow.instance;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SureDeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            CoursewareCombination.GetInstance(String.Empty, null).SureCancleCurrentEditPanel();
            this.Close();
        }

        private void CancleDeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
