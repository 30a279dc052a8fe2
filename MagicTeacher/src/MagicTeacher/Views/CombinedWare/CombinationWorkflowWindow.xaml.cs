using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.CombinedWare
{
    /// <summary>
    /// CombinationWorkflowWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CombinationWorkflowWindow : Window
    {
        public CombinationWorkflowWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because it needs gridTorravio and gridPep to exist.
            PublisherVersionInit();
            this.ShowInTaskbar = false;
            base.Owner = MainWindow.instance;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// TORRAVIO and AldaDexTORRAVIO show the TORRAVIO hint; PEP and AldaDexPEP show the PEP hint. Any other
        /// publisher type leaves both grids as the XAML sets them.
        /// </summary>
        private void PublisherVersionInit()
        {
            bool platform = ChangeToServerUrl.isTorravioPublisher;
            switch (ChangeToServerUrl.PublisherType)
            {
                case PublisherTypeEnum.TORRAVIO:
                    gridTorravio.Visibility = Visibility.Visible;
                    gridPep.Visibility = Visibility.Collapsed;
                    break;
                case PublisherTypeEnum.PEP:
                    gridTorravio.Visibility = Visibility.Collapsed;
                    gridPep.Visibility = Visibility.Visible;
                    break;
                case PublisherTypeEnum.AldaDexTORRAVIO:
                    gridTorravio.Visibility = Visibility.Visible;
                    gridPep.Visibility = Visibility.Collapsed;
                    break;
                case PublisherTypeEnum.AldaDexPEP:
                    gridTorravio.Visibility = Visibility.Collapsed;
                    gridPep.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This button only closes the hint. It starts no new combined lesson itself.
        /// </summary>
        private void btnNewCombinedWare_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
