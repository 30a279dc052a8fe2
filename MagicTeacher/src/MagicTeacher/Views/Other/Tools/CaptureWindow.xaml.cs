/*
 * Shows an image across the primary screen and lets the user cut out a rectangle and save it to a
 * file. A caller sets the picture with DoChangePictureBg. A left-button drag records two corner
 * points, m_StartPt and m_EndPt, and every layout step turns them into a min/max rectangle that
 * places the four mask panels, the centre frame, the size label and the drag info box. On release,
 * confirm buttons appear next to the selection; if the pointer never moved past a small threshold,
 * bottom-left buttons appear instead to save the whole screen. Corner handles restart the
 * selection from the opposite corner, and edge handles set m_DragMode so DoDragRect moves one
 * coordinate. Saving crops the background image, encodes it by file extension, writes it, then
 * closes through DoCloseWindow, which also calls ToolDispatcher.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using MagicTeacher.Src.Business.Other.Tools;
using MagicTeacher.Src.Utils;
using MagicTeacher.Src.Utils.UIHelper;
using Microsoft.Win32;

namespace MagicTeacher.Views.Other.Tools
{
    /// <summary>
    /// CaptureWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CaptureWindow : Window
    {
        /// <summary>
        /// A press only becomes a selection once the pointer moves more than 3 pixels on either
        /// axis, so a plain click never makes a zero-sized rectangle.
        /// </summary>
        private const int MouseMinDist = 3; // 鼠标位移最小距离
        /// <summary>
        /// Used as the size of the drag info box on both axes: the box is pulled back by 100 when
        /// it is within 100 pixels of the right or bottom edge.
        /// </summary>
        private const int DragInfoHeight = 100; // 信息框的高


        private bool m_InSelection; // 在截图范围的选择中，此时对角点在变化
        private bool m_InDrag; // 高度和宽度的变化
        /// <summary>
        /// Set to true in Window_MouseMove once the threshold is passed and never cleared in this
        /// class; it decides which button set appears on release.
        /// </summary>
        private bool m_ShowMask;
        /// <summary>
        /// Either point may be the top-left corner, so every reader takes Min/Max; during selection
        /// the start is the fixed anchor and the end follows the pointer.
        /// </summary>
        private Point m_StartPt;
        private Point m_EndPt;
        /// <summary>
        /// Holds "top", "bottom", "left" or "right", compared as literals in DoDragRect.
        /// </summary>
        private string m_DragMode;

        public CaptureWindow()
        {
            InitializeComponent();

            // Sizing must come before InitPicSize, which reads Width and Height.
            DoExtend2FullScreen();
            InitPicSize();

            ShowInTaskbar = false;
            m_InSelection = false;
            m_InDrag = false;
            m_ShowMask = false;
            // Both button sets start hidden, because Window_MouseLeftButtonDown ignores presses
            // while either is visible.
            gMasks.Visibility = Visibility.Hidden;
            gButtons.Visibility = Visibility.Hidden;
        }

        private void DoExtend2FullScreen()
        {
            Left = 0;
            Top = 0;

            // Only the primary screen is covered, and the int cast drops any fractional part of
            // the size.
            Width = (int) SystemParameters.PrimaryScreenWidth;
            Height = (int) SystemParameters.PrimaryScreenHeight;

            // The main grid matches the window, so the mask layout in window coordinates lines up
            // with the background.
            gMain.Width = Width;
            gMain.Height = Height;
        }

        private void InitPicSize()
        {
            // Gives e.g. "1920 * 1080"; it is hidden once a selection starts.
            tbPicSize.Text = String.Format("{0} * {1}", Width, Height);
        }


        private void Window_Activated(object sender, EventArgs e)
        {
            // Topmost is cleared on every activation, so the window does not stay pinned above
            // others after it gains focus.
            Topmost = false;
        }

        public void DoChangePictureBg(string sImagePath)
        {
            // A missing file is ignored and the background stays unchanged; DoSaveImage reads
            // gMain.Background as an ImageBrush, so it relies on the background applied here being
            // one.
            if (FileHelper.FileExists(sImagePath))
            {
                CtrlHelper.ChangeBgByImage(gMain, sImagePath, UriKind.RelativeOrAbsolute);
            }
        }

        private void DoCloseWindow()
        {
            // Quit, Esc, right-click and a finished save all end here, so the dispatcher call
            // follows every close.
            Close();
            ToolDispatcher.instance.DoAfterCloseTool();
        }

        private void btnQuit_Click(object sender, RoutedEventArgs e)
        {
            DoCloseWindow();
        }

        private BitmapEncoder GetBitmapEncoder(string sFilePath)
        {
            // The extension is lowercased, so ".PNG" still picks PNG; ".jpg", any other extension
            // and a name with none all fall back to JPEG.
            string sExtName = System.IO.Path.GetExtension(sFilePath).ToLower();

            if (sExtName.Equals(".png"))
            {
                return new PngBitmapEncoder();
            }

            return new JpegBitmapEncoder();
        }

        private void DoSaveImage()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "(*.jpg)|*.jpg|(*.png)|*.png";
            // AddExtension appends the chosen filter's extension when the name has none, and that
            // extension then selects the encoder.
            dlg.AddExtension = true;
            dlg.FileName = FileHelper.CreateFileNameByTime("mt");

            if (dlg.ShowDialog() == true)
            {
                string sFileName = dlg.FileName;
                // Normalises the corners, e.g. start (300,200) and end (100,50) give the rectangle
                // x 100, y 50, width 200, height 150; the casts truncate fractions.
                int minX, minY, maxX, maxY;
                minX = (int) Math.Min(m_StartPt.X, m_EndPt.X);
                minY = (int) Math.Min(m_StartPt.Y, m_EndPt.Y);
                maxX = (int) Math.Max(m_StartPt.X, m_EndPt.X);
                maxY = (int) Math.Max(m_StartPt.Y, m_EndPt.Y);

                Int32Rect rct = new Int32Rect(minX, minY, maxX - minX, maxY - minY);

                BitmapSource srcImage = ImageHelper.CutImage(((ImageBrush) gMain.Background).ImageSource, rct);
                BitmapEncoder encoder = GetBitmapEncoder(sFileName);
                encoder.Frames.Add((BitmapFrame.Create(srcImage)));
                // FileMode.Create overwrites an existing file of the same name.
                using (FileStream fileStream = new FileStream(sFileName, FileMode.Create))
                {
                    encoder.Save(fileStream);
                }
                // The window closes only after a save; cancelling the dialog keeps the selection
                // for another try.
                DoCloseWindow();
            }
        }

        private void btnComfirm_Click(object sender, RoutedEventArgs e)
        {
            DoSaveImage();
        }

        private void btnLeftBtmComfirm_Click(object sender, RoutedEventArgs e)
        {
            gLeftBtmButtons.Visibility = Visibility.Hidden;
            // Spans the whole window, so the save crops the full background.
            m_StartPt = new Point(0, 0);
            m_EndPt = new Point(Width, Height);
            DoSaveImage();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Once either button set is showing, the selection is frozen and a press on the window
            // does not start a new one.
            if (gButtons.Visibility == Visibility.Visible
                || gLeftBtmButtons.Visibility == Visibility.Visible)
            {
                return;
            }

            m_InSelection = true;
            m_StartPt = Mouse.GetPosition(this);
            // The end starts equal to the start, giving a zero-sized rectangle until the pointer
            // passes the threshold.
            m_EndPt = new Point(m_StartPt.X, m_StartPt.Y);
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_InSelection = false;
            m_InDrag = false;

            // After a real rectangle, the confirm buttons are placed at its bottom-right; after a
            // click that never passed the threshold, the bottom-left buttons are offered for a
            // full-screen save.
            if (m_ShowMask)
            {
                DoUpdateButtonsGrid();
                spDragInfo.Visibility = Visibility.Hidden;
                gButtons.Visibility = Visibility.Visible;
            }
            else
            {
                gDragInfo.Visibility = Visibility.Hidden;
                gLeftBtmButtons.Visibility = Visibility.Visible;
            }
        }

        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Right-click closes the window unless the confirm buttons are showing.
            if (gButtons.Visibility != Visibility.Visible)
            {
                DoCloseWindow();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DoCloseWindow();
            }
        }

        private void DoUpdateButtonsGrid()
        {
            double dLeft, dTop;
            // With the frame at left 100, width 200, top 50 and height 150, the buttons go to
            // (220, 200): 80 left of the right edge, just under the bottom edge.
            dLeft = gCenter.Margin.Left + gCenter.Width - 80;
            dTop = gCenter.Margin.Top + gCenter.Height;
            gButtons.Margin = new Thickness(dLeft, dTop, 0, 0);

            double dMaxY = Math.Max(m_StartPt.Y, m_EndPt.Y);
            // Within 30 pixels of the screen bottom, the buttons shift up 30 so they overlap the
            // selection instead of falling off-screen.
            if (Height - dMaxY < 30) // 下面的按钮离底部要小于30像素
            {
                spButtons.Margin = new Thickness(0, -30, 0, 0);
            }
            else
            {
                spButtons.Margin = new Thickness(0, 0, 0, 0);
            }
        }

        private void DoUpdateCurPicSizeGrid(double dMinX, double dMinY, double dMaxX, double dMaxY)
        {
            // The size label is anchored at the frame's top-left corner: 25 above the frame, or 3
            // inside it when the top is within 25 of the screen top.
            gCurPicSize.Margin = new Thickness(gCenter.Margin.Left, gCenter.Margin.Top, 0, 0);
            double dtop = -25;
            if (dMinY < 25)
            {
                dtop = 3;
            }
            spCurPicSize.Margin = new Thickness(3, dtop, 0, 0);
            tbCutPicSize.Text = String.Format("{0} * {1}", (int) (dMaxX - dMinX), (int) (dMaxY - dMinY));
        }

        // 更新拖拉提示框的位置和内容
        private void DoUpdateDragInfoGrid(double dMinX, double dMinY, double dMaxX, double dMaxY, bool bShowMaksk = true)
        {
            // With the mask, the box sits at the selection's bottom-right and shows its size.
            // Without it, the caller passes the pointer as all four values, so the box sits at the
            // pointer and shows its position. E.g. width 1920 and dMaxX 1850 leave 70 < 100, so
            // dLeft moves back by 100.
            if (bShowMaksk)
            {
                double dLeft = gCenter.Margin.Left + gCenter.Width;
                if (Width - dMaxX < DragInfoHeight)
                {
                    dLeft -= DragInfoHeight;
                }
                double dTop = gCenter.Margin.Top + gCenter.Height;
                if (Height - dMaxY < DragInfoHeight)
                {
                    dTop -= DragInfoHeight;
                }

                gDragInfo.Margin = new Thickness(dLeft, dTop, 0, 0);
                tbPosInfo.Text = String.Format("SIZE : ({0},{1})", (int) (dMaxX - dMinX), (int) (dMaxY - dMinY));
            }
            else
            {
                double dLeft = dMinX;
                if (Width - dMaxX < DragInfoHeight)
                {
                    dLeft -= DragInfoHeight;
                }
                double dTop = dMinY;
                if (Height - dMaxY < DragInfoHeight)
                {
                    dTop -= DragInfoHeight;
                }

                gDragInfo.Margin = new Thickness(dLeft, dTop, 0, 0);
                tbPosInfo.Text = String.Format("POS : ({0},{1})", (int) dMinX, (int) dMinY);
            }
        }

        // 更新遮掩区域
        private void DoUpdateMasks()
        {
            // Recomputed from the points on every call. The left and right panels span the full
            // height, while the top and bottom panels span only the selection's width, so no
            // panels overlap. For 1920×1080 and (100,50)-(300,200): left is 100 wide, right 1620
            // wide at x 300, top 200×50 at x 100, bottom 200×880 at (100,200).
            double dMinX = Math.Min(m_StartPt.X, m_EndPt.X);
            double dMinY = Math.Min(m_StartPt.Y, m_EndPt.Y);
            double dMaxX = Math.Max(m_StartPt.X, m_EndPt.X);
            double dMaxY = Math.Max(m_StartPt.Y, m_EndPt.Y);

            gCenter.Height = dMaxY - dMinY;
            gCenter.Width = dMaxX - dMinX;
            gCenter.Margin = new Thickness(dMinX, dMinY, 0, 0);

            DoUpdateCurPicSizeGrid(dMinX, dMinY, dMaxX, dMaxY);

            // The buttons are moved only when already visible, i.e. while a corner handle reshapes
            // the selection after the first release.
            if (gButtons.Visibility == Visibility.Visible)
            {
                DoUpdateButtonsGrid();
            }

            gLeft.Height = Height;
            gLeft.Width = dMinX;

            gRight.Height = Height;
            gRight.Width = Width - dMaxX;
            gRight.Margin = new Thickness(dMaxX, 0, 0, 0);

            gTop.Height = dMinY;
            gTop.Width = dMaxX - dMinX;
            gTop.Margin = new Thickness(dMinX, 0, 0, 0);

            gBtm.Height = Height - dMaxY;
            gBtm.Width = dMaxX - dMinX;
            gBtm.Margin = new Thickness(dMinX, dMaxY, 0, 0);

            DoUpdateDragInfoGrid(dMinX, dMinY, dMaxX, dMaxY);
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // When the selection did not change, the info box follows the pointer as coordinates,
            // also during an edge drag, unless the bottom-left buttons are up.
            bool bHandled = false;
            Point pt = Mouse.GetPosition(this);
            if (m_InSelection)
            {
                if (!m_ShowMask)
                {
                    // E.g. a press at (100,100) and a move to (103,104) gives 4 > 3 on Y, so the
                    // mask starts.
                    if (Math.Abs(pt.X - m_StartPt.X) > MouseMinDist || Math.Abs(pt.Y - m_StartPt.Y) > MouseMinDist)
                    {
                        tbPicSize.Visibility = Visibility.Hidden;
                        m_ShowMask = true;
                    }
                }

                if (m_ShowMask)
                {
                    m_EndPt = pt;
                    DoUpdateMasks();
                    bHandled = true;
                    if (gMasks.Visibility != Visibility.Visible)
                    {
                        gMasks.Visibility = Visibility.Visible;
                    }
                }
            }
            else if (m_InDrag && m_ShowMask)
            {
                // An edge drag acts only once a selection exists.
                DoDragRect(pt);
            }

            if (!bHandled)
            {
                if (gLeftBtmButtons.Visibility != Visibility.Visible)
                {
                    DoUpdateDragInfoGrid(pt.X, pt.Y, pt.X, pt.Y, false);
                }
            }
        }

        private void DoDragRect(Point oPt)
        {
            // A new edge position is accepted only if it stays more than 10 pixels beyond the
            // opposite edge, so the rectangle cannot collapse or flip.
            const double gridOffset = 10;

            if (m_DragMode == "top")
            {
                // "top" moves whichever point has the smaller Y, and equal Y values match neither
                // branch. E.g. with Y values 50 and 200, a pointer at Y 120 gives 80 > 10, so 50
                // becomes 120; a pointer at Y 195 gives only 5 and is ignored.
                if (m_StartPt.Y < m_EndPt.Y)
                {
                    if (oPt.Y < m_EndPt.Y && m_EndPt.Y - oPt.Y > gridOffset)
                    {
                        m_StartPt.Y = oPt.Y;
                    }
                }
                else if (m_EndPt.Y < m_StartPt.Y)
                {
                    if (oPt.Y < m_StartPt.Y && m_StartPt.Y - oPt.Y > gridOffset)
                    {
                        m_EndPt.Y = oPt.Y;
                    }
                }
                DoUpdateMasks();
            }
            else if (m_DragMode == "bottom")
            {
                // "bottom" moves whichever point has the larger Y, using the same 10-pixel rule.
                if (m_EndPt.Y > m_StartPt.Y)
                {
                    if (oPt.Y > m_StartPt.Y && oPt.Y - m_StartPt.Y > gridOffset)
                    {
                        m_EndPt.Y = oPt.Y;
                    }
                }
                else if (m_StartPt.Y > m_EndPt.Y)
                {
                    if (oPt.Y > m_EndPt.Y && oPt.Y - m_EndPt.Y > gridOffset)
                    {
                        m_StartPt.Y = oPt.Y;
                    }
                }
                DoUpdateMasks();
            }
            else if (m_DragMode == "left")
            {
                // "left" applies the "top" logic on X.
                if (m_StartPt.X < m_EndPt.X)
                {
                    if (oPt.X < m_EndPt.X && m_EndPt.X - oPt.X > gridOffset)
                    {
                        m_StartPt.X = oPt.X;
                    }
                }
                else if (m_EndPt.X < m_StartPt.X)
                {
                    if (oPt.X < m_StartPt.X && m_StartPt.X - oPt.X > gridOffset)
                    {
                        m_EndPt.X = oPt.X;
                    }
                }
                DoUpdateMasks();
            }
            else if (m_DragMode == "right")
            {
                // "right" applies the "bottom" logic on X.
                if (m_EndPt.X > m_StartPt.X)
                {
                    if (oPt.X > m_StartPt.X && oPt.X - m_StartPt.X > gridOffset)
                    {
                        m_EndPt.X = oPt.X;
                    }
                }
                else if (m_StartPt.X > m_EndPt.X)
                {
                    if (oPt.X > m_EndPt.X && oPt.X - m_EndPt.X > gridOffset)
                    {
                        m_StartPt.X = oPt.X;
                    }
                }
                DoUpdateMasks();
            }
        }

        private void DoOnMouseInRect(object sender, MouseEventArgs e)
        {
            // Senders that are not Rectangles are ignored; the corner handles get diagonal resize
            // cursors.
            var rct = sender as Rectangle;
            if (rct != null)
            {
                if (rct.Name == "rctLeftTop" || rct.Name == "rctRightBtm")
                {
                    Cursor = Cursors.SizeNWSE;
                }
                else if (rct.Name == "rctRightTop" || rct.Name == "rctLeftBtm")
                {
                    Cursor = Cursors.SizeNESW;
                }
            }
        }

        private void DoOnMouseOutRect(object sender, MouseEventArgs e)
        {
            // Leaving any handle restores the arrow cursor.
            Cursor = Cursors.Arrow;
        }

        private void DoOnRectLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            var rct = sender as Rectangle;
            if (rct != null)
            {
                // The current frame is read from gCenter's layout, not from the points.
                double dLeft = gCenter.Margin.Left;
                double dTop = gCenter.Margin.Top;
                double dWidth = gCenter.Width;
                double dHeight = gCenter.Height;

                // Each corner moves the anchor to the opposite corner and the end to the grabbed
                // one, then MouseMove drags the end as in a fresh selection. E.g. frame
                // (100,50,200,150) with left-top grabbed gives start (300,200) and end (100,50).
                if (rct.Name == "rctLeftTop")
                {
                    m_InSelection = true;
                    m_StartPt = new Point(dLeft + dWidth, dTop + dHeight);
                    m_EndPt = new Point(dLeft, dTop);
                }
                else if (rct.Name == "rctRightBtm")
                {
                    m_InSelection = true;
                    m_StartPt = new Point(dLeft, dTop);
                    m_EndPt = new Point(dLeft + dWidth, dTop + dHeight);
                }
                else if (rct.Name == "rctRightTop")
                {
                    m_InSelection = true;
                    m_StartPt = new Point(dLeft, dTop + dHeight);
                    m_EndPt = new Point(dLeft + dWidth, dTop);
                }
                else if (rct.Name == "rctLeftBtm")
                {
                    m_InSelection = true;
                    m_StartPt = new Point(dLeft + dWidth, dTop);
                    m_EndPt = new Point(dLeft, dTop + dHeight);
                }
            }
        }

        private void DoOnMouseInRect_1(object sender, MouseEventArgs e)
        {
            var rct = sender as Rectangle;
            if (rct != null)
            {
                // Top and bottom handles get a vertical resize cursor; left and right get a
                // horizontal one.
                if (rct.Name == "rctTop" || rct.Name == "rctBtm")
                {
                    Cursor = Cursors.SizeNS;
                }
                else if (rct.Name == "rctLeft" || rct.Name == "rctRight")
                {
                    Cursor = Cursors.SizeWE;
                }
            }
        }

        private void DoOnRectLeftBtnDown_1(object sender, MouseButtonEventArgs e)
        {
            var rct = sender as Rectangle;
            if (rct != null)
            {
                // Only the mode and m_InDrag are set here; DoDragRect applies the movement on each
                // MouseMove until release clears m_InDrag.
                if (rct.Name == "rctTop")
                {
                    m_InDrag = true;
                    m_DragMode = "top";
                }
                else if (rct.Name == "rctBtm")
                {
                    m_InDrag = true;
                    m_DragMode = "bottom";
                }
                else if (rct.Name == "rctLeft")
                {
                    m_InDrag = true;
                    m_DragMode = "left";
                }
                else if (rct.Name == "rctRight")
                {
                    m_InDrag = true;
                    m_DragMode = "right";
                }
            }
        }
    }
}
