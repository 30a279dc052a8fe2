/*
 * Replaces a panel's or control's background with an image brush loaded from a path or URI.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MagicTeacher.Src.Utils.UIHelper
{
	internal class CtrlHelper
	{
		/// <summary>
		/// Keeps the Stretch of the old background when it was an ImageBrush, so swapping the image
		/// does not change how it fills the panel; otherwise the brush default applies.
		/// </summary>
		public static void ChangeBgByImage(Panel oPanel, string sImgPath, UriKind eKind)
		{
			BitmapImage bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.UriSource = new Uri(sImgPath, eKind);
			bitmapImage.EndInit();
			ImageBrush imageBrush = new ImageBrush();
			imageBrush.ImageSource = bitmapImage;
			ImageBrush imageBrush2 = oPanel.Background as ImageBrush;
			if (imageBrush2 != null)
			{
				imageBrush.Stretch = imageBrush2.Stretch;
			}
			oPanel.Background = imageBrush;
		}

		/// <summary>
		/// Unlike the Panel overload, this one draws the image at its own size with Stretch.None.
		/// </summary>
		public static void ChangeBgByImage(Control oCtrl, string sImgPath, UriKind eKind)
		{
			BitmapImage bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.UriSource = new Uri(sImgPath, eKind);
			bitmapImage.EndInit();
			ImageBrush imageBrush = new ImageBrush();
			imageBrush.Stretch = Stretch.None;
			imageBrush.ImageSource = bitmapImage;
			oCtrl.Background = imageBrush;
		}
	}
}
