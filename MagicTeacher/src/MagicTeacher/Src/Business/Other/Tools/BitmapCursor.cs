using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MagicTeacher.Src.Business.Other.Tools
{
    /// <summary>
    /// Builds cursors from drawn bitmaps, written as a .cur file holding one PNG image.
    /// </summary>
    public static class BitmapCursor
    {
        private const int c_Size = 32;

        /// <summary>
        /// A square eraser outline, light on the black board and dark elsewhere, with the hot spot
        /// in the middle.
        /// </summary>
        public static Cursor CreateRectCursor(bool forBlackBoard)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                Brush fill = forBlackBoard ? Brushes.Black : Brushes.White;
                Pen pen = new Pen(forBlackBoard ? Brushes.White : Brushes.Black, 1);
                dc.DrawRectangle(fill, pen, new Rect(0.5, 0.5, c_Size - 1, c_Size - 1));
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap(c_Size, c_Size, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            MemoryStream png = new MemoryStream();
            encoder.Save(png);

            MemoryStream cur = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(cur);
            writer.Write((short)0);            // reserved
            writer.Write((short)2);            // type: cursor
            writer.Write((short)1);            // image count
            writer.Write((byte)c_Size);        // width
            writer.Write((byte)c_Size);        // height
            writer.Write((byte)0);             // colour count
            writer.Write((byte)0);             // reserved
            writer.Write((short)(c_Size / 2)); // hot spot x
            writer.Write((short)(c_Size / 2)); // hot spot y
            writer.Write((int)png.Length);     // image size
            writer.Write(22);                  // image offset
            writer.Write(png.ToArray());
            writer.Flush();
            cur.Position = 0;
            return new Cursor(cur);
        }
    }
}
