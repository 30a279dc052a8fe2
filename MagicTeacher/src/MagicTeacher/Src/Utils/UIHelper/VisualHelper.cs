/*
 * Static WPF helpers for layout lookups, text measurement, and turning visuals into bitmaps for
 * GDI+ or the clipboard. They share no state apart from ScrollDelta.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MagicTeacher.Src.Utils.UIHelper
{
	internal class VisualHelper
	{
		public static double ScrollDelta = 30.0;

		/// <summary>
		/// Checks only the direct children of oVisual and returns the first ScrollViewer, or null;
		/// a deeper one is not found.
		/// </summary>
		public static ScrollViewer FindScrollViewer(Visual oVisual)
		{
			ScrollViewer result = null;
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(oVisual); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(oVisual, i);
				if (child as ScrollViewer != null)
				{
					result = (child as ScrollViewer);
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Maps oSelfObj's top-left corner into oRefObj's coordinates and returns its Y, or its X
		/// when bVertical is false. A null argument or any exception, such as when the two visuals
		/// share no tree, gives 0, which looks the same as a real offset of 0.
		/// </summary>
		public static double GetTransformValue(Visual oSelfObj, Visual oRefObj, bool bVertical = true)
		{
			double result = 0.0;
			if (oSelfObj != null && oRefObj != null)
			{
				try
				{
					GeneralTransform generalTransform = oSelfObj.TransformToVisual(oRefObj);
					System.Windows.Point point = generalTransform.Transform(new System.Windows.Point(0.0, 0.0));
					if (bVertical)
					{
						result = point.Y;
					}
					else
					{
						result = point.X;
					}
				}
				catch
				{
				}
			}
			return result;
		}

		/// <summary>
		/// Zero-height block 80% as wide as the work area, tagged "Empty".
		/// </summary>
		public static TextBlock CreateTailTextBlock()
		{
			return new TextBlock
			{
				Width = 0.8 * SystemParameters.WorkArea.Width,
				Tag = "Empty",
				Height = 0.0
			};
		}

		/// <summary>
		/// Counts trailing spaces and adds one unit, so a measured 120 gives 121.
		/// </summary>
		public static double MeasureTextWidth(string sText, double nFontSize, string sFontFamily)
		{
			System.Windows.Media.FormattedText formattedText = new System.Windows.Media.FormattedText(sText, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(sFontFamily.ToString()), nFontSize, System.Windows.Media.Brushes.Black);
			return formattedText.WidthIncludingTrailingWhitespace + 1.0;
		}

		/// <summary>
		/// Encodes to BMP in memory and returns a copy of the decoded bitmap, because a GDI+ Bitmap
		/// read from a stream needs that stream open for its whole life. The copy stays valid after
		/// both usings end.
		/// </summary>
		public static Bitmap BitmapImage2Bitmap(BitmapImage oBitmapImage)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				BmpBitmapEncoder bmpBitmapEncoder = new BmpBitmapEncoder();
				bmpBitmapEncoder.Frames.Add(BitmapFrame.Create(oBitmapImage));
				bmpBitmapEncoder.Save(memoryStream);
				using (Bitmap streamBitmap = new Bitmap(memoryStream))
				{
					Bitmap result = new Bitmap(streamBitmap);
					return result;
				}
			}
		}

		/// <summary>
		/// Draws the element through a VisualBrush into a new DrawingVisual at 96 DPI, so the image
		/// starts at the element's own top-left rather than at its offset in the parent. Sizes are
		/// rounded, e.g. 200.4 by 99.6 gives 200 by 100.
		/// </summary>
		public static void CopyToClipboard(FrameworkElement oUI)
		{
			double actualWidth = oUI.ActualWidth;
			double actualHeight = oUI.ActualHeight;
			RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)Math.Round(actualWidth), (int)Math.Round(actualHeight), 96.0, 96.0, PixelFormats.Default);
			DrawingVisual drawingVisual = new DrawingVisual();
			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				VisualBrush brush = new VisualBrush(oUI);
				drawingContext.DrawRectangle(brush, null, new Rect(new System.Windows.Point(0.0, 0.0), new System.Windows.Size(actualWidth, actualHeight)));
			}
			renderTargetBitmap.Render(drawingVisual);
			System.Windows.Clipboard.SetImage(renderTargetBitmap);
		}
	}
}
