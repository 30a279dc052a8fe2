/*
 * Renders a string as a QR code image for WPF. ZXing draws a GDI+ bitmap at the requested size,
 * using UTF-8 and no margin. That bitmap is turned into a BitmapSource through an HBITMAP handle.
 */
namespace MagicTeacher.Src.Commons
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using ZXing;
    using ZXing.Common;
    using ZXing.QrCode;

    internal class QRCodeManager
    {
        private static QRCodeManager s_Instance;

        public static QRCodeManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new QRCodeManager();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// Frees the GDI handle that GetHbitmap creates.
        /// </summary>
        [DllImport("gdi32", EntryPoint = "DeleteObject")]
        private static extern int DeleteObject(IntPtr o);

        public ImageSource CreateQRCode(string sUrl, int nWidth, int nHight)
        {
            // Null or empty text gives null instead of an image.
            if (string.IsNullOrEmpty(sUrl))
            {
                return null;
            }

            EncodingOptions options = new QrCodeEncodingOptions
			{
				DisableECI = true,
				CharacterSet = "UTF-8",
				Width = nWidth,
				Height = nHight,
				Margin = 0
			};
			BarcodeWriter writer = null;

			writer = new BarcodeWriter
			{
				Format = BarcodeFormat.QR_CODE,
				Options = options
			};

            Bitmap bitmap = writer.Write(sUrl);

            var hBitmap = bitmap.GetHbitmap();
            var bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()) as BitmapSource;
            // GetHbitmap allocates an unmanaged GDI object that the garbage collector does not
            // release. It can be deleted here because CreateBitmapSourceFromHBitmap has already
            // copied the pixels.
            DeleteObject(hBitmap);
            return bitmapSource;
        }
    }
}
