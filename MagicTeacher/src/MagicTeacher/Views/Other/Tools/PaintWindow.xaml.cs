/*
 * Provides a full-screen drawing surface over an InkCanvas that runs either as a throwaway painter
 * window or as a reusable multi-page board. Toolbar handlers set the colour, thickness and eraser
 * by rewriting the canvas defaults. Every stroke change is wrapped in a command item and pushed
 * onto the current CommandStack so it can be revoked. In board mode each page keeps its own
 * strokes, command stack, inserted images and background type in a BoardImageCntr. Switching pages
 * stores the live state, swaps it out and reattaches the stroke listener. Results can be copied or
 * saved as JPEG or PNG, and a prompt animation runs while the static prompt flags allow it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.IO;
using Microsoft.Win32;
using System.Windows.Threading;
using WPFImage;
using MagicTeacher.Src.Business.Other.Tools;
using MagicTeacher.Src.Utils.UIHelper;

namespace MagicTeacher.Views.Other.Tools
{
	/// <summary>
	/// PaintWindow.xaml 的交互逻辑
	/// </summary>
    public partial class PaintWindow : Window
    {
        /// <summary>
        /// Chooses between a painter window, which is closed when dismissed, and the shared board
        /// window, which is only hidden.
        /// </summary>
        public enum PaintWindowMode
        {
            PainterMode,
            BoardMode,
        }

        /// <summary>
        /// Painting maps to ink editing and Erasing to point erasing in DoChangePaintMode.
        /// </summary>
        private enum PaintMode
        {
            Painting = 1,
            Erasing = 2,
        }

        private const string ImageFileFilter = "(*.jpg,*.jpeg,*.png,*.bmp)|*.jpg;*jpeg;*.png;*.bmp";

        /// <summary>
        /// The extension picked here decides the encoder in GetBitmapEncoder.
        /// </summary>
        private const string SaveImageFileFilter = "(*.jpg)|*.jpg|(*.png)|*.png";

        /// <summary>
        /// Current stroke width; 6 equals m_ArrThickness[1], the middle setting, and is used until
        /// a thickness button is pressed.
        /// </summary>
        private int m_LineWidth = 6;

        /// <summary>
        /// Switched by the toolbar handlers and applied to the canvas only when DoChangePaintMode
        /// runs.
        /// </summary>
        private PaintMode m_PaintMode;

        private PaintWindowMode m_WindowMode;

        private int m_StrokeCount;

        /// <summary>
        /// Index of the selected colour into m_ArrColors, m_ArrColorImgPaths and
        /// m_ArrSelectedColorImages, all 12 long; it starts at 0, red, matching InitCanvas.
        /// </summary>
        private int m_ColorIndex;

        /// <summary>
        /// Widths picked by a thickness button's Tag, so valid tags are 0 to 2.
        /// </summary>
        private int[] m_ArrThickness = { 2, 6, 10 };

        /// <summary>
        /// Eraser cursors are built on first use by DoSetEraserCursor and then reused; the black
        /// variant serves the blackboard.
        /// </summary>
        private Cursor m_EraserCursor;

        private Cursor m_BlackEraserCursor;

        /// <summary>
        /// Frame counter for the bouncing close-prompt arrow, kept in 0..59.
        /// </summary>
        private int m_AnimCount = 0;

        /// <summary>
        /// Timer that fires once to delay the start of the prompt animation.
        /// </summary>
        private DispatcherTimer m_AnimTimer;

        private static PaintWindow s_BoardInstance = null;

        /// <summary>
        /// Creates the board-mode window on first access and returns that same window afterwards;
        /// DoCloseWindow only hides it, so its pages survive between uses.
        /// </summary>
        public static PaintWindow boardInstance
        {
            get
            {
                if (s_BoardInstance == null)
                {
                    s_BoardInstance = new PaintWindow(PaintWindowMode.BoardMode);
                }
                return s_BoardInstance;
            }
        }

        /// <summary>
        /// Static gates for the prompt animation, one per mode, checked in BeginAnimation.
        /// </summary>
        private static bool s_ShowBoardPromptAnim = true;

        private static bool s_ShowPainterPromptAnim = true;

        /// <summary>
        /// Swatch images for the current-colour button, in the same order as m_ArrColors.
        /// </summary>
        private string[] m_ArrColorImgPaths = new string[12]{"ColorHong.png",   "ColorZi.png",      "ColorJu.png",          "ColorHuang.png",   "ColorBaolan.png",
                                                             "ColorQianlan.png","ColorShenlu.png",  "ColorQianlu.png",      "ColorHuilan.png",  "ColorHei.png",
                                                             "ColorHui.png",    "ColorBai.png"};

        private PromptDialog m_PromptDialog;

        private WaitSecond m_WaitSecond;

        /// <summary>
        /// Pack URI base that swatch, board and background image names are appended to.
        /// </summary>
        private string m_ImagePrefix = "pack://application:,,,/Resource/Images/Commons/Tools/";

        private Image[] m_ArrThicknessImages;

        private Image[] m_ArrSelectedColorImages;

        private Color[] m_ArrColors;

        /// <summary>
        /// Page store for board mode; it is created only in InitFields when the window is in board
        /// mode, so the page methods need board mode.
        /// </summary>
        private BoardImageCntr m_BoradImgCntr;

        /// <summary>
        /// Stays NoneBoard in painter mode; in board mode it starts as BlackBoard. Cast to int, it
        /// indexes m_ArrBoardImgPaths and m_ArrBoardBtns.
        /// </summary>
        private BoardType m_BoardType = BoardType.NoneBoard;

        /// <summary>
        /// One-shot request, consumed in Window_Activated, to open the board picker when the window
        /// is next activated.
        /// </summary>
        public bool shouldPopBoards { get; set; }

        /// <summary>
        /// Undo history for the strokes currently shown; replaced whenever the board page changes.
        /// </summary>
        private CommandStack m_CmdStack;

        private Button[] m_ArrBoardBtns;

        /// <summary>
        /// Chooser images in BoardType order, picked by DoChangeCurBoardBg.
        /// </summary>
        private string[] m_ArrBoardImgPaths = new string[] { "Blackboard.png", "Whiteboard.png", "Gridboard.png", "Spotboard.png" }; 

        /// <summary>
        /// The CommandStack is built last over the canvas's initial stroke collection, the one
        /// Strokes_StrokesChanged was attached to in InitFields.
        /// </summary>
        public PaintWindow(PaintWindowMode eMode = PaintWindowMode.PainterMode)
        {
            InitializeComponent();
            m_WindowMode = eMode;
            shouldPopBoards = false;
            if (m_WindowMode == PaintWindowMode.BoardMode)
            {
                m_BoardType = BoardType.BlackBoard;
            }
            InitFields();
            DoExtend2FullScreen();
            InitCanvas();
            BeginAnimation();
            // A new window starts on its first page, which has nothing before it.
            btnPrevious.IsEnabled = false;
            ShowInTaskbar = false;
            m_CmdStack = new CommandStack(inkContent.Strokes);
        }

        /// <summary>
        /// Starts a 100 ms timer (1,000,000 ticks of 100 ns) when the prompt flag for the current
        /// mode is set; otherwise the prompt panel is collapsed at once. The timer's first tick
        /// hands the animation over to per-frame rendering.
        /// </summary>
        private void BeginAnimation()
        {
            if (s_ShowBoardPromptAnim && m_WindowMode == PaintWindowMode.BoardMode)
            {
                m_AnimTimer = new DispatcherTimer();
                m_AnimTimer.Interval = new TimeSpan(1000 * 1000);
                m_AnimTimer.IsEnabled = false;
                m_AnimTimer.Tick += DoOnAnimTimerElapsed;
                m_AnimTimer.Start();
            }
            else
            {
                if (s_ShowPainterPromptAnim && m_WindowMode == PaintWindowMode.PainterMode)
                {
                    m_AnimTimer = new DispatcherTimer();
                    m_AnimTimer.Interval = new TimeSpan(1000 * 1000);
                    m_AnimTimer.IsEnabled = false;
                    m_AnimTimer.Tick += DoOnAnimTimerElapsed;
                    m_AnimTimer.Start();
                }
                else
                {
                    gPrompts.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Runs on the first timer tick: it hooks DoOnUpdateAnim to CompositionTarget.Rendering,
        /// which fires once per rendered frame, and stops the timer so the hook is added just once.
        /// </summary>
        private void DoOnAnimTimerElapsed(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => 
            {
                CompositionTarget.Rendering += new EventHandler(DoOnUpdateAnim);
                m_AnimTimer.Stop();
                m_AnimTimer.IsEnabled = false;
            }));
        }

        /// <summary>
        /// Moves the close arrow down and back as a triangle wave while the close prompt is
        /// visible. The counter wraps at 60 and values past 30 are mirrored, so count 45 gives a
        /// top margin of 15 and count 30 gives the peak of 30.
        /// </summary>
        private void DoOnUpdateAnim(object sender, EventArgs e)
        {
            if (gClosePrompt.Visibility == Visibility.Visible)
            {
                m_AnimCount++;
                m_AnimCount = m_AnimCount % 60;
                double val = m_AnimCount;
                if (m_AnimCount > 30)
                {
                    val = 60 - m_AnimCount;
                }
                imgCloseArrow.Margin = new Thickness(520, val, 0, 0);
            }
        }

        public void HideBoardUI()
        {
            gBoard.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Applies the image as the main grid's background only when the file exists; a missing
        /// path leaves the background as it was.
        /// </summary>
        public void DoChangePainterBg(string sImagePath)
        {
            bool bFileExists = FileHelper.FileExists(sImagePath);
            if (bFileExists)
            {
                CtrlHelper.ChangeBgByImage(gMain, sImagePath, UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// Wires the control arrays and the stroke listener. In board mode it also seeds the page
        /// store with one empty page for the first board.
        /// </summary>
        private void InitFields()
        {
            InitPaintMode();
            InitThicknessImgs();
            InitColorsArray();
            InitBoardBtns();
            inkContent.Strokes.StrokesChanged += Strokes_StrokesChanged;
            m_PromptDialog = new PromptDialog();
            if (m_WindowMode == PaintWindowMode.BoardMode)
            {
                m_BoradImgCntr = new BoardImageCntr();
                BoardImage image = new BoardImage();
                m_BoradImgCntr.Add(image);
            }
        }

        /// <summary>
        /// Records each change to the stroke collection as one command item, copying the added and
        /// removed strokes and tagging them with the editing mode and the current operateCount.
        /// operateCount only rises on left mouse-up, so every change made between one press and
        /// release carries the same count.
        /// </summary>
        void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            StrokeCollection newAdded = new StrokeCollection(e.Added);
            StrokeCollection newRemoved = new StrokeCollection(e.Removed);
            CommandItem newCmdItem = new StrokesAddedOrRemovedCI(m_CmdStack, inkContent.EditingMode, newAdded, newRemoved, m_CmdStack.operateCount);
            m_CmdStack.Enqueue(newCmdItem);
        }
        private void InitPaintMode()
        {
            m_PaintMode = PaintMode.Painting;
        }

        /// <summary>
        /// Index order matches the thickness Tag values and m_ArrThickness.
        /// </summary>
        private void InitThicknessImgs()
        {
            m_ArrThicknessImages = new Image[3];
            m_ArrThicknessImages[0] = imgThickness1;
            m_ArrThicknessImages[1] = imgThickness2;
            m_ArrThicknessImages[2] = imgThickness3;
        }

        private void InitBoardBtns()
        {
            m_ArrBoardBtns = new Button[4];
            m_ArrBoardBtns[0] = btnBlackBoard;
            m_ArrBoardBtns[1] = btnWhiteBoard;
            m_ArrBoardBtns[2] = btnGridBoard;
            m_ArrBoardBtns[3] = btnSpotBoard;
        }

        /// <summary>
        /// Fills the 12 colours and their selection markers in the same order as
        /// m_ArrColorImgPaths. Every marker except red's at index 0 starts hidden, to match the
        /// default colour.
        /// </summary>
        private void InitColorsArray()
        {
            m_ArrColors = new Color[12];
            m_ArrColors[0] = Color.FromRgb(255, 0, 0); //#FF0000
            m_ArrColors[1] = Color.FromRgb(254, 29, 207);  // #FE1DCF
            m_ArrColors[2] = Color.FromRgb(253, 141, 0);   // #FD8D00
            m_ArrColors[3] = Color.FromRgb(255, 197, 7);   // #FFC507
            m_ArrColors[4] = Color.FromRgb(50, 30, 181);   // #321EB5;
            m_ArrColors[5] = Color.FromRgb(50, 112, 211);  // #3270D3
            m_ArrColors[6] = Color.FromRgb(49, 108, 0);    // #316C00
            m_ArrColors[7] = Color.FromRgb(102, 213, 82);  // #66D552
            m_ArrColors[8] = Color.FromRgb(79, 161, 183);  // #4FA1B7
            m_ArrColors[9] = Color.FromRgb(0, 0, 0);       // #000000
            m_ArrColors[10] = Color.FromRgb(139, 126, 110); // #8B7E6E
            m_ArrColors[11] = Color.FromRgb(255, 255, 255); // #FFFFFF

            m_ArrSelectedColorImages = new Image[12];
            m_ArrSelectedColorImages[0] = imgHongSelected;
            m_ArrSelectedColorImages[1] = imgZiSelected;
            imgZiSelected.Visibility = Visibility.Hidden;
            m_ArrSelectedColorImages[2] = imgJuSelected;
            imgJuSelected.Visibility = Visibility.Hidden;
            m_ArrSelectedColorImages[3] = imgHuangSelected;
            imgHuangSelected.Visibility = Visibility.Hidden;
            m_ArrSelectedColorImages[4] = imgBaolanSelected;
            imgBaolanSelected.Visibility = Visibility.Hidden;
            m_ArrSelectedColorImages[5] = imgQianlanSelected;
            imgQianlanSelected.Visibility = Visibility.Hidden;
            m_ArrSelectedColorImages[6] = imgShenlvSelected;
            imgShenlvSelected.Visibility = Visibility.Hidden;
            m_ArrSelectedColorImages[7] = imgQianlvSelected;
            imgQianlvSelected.Visibility = Visibility.Hidden;
            m_ArrSelectedColorImages[8] = imgHuilanSelected;
            imgHuilanSelected.Visibility = Visibility.Hidden;
            m_ArrSelectedColorImages[9] = imgHeiSelected;
            imgHeiSelected.Visibility = Visibility.Hidden;
            m_ArrSelectedColorImages[10] = imgHuiSelected;
            imgHuiSelected.Visibility = Visibility.Hidden;
            m_ArrSelectedColorImages[11] = imgBaiSelected;
            imgBaiSelected.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Pins the window to the top-left corner and sizes the window, grid and canvas to the
        /// primary screen's size in device-independent units.
        /// </summary>
        private void DoExtend2FullScreen()
        {
            int nScreenWidth = (int)SystemParameters.PrimaryScreenWidth;
            int nScreenHeight = (int)SystemParameters.PrimaryScreenHeight;

            Left = 0;
            Top = 0;
            this.Width = nScreenWidth;
            this.Height = nScreenHeight;

            gMain.Width = this.Width;
            gMain.Height = this.Height;
            inkContent.Width = this.Width;
            inkContent.Height = this.Height;
        }

        /// <summary>
        /// Initial pen: red at m_LineWidth with no curve fitting, matching m_ColorIndex 0 so the
        /// swatch state and the brush agree.
        /// </summary>
        private void InitCanvas()
        {
            DrawingAttributes att = new DrawingAttributes();
            att.Color = Colors.Red;
            att.Width = m_LineWidth;
            att.Height = m_LineWidth;
            att.FitToCurve = false;
            inkContent.DefaultDrawingAttributes = att;
            inkContent.EditingMode = InkCanvasEditingMode.Ink;
        }

        /// <summary>
        /// Builds a fresh DrawingAttributes from the current width and colour index and installs it
        /// as the default, which strokes drawn afterwards take; it doesn't switch the editing mode.
        /// </summary>
        private void DoSetDrawingAttrs()
        {
            DrawingAttributes newAtt = new DrawingAttributes();  //画线属性对象
            newAtt.Width = m_LineWidth;            //线的宽度
            newAtt.Height = m_LineWidth;             //线的高度
            newAtt.FitToCurve = false; //Stroke拟合曲线
            newAtt.Color = m_ArrColors[m_ColorIndex];
            inkContent.DefaultDrawingAttributes = newAtt;  //给图片的墨迹域默认画线属性赋值
        }

        /// <summary>
        /// Shows either the idle or the active eraser button. While erasing, every colour marker is
        /// hidden; otherwise only the marker at m_ColorIndex is visible.
        /// </summary>
        private void UpdatePaintBtns()
        {
            btnErase.Visibility = m_PaintMode == PaintMode.Erasing ? Visibility.Collapsed : Visibility.Visible;
            btnActivatedErase.Visibility = m_PaintMode == PaintMode.Erasing ? Visibility.Visible : Visibility.Collapsed;
            if (m_PaintMode == PaintMode.Erasing)
            {
                for (int i = 0; i < m_ArrSelectedColorImages.Length; i++)
                {
                    m_ArrSelectedColorImages[i].Visibility = Visibility.Hidden;
                }
            }
            else
            {
                for (int i = 0; i < m_ArrSelectedColorImages.Length; i++)
                {
                    m_ArrSelectedColorImages[i].Visibility = i == m_ColorIndex ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Applies m_PaintMode to the canvas, so callers set the mode first and then call this.
        /// Erasing removes stroke segments under a 32 by 64 ellipse rather than whole strokes.
        /// </summary>
        private void DoChangePaintMode()
        {
            DoClosePopBoard();
            if (m_PaintMode == PaintMode.Painting)
            {
                inkContent.EditingMode = InkCanvasEditingMode.Ink;
            }
            else
            {
                if (m_PaintMode == PaintMode.Erasing)
                {
                    inkContent.EditingMode = InkCanvasEditingMode.EraseByPoint;
                    inkContent.EraserShape = new EllipseStylusShape(32, 64); //创建橡皮擦的形状
                }
            }
            UpdatePaintBtns();
        }

        /// <summary>
        /// Picks the eraser cursor by board type: the one created with true for the blackboard, the
        /// other for every other type, including painter mode's NoneBoard.
        /// </summary>
        private void DoSetEraserCursor()
        {
            if (m_BoardType == BoardType.BlackBoard)
            {
                if (m_BlackEraserCursor == null)
                {
                    m_BlackEraserCursor = BitmapCursor.CreateRectCursor(true);
                }
                this.Cursor = m_BlackEraserCursor;
            }
            else
            {
                if (m_EraserCursor == null)
                {
                    m_EraserCursor = BitmapCursor.CreateRectCursor(false);
                }
                this.Cursor = m_EraserCursor;
            }
        }

        /// <summary>
        /// In board mode it refreshes the page buttons unless the main window's refresh2Desktop
        /// flag is set. It then opens the board picker once if shouldPopBoards was requested, and
        /// clears the request.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (m_WindowMode == PaintWindowMode.BoardMode)
            {
                if (!MainWindow.instance.refresh2Desktop)
                {
                    DoUpdateBoardBtnsState();
                }
            }

            if (this.shouldPopBoards)
            {
                popBoards.IsOpen = true;
                this.shouldPopBoards = false;
            }
        }

        /// <summary>
        /// Escape dismisses the close prompt by raising its button's click, so the same hiding
        /// logic runs, then closes the picker and the window.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                if (gClosePrompt.Visibility == Visibility.Visible)
                {
                    btnClosePrompt.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                DoClosePopBoard();
                DoCloseWindow();
            }
        }

        /// <summary>
        /// Each colour button's Tag holds its index into the 12-entry colour arrays. A tag of -1
        /// leaves the colour as it is, but any click still returns to painting mode, which turns
        /// the eraser off.
        /// </summary>
        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            Button colorBtn = sender as Button;
            if (colorBtn != null)
            {
                int nTag = 0;
                bool bRet = int.TryParse(colorBtn.Tag.ToString(), out nTag);
                if (bRet && nTag != -1)
                {
                    m_ColorIndex = nTag;
					DoSetDrawingAttrs();
                    // Shows the chosen swatch on the current-colour button, loaded from the
                    // resource pack URI.
                    BitmapImage bgImage = new BitmapImage();
                    bgImage.BeginInit();
                    string colorImgPath = m_ImagePrefix + m_ArrColorImgPaths[m_ColorIndex];
                    bgImage.UriSource = new Uri(colorImgPath, UriKind.RelativeOrAbsolute);
                    bgImage.EndInit();
                    ImageBrush newBrush = new ImageBrush();
                    newBrush.ImageSource = bgImage;
                    btnCurColor.Background = newBrush;
				}
                m_PaintMode = PaintMode.Painting;
                DoChangePaintMode();
            }
        }
        /// <summary>
        /// A painter window is closed and its per-frame arrow handler removed. The shared board
        /// window is only hidden and detached from its owner, so it can be shown again with its
        /// pages. Either way ToolDispatcher is told the tool closed.
        /// </summary>
        private void DoCloseWindow()
        {
            if (m_WindowMode == PaintWindowMode.PainterMode)
            {
                this.Close();
                CompositionTarget.Rendering -= DoOnUpdateAnim;
            }
            else
            {
                this.Hide();
                this.Owner = null;
            }
            ToolDispatcher.instance.DoAfterCloseTool();
        }

        private void btnQuit_Click(object sender, RoutedEventArgs e)
        {
            DoCloseWindow();
        }

        /// <summary>
        /// Choosing a thickness leaves erasing first. The Tag indexes m_ArrThickness, so Tag 2
        /// gives width 10, and only the marker image at that index stays visible.
        /// </summary>
        private void btnThickness_Click(object sender, RoutedEventArgs e)
        {
			if (m_PaintMode != PaintMode.Painting)
			{
				m_PaintMode = PaintMode.Painting;
				DoChangePaintMode();
			}
            Button btnThickness = sender as Button;
            if (btnThickness != null)
            {
                int nTag = 0;
                bool bRet = int.TryParse(btnThickness.Tag.ToString(), out nTag);
                if (bRet)
                {
                    m_LineWidth = m_ArrThickness[nTag];
                    DoSetDrawingAttrs();
                    for (int i = 0; i < m_ArrThicknessImages.Length; i++)
                    {
                        m_ArrThicknessImages[i].Visibility = i == nTag ? Visibility.Visible : Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Switches only when not already erasing, so repeated clicks don't redo the mode change.
        /// </summary>
        private void btnErase_Click(object sender, RoutedEventArgs e)
        {
            if (m_PaintMode != PaintMode.Erasing)
            {
                m_PaintMode = PaintMode.Erasing;
                DoChangePaintMode();
            }
        }

        /// <summary>
        /// Closes the picker on any press on the canvas, then sets the cursor for the action about
        /// to start: a pen while painting, the eraser cursor while erasing.
        /// </summary>
        private void Ink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DoClosePopBoard();
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                if (m_PaintMode == PaintMode.Painting)
                {
                    this.Cursor = Cursors.Pen;
                }
                else
                {
                    if (m_PaintMode == PaintMode.Erasing)
                    {
                        m_StrokeCount = inkContent.Strokes.Count;
                        DoSetEraserCursor();
                    }
                }
            }
        }

        /// <summary>
        /// Ending a press bumps operateCount, so changes made by the next press get a new number in
        /// Strokes_StrokesChanged.
        /// </summary>
        private void Ink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            m_CmdStack.operateCount++;
        }

        /// <summary>
        /// Undo works on the command stack of the page currently shown, and does nothing when the
        /// stack reports nothing to undo.
        /// </summary>
        private void btnRevoke_Click(object sender, RoutedEventArgs e)
        {
            DoClosePopBoard();
            if (m_CmdStack.CanUndo)
            {
                m_CmdStack.Undo();
            }
        }

        /// <summary>
        /// Clearing the strokes raises StrokesChanged, which enqueues a removal item; the command
        /// stack is cleared after that. Errors are logged, not rethrown.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            DoClosePopBoard();
            if (inkContent.Strokes.Count > 0)
            {
                try
                {
                    inkContent.Strokes.Clear();
                    m_CmdStack.Clear();
                }
                catch (Exception ex)
                {
                    LogHelper.Log(ex.Message);
                }
            }
        }

        /// <summary>
        /// Shows a one-line prompt via the dispatcher. WaitSecond gets the duration, 3 seconds by
        /// default, and DoWaitTimerEnd as its end callback, which hides the dialog. Each call
        /// replaces m_WaitSecond.
        /// </summary>
        private void DoShowImageLine(string sMsg, float dTimer = 3.0f)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_PromptDialog.SetParentWindow(this);
                m_PromptDialog.ShowPromptLine(sMsg);

                m_WaitSecond = new WaitSecond(dTimer, new WaitSecond.WaitSecondEnd(DoWaitTimerEnd));
            }));
        }

        private void DoWaitTimerEnd()
        {
            m_PromptDialog.HideDialog();
        }

        private void btnCopy2Clipboard_Click(object sender, RoutedEventArgs e)
        {
            DoClosePopBoard();
            VisualHelper.CopyToClipboard(this);
            DoShowImageLine("图片已复制，可粘贴到文档或发送给好友~");
        }

        /// <summary>
        /// Renders the whole window, toolbars included, into a 96 DPI bitmap at its actual size and
        /// writes it with the encoder that matches the chosen extension, creating or overwriting
        /// the file. Nothing happens if the dialog is cancelled.
        /// </summary>
        private void btnSaveImage_Click(object sender, RoutedEventArgs e)
        {
            DoClosePopBoard();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = SaveImageFileFilter;
            saveFileDialog.AddExtension = true;
            saveFileDialog.FileName = FileHelper.CreateFileNameByTime("mt");
            if (saveFileDialog.ShowDialog() == true)
            {
                string fileName = saveFileDialog.FileName;
                RenderTargetBitmap bmpCopied = new RenderTargetBitmap((int)this.ActualWidth, (int)this.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                bmpCopied.Render(this);

                BitmapEncoder encoder = GetBitmapEncoder(fileName);
                encoder.Frames.Add(BitmapFrame.Create(bmpCopied));

                using (System.IO.FileStream fs = new System.IO.FileStream(fileName, FileMode.Create))
                {
                    encoder.Save(fs);
                }
                DoShowImageLine("图片保存成功！");
            }
        }

        /// <summary>
        /// Compares the extension in lower case, so a.JPEG gives a JPEG encoder, while .png or any
        /// other extension falls back to PNG.
        /// </summary>
        private BitmapEncoder GetBitmapEncoder(string sFilePath)
        {
            string sFileExt = Path.GetExtension(sFilePath).ToLower();
            if (sFileExt.Equals(".jpg") || sFileExt.Equals(".jpeg"))
            {
                return new JpegBitmapEncoder();
            }
            return new PngBitmapEncoder();
        }

        /// <summary>
        /// Shows the picker button whose index equals the current BoardType value in blue and greys
        /// the rest, which relies on the button order matching the enum.
        /// </summary>
        private void UpdateBoardBtnsColor()
        {
            int nIndex = (int)m_BoardType;
            Brush backBtnBrush = (Brush)(new BrushConverter().ConvertFrom("#585858"));
            Brush frontBtnBrush = (Brush)(new BrushConverter().ConvertFrom("#2890BF"));
            for (int i = 0; i < m_ArrBoardBtns.Length; i++)
            {
                m_ArrBoardBtns[i].Foreground = i == nIndex ? frontBtnBrush : backBtnBrush;
            }
        }

        private void DoClosePopBoard()
        {
            if (popBoards.IsOpen)
            {
                popBoards.IsOpen = false;
            }
        }

        private void btnChooseBoards_Click(object sender, RoutedEventArgs e)
        {
            popBoards.IsOpen = true;
            UpdateBoardBtnsColor();
        }

        /// <summary>
        /// Hides both the close prompt and the prompt panel; once hidden, DoOnUpdateAnim stops
        /// moving the arrow even though it stays attached.
        /// </summary>
        private void btnClosePrompt_Click(object sender, RoutedEventArgs e)
        {
            if (gClosePrompt.Visibility == Visibility.Visible)
            {
                gClosePrompt.Visibility = Visibility.Collapsed;
                gPrompts.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Updates the picker button image and highlight, then paints the main grid: solid colours
        /// for the black and white boards, resource images for the grid and spot boards. Any other
        /// type leaves the background unchanged.
        /// </summary>
        private void DoChangeCurBoardBg()
        {
            int nIndex = (int)m_BoardType;
            string sImagePath = m_ImagePrefix + m_ArrBoardImgPaths[nIndex];
            CtrlHelper.ChangeBgByImage(btnChooseBoards, sImagePath, UriKind.RelativeOrAbsolute);

            UpdateBoardBtnsColor();
            string sBoardBgPath = "";
            switch (m_BoardType)
            {
                case BoardType.BlackBoard:
                    gMain.Background = new SolidColorBrush(Color.FromRgb(15, 38, 30));
                    break;
                case BoardType.WhiteBoard:
                    gMain.Background = new SolidColorBrush(Colors.White);
                    break;
                case BoardType.GridBoard:
                    sBoardBgPath = m_ImagePrefix + "GridboardBg.png";
                    CtrlHelper.ChangeBgByImage(gMain, sBoardBgPath, UriKind.RelativeOrAbsolute);
                    break;
                case BoardType.SpotBoard:
                    sBoardBgPath = m_ImagePrefix + "SpotboardBg.png";
                    CtrlHelper.ChangeBgByImage(gMain, sBoardBgPath, UriKind.RelativeOrAbsolute);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The board button's Tag is cast straight to BoardType, so tags must be valid enum values
        /// that also index the board arrays.
        /// </summary>
        private void btnBoard_Click(object sender, RoutedEventArgs e)
        {
            Button btnCurBoard = sender as Button;
            if (btnCurBoard != null)
            {
                int nTag = 0;
                bool bRet = int.TryParse(btnCurBoard.Tag.ToString(), out nTag);
                if (bRet)
                {
                    m_BoardType = (BoardType)nTag;
                    DoChangeCurBoardBg();
                    popBoards.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Turns the editable user image into a plain Image in gImages, using the size and position
        /// from its model, and hides the editor. The new image is what DoStoreImages later saves
        /// with the page.
        /// </summary>
        private void UserImage_LostFocus(object sender, RoutedEventArgs e)
        {
            bUserImage.Visibility = Visibility.Hidden;
            Image imgUserImage = new Image();
            imgUserImage.Stretch = System.Windows.Media.Stretch.Fill;
            imgUserImage.Source = userImage.img.Source;
            imgUserImage.HorizontalAlignment = HorizontalAlignment.Left;
            imgUserImage.VerticalAlignment = VerticalAlignment.Top;
            gImages.Children.Add(imgUserImage);
            imgUserImage.Width = userImage.imgModel.W;
            imgUserImage.Height = userImage.imgModel.H;
            imgUserImage.Margin = new Thickness(userImage.imgModel.X, userImage.imgModel.Y, 0, 0);
        }

        /// <summary>
        /// Files over 5 * 1024 * 1024 = 5,242,880 bytes are refused with a prompt. Smaller ones are
        /// loaded into the editor along with the main grid's size.
        /// </summary>
        private void btnOpenPic_Click(object sender, RoutedEventArgs e)
        {
            DoClosePopBoard();
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = ImageFileFilter;
            if (ofd.ShowDialog() == true)
            {
                string sFilePath = ofd.FileName;
                bool bFileExists = FileHelper.FileExists(sFilePath);
                if (bFileExists)
                {
                    FileInfo curFI = new FileInfo(sFilePath);
                    long fileSize = curFI.Length;
                    if (fileSize > 5 * 1024 * 1024)
                    {
                        DoShowImageLine("单张图片限5MB以下哦~");
                        return;
                    }
                    bUserImage.Visibility = Visibility.Visible;               
                    userImage.SetImage(sFilePath, gMain.Width, gMain.Height); 
                }
            }
        }

        /// <summary>
        /// Replaces the page's image list with every Image child of gImages; children of other
        /// types are skipped.
        /// </summary>
        private void DoStoreImages(int nIndex)
        {
            m_BoradImgCntr[nIndex].imgList.Clear();
            for (int i = 0; i < gImages.Children.Count; i++)
            {
                Image curImg = gImages.Children[i] as Image;
                if (curImg != null)
                {
                    m_BoradImgCntr[nIndex].imgList.Add(curImg);
                }
            }
        }

        /// <summary>
        /// Clears gImages first, so the same Image elements saved earlier by DoStoreImages can be
        /// added back.
        /// </summary>
        private void DoResumeImages(int nIndex)
        {
            gImages.Children.Clear();
            for (int i = 0; i < m_BoradImgCntr[nIndex].imgList.Count; i++)
            {
                gImages.Children.Add(m_BoradImgCntr[nIndex].imgList[i]);
            }
        }

        /// <summary>
        /// Saves the live page into its slot. The stroke listener is detached from the outgoing
        /// collection here, and DoUpdateBoardState attaches it to the incoming one, so every store
        /// must be followed by an update or strokes stop being recorded.
        /// </summary>
        private void DoStoreCurBoardState()
        {
            int nIndex = m_BoradImgCntr.curIndex;
            inkContent.Strokes.StrokesChanged -= Strokes_StrokesChanged;
            m_BoradImgCntr[nIndex].strokes = inkContent.Strokes;
            m_BoradImgCntr[nIndex].cmdStack = m_CmdStack;
            DoStoreImages(nIndex);
            m_BoradImgCntr[nIndex].boardType = m_BoardType;
        }

        /// <summary>
        /// Starts an empty page: a new stroke collection with its own command stack and no images,
        /// appended to the store and made current. m_BoardType is kept, so the new page takes the
        /// current background.
        /// </summary>
        private void DoNewOneBoard()
        {
            inkContent.Strokes = new StrokeCollection();
            m_CmdStack = new CommandStack(inkContent.Strokes);
            gImages.Children.Clear();
            BoardImage image = new BoardImage();
            m_BoradImgCntr.Add(image);
            m_BoradImgCntr.curIndex = m_BoradImgCntr.count - 1;
        }

        /// <summary>
        /// Reattaches the stroke listener to the current collection. When the background differs
        /// from the previous page, it reloads that page's board type and redraws the background.
        /// The counter reads current over total, for example 2/3.
        /// </summary>
        private void DoUpdateBoardState(bool bBoardBgChanged = false)
        {
            inkContent.Strokes.StrokesChanged += Strokes_StrokesChanged;
            if (bBoardBgChanged)
            {
                m_BoardType = m_BoradImgCntr[m_BoradImgCntr.curIndex].boardType;
                DoChangeCurBoardBg();
            }
            tbBoardState.Text = string.Format("{0}/{1}", m_BoradImgCntr.curIndex + 1, m_BoradImgCntr.count);
        }

        /// <summary>
        /// Previous is disabled on the first page, Next shows only when a later page exists, and
        /// Add only on the last page. With 3 pages at index 2, Previous is enabled, Next hidden and
        /// Add shown. These states keep DoSwitchBoard within the store's range.
        /// </summary>
        private void DoUpdateBoardBtnsState()
        {
            btnPrevious.IsEnabled = m_BoradImgCntr.curIndex == 0 ? false : true;
            btnNext.Visibility = m_BoradImgCntr.curIndex < m_BoradImgCntr.count - 1 ? Visibility.Visible : Visibility.Collapsed;
            btnAddBoard.Visibility = m_BoradImgCntr.curIndex == m_BoradImgCntr.count - 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnAddBoard_Click(object sender, RoutedEventArgs e)
        {
            DoStoreCurBoardState();
            DoNewOneBoard();
            DoUpdateBoardState();
            DoUpdateBoardBtnsState();
        }

        /// <summary>
        /// Stores the current page, then moves one step in the chosen direction, loading that
        /// page's strokes, command stack and images. bBoardBgChanged is computed before curIndex
        /// changes, comparing the outgoing and incoming board types, so the background is redrawn
        /// only when it differs.
        /// </summary>
        private void DoSwitchBoard(bool bPrevious)
        {
            DoClosePopBoard();
            DoStoreCurBoardState();
            int nIndex = m_BoradImgCntr.curIndex + 1;
            if (bPrevious)
            {
                nIndex = m_BoradImgCntr.curIndex - 1;
            }
            inkContent.Strokes = m_BoradImgCntr[nIndex].strokes;
            m_CmdStack = m_BoradImgCntr[nIndex].cmdStack;
            DoResumeImages(nIndex);
            bool bBoardBgChanged = m_BoradImgCntr[m_BoradImgCntr.curIndex].boardType != m_BoradImgCntr[nIndex].boardType;
            m_BoradImgCntr.curIndex = nIndex;
            DoUpdateBoardState(bBoardBgChanged);
        }

        /// <summary>
        /// The page buttons are refreshed after each switch to match the new index.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            DoSwitchBoard(true);
            DoUpdateBoardBtnsState();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            DoSwitchBoard(false);
            DoUpdateBoardBtnsState();
        }
    }
}
