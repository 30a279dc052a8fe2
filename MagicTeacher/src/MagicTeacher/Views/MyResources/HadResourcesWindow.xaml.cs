/*
 * A topmost dialog that tells the user a resource already exists and records their choice on the
 * TransportWindow given to InitData. The choice is recorded by subscribing a handler to its
 * OnReCoverClick that returns true to overwrite or false not to. InitData must run before any
 * button is clicked, since every button handler uses m_UploadWin.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MagicTeacher.Views.MyResources
{
    /// <summary>
    /// HadResourcesWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HadResourcesWindow : Window
    {
        private TransportWindow m_UploadWin;

        public HadResourcesWindow()
        {
            this.InitializeComponent();

            this.Topmost = true;

            //不在任务栏显示
            this.ShowInTaskbar = false;
        }

        public void InitData(TransportWindow oWindow, string sName)
        {
            this.m_UploadWin = oWindow;

            // Names longer than 10 characters are cut to 10 plus "...", or to 11 when the 11th
            // character is ")". For example, "abcdefghij)xyz" becomes "abcdefghij)...".
            if (sName.Length > 10)
            {
                if (sName.Substring(10, 1).Equals(")"))
                {
                    this.tbResName.Text = sName.Substring(0, 11) + "...";
                    return;
                }
                this.tbResName.Text = sName.Substring(0, 10) + "...";
                return;
            }
            this.tbResName.Text = sName;
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.NotReCoverUpload();
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            //不覆盖上传
            this.NotReCoverUpload();
        }

        /// <summary>
        /// Both the close button and the return button end here, so dismissing the dialog counts as
        /// "do not overwrite".
        /// </summary>
        private void NotReCoverUpload()
        {
            this.m_UploadWin.OnReCoverClick +=  new TransportWindow.ReCoverFileDelegate(
                () => 
                {
                    return false;
                }
            );
            this.Close();
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            //覆盖上传
            this.m_UploadWin.OnReCoverClick += new TransportWindow.ReCoverFileDelegate(
                () =>
                {
                    return true;
                }
            );
            this.Close();
        }
    }
}
