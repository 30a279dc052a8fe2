using System.Windows;

namespace MagicTeacher.Src.Commons
{
    /// <summary>
    /// Shows a share QR code that the caller puts into imgQRCode.
    /// </summary>
    public partial class QRCodeWindow : Window
    {
        public QRCodeWindow()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
