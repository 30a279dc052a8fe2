/*
 * Builds the XAML-defined content of this user control in its constructor; its Loaded and
 * radio-button Checked handlers run no code when raised.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MagicTeacher.Views
{
    /// <summary>
    /// PEPResources.xaml 的交互逻辑
    /// </summary>
    public partial class PEPResources : UserControl
    {
        public PEPResources()
        {
            InitializeComponent();

        }

        private void PEPResources_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RadioBtn_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
