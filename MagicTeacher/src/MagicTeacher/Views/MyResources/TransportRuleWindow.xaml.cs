/*
 * A window that only loads its XAML and closes when its close button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.MyResources
{
    /// <summary>
    /// TransportRuleWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TransportRuleWindow : Window
    {
        public TransportRuleWindow()
        {
            this.InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
