/*
 * Draws a four-digit numeric check-code image: a white background, four random light grey lines
 * and the centred code. The result is a frozen bitmap. The code text is returned through the out
 * parameter, so the caller can compare it with what the user types.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MagicTeacher.Src.Commons
{
    /// <summary>
    /// 图形验证码
    /// </summary>
    public static class VerifyCodeHelper
    {
        /// <summary>
        /// Every call shares one Random, so quick successive calls don't draw from equal seeds.
        /// </summary>
        private static readonly Random s_Random = new Random();

        /// <summary>
        /// 生成4位数字验证码图片，code返回图片上的文字
        /// </summary>
        public static ImageSource CreateCodeImage(out string code, int width, int height)
        {
            // Next(0, 10000) gives 0 to 9999, and "D4" zero-pads the number, so 42 becomes "0042".
            code = s_Random.Next(0, 10000).ToString("D4");

            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                for (int i = 0; i < 4; i++)
                {
                    Pen pen = new Pen(Brushes.LightGray, 1);
                    dc.DrawLine(pen, new Point(s_Random.Next(width), s_Random.Next(height)), new Point(s_Random.Next(width), s_Random.Next(height)));
                }
                FormattedText text = new FormattedText(code, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                    new Typeface("Arial"), height * 0.6, Brushes.DimGray);
                dc.DrawText(text, new Point((width - text.Width) / 2, (height - text.Height) / 2));
            }

            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(visual);
            // Freezing makes the bitmap read-only, so other threads can use it.
            bmp.Freeze();
            return bmp;
        }
    }
}
