/*
 * Image utilities for WPF that use GDI+ underneath. SnapFullScreen captures the whole virtual
 * desktop into a JPEG file. CutImage crops a WPF ImageSource in three steps: ImageSourceToBitmap
 * copies raw pixels into a GDI Bitmap, BitmapToBitmapImage re-encodes that Bitmap as BMP and
 * decodes it into a frozen BitmapImage, and DoCutImage copies the requested rectangle into a new
 * BitmapSource. Only SnapFullScreen and CutImage are public.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WPFMediaKit.DirectShow.Controls;
using Point = System.Drawing.Point;
using System.IO;
using System.Drawing;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace MagicTeacher.Src.Utils.UIHelper
{
    public class ImageHelper
    {
        public static bool SnapFullScreen(string sImageFile)
        {
            bool bRes = true;
            try
            {
                // 屏幕大小
                System.Drawing.Rectangle rect = System.Windows.Forms.SystemInformation.VirtualScreen;
                // The virtual screen spans all monitors, and its X and Y can be negative when a
                // monitor sits left of or above the primary one. So the copy starts at rect.X,
                // rect.Y and lands at 0,0 in the bitmap.
                Bitmap bmpScreenCapture = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bmpScreenCapture))
                {
                    g.CopyFromScreen(rect.X, rect.Y, 0, 0, rect.Size, System.Drawing.CopyPixelOperation.SourceCopy);
                    // The bitmap is 32-bit ARGB but is written as JPEG, so the saved file carries
                    // no alpha.
                    bmpScreenCapture.Save(sImageFile, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported through the false return instead of being
                // thrown.
                LogHelper.Log(ex.Message);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// 裁剪图片
        /// </summary>
        /// <param name="oBs"></param>
        /// <param name="oRect">需要裁剪的目标矩形</param>
        /// <returns></returns>
        private static BitmapSource DoCutImage(BitmapSource oBs, Int32Rect oRect)
        {
            // Bytes per row of the cropped area, for example 32 bits per pixel and width 100 gives
            // 3200 / 8 = 400 bytes.
            int nStride = oBs.Format.BitsPerPixel * oRect.Width / 8;//BitsPerPixel 每个像素的位数
            byte[] pPixels = new byte[(int)(oRect.Height * nStride)];
            // The rectangle must lie inside the source's pixel bounds for CopyPixels to succeed.
            oBs.CopyPixels(oRect, pPixels, nStride, 0);
            // The copied bytes are labelled Bgr32 whatever the source format was.
            return BitmapSource.Create(oRect.Width, oRect.Height, 0, 0, PixelFormats.Bgr32, null, pPixels, nStride);
        }

        /// <summary>
        /// ImageSource转Bitmap
        /// </summary>
        /// <param name="imageSource"></param>
        /// <returns></returns>
        private static Bitmap ImageSourceToBitmap(ImageSource imageSource)
        {
            // The cast throws InvalidCastException for any ImageSource that is not a BitmapSource.
            BitmapSource bitmapSource = (BitmapSource)imageSource;
            Bitmap bitmap = new Bitmap(bitmapSource.PixelWidth,
            bitmapSource.PixelHeight, PixelFormat.Format32bppPArgb);
            System.Drawing.Imaging.BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(Point.Empty, bitmap.Size),
            System.Drawing.Imaging.ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            // Int32Rect.Empty copies the whole source into the locked buffer, whose size is rows
            // times stride.
            bitmapSource.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride,
            data.Stride);
            // The bits must be unlocked before the Bitmap is saved or drawn.
            bitmap.UnlockBits(data);
            return bitmap;
        }

        private static BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The BMP round trip turns the GDI Bitmap into bytes that BitmapImage can decode.
                bitmap.Save(stream, ImageFormat.Bmp);
                stream.Position = 0;
                BitmapImage result = new BitmapImage();
                result.BeginInit();
                // According to MSDN, "The default OnDemand cache option retains access to the stream until the image is needed."
                // Force the bitmap to load right now so we can dispose the stream.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = stream;
                result.EndInit();
                // Freezing makes the image read-only and usable from threads other than the one
                // that created it.
                result.Freeze();
                return result;
            }
        }

        /// <summary>
        /// 裁剪图像
        /// </summary>
        /// <param name="oImage">待裁剪的ImageSource</param>
        /// <param name="oRect">目标矩形</param>
        public static BitmapSource CutImage(ImageSource oImage, Int32Rect oRect)
        {
            //变换类型，把ImageSourse改成Bitmap
            Bitmap oBitmap = ImageSourceToBitmap(oImage);
            //变换类型，把Bitmap改成BitmapSource
            BitmapSource oBitmapsource = BitmapToBitmapImage(oBitmap);
            //裁剪Bitmap
            BitmapSource oResultBs = DoCutImage(oBitmapsource, oRect);

            return oResultBs;
        }
    }
}
