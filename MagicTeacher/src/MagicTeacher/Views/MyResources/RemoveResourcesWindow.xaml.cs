/*
 * A confirmation dialog for deleting a resource. Confirm invokes OnDeleteConfirm, if it is set,
 * and closes. Close and cancel only close. One constructor keeps the XAML prompt text and the
 * other replaces it with the given text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MagicTeacher.Views.MyResources
{
    /// <summary>
    /// RemoveResourcesWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RemoveResourcesWindow : Window
    {
        //删除资源项回调
        public RemoveResourcesItemDelegate OnDeleteConfirm;

        public RemoveResourcesWindow()
        {
            InitializeComponent();
            //不在任务栏显示
            this.ShowInTaskbar = false;
        }
        //是否删除提示
        public RemoveResourcesWindow(string sPrompt)
        {
            InitializeComponent();
            this.tbPrompt.Text = sPrompt;
            //不在任务栏显示
            this.ShowInTaskbar = false;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (null != OnDeleteConfirm)
            {
                OnDeleteConfirm();
            }
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            //不删除资源
            this.NotRemoveResources();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //不删除资源
            this.NotRemoveResources();
        }

        private void NotRemoveResources()
        {
            this.Close();
        }

    }
}
