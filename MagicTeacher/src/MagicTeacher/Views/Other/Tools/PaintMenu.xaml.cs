/*
 * Runs a single floating tool menu that sits at the bottom centre of the primary screen and opens
 * the drawing, board, capture, picture-compare and timer tools. Each tool button first runs
 * DoBeforeClickMenu to prepare the last presentation, records the chosen tool in m_CurMenuType
 * and, for image tools, saves a full-screen snapshot to a temp jpg. It then queues work on the
 * main window's dispatcher that creates the tool window, hides the menu and shows the tool
 * topmost. The fields keep the open tool windows so ResumeSubWindows can raise the current one;
 * DoAfterCloseToolWindow and ClearTimeMenterWindow drop them once the tools close.
 */
using MagicTeacher.Models.PPT;
using MagicTeacher.Src.Business.Other.Tools;
using MagicTeacher.Src.Utils.UIHelper;
using System;
using System.Windows;
using System.Windows.Controls;
using MagicTeacher.Views.Other.FloatingWindow;
using BraneTor;

namespace MagicTeacher.Views.Other.Tools
{
    /// <summary>
    /// PaintMenu.xaml 的交互逻辑
    /// </summary>
    public partial class PaintMenu : Window
    {
        /// <summary>
        /// Backs the instance property; it is created on the first read and reused afterwards.
        /// </summary>
        private static PaintMenu m_Instance = null;
        /// <summary>
        /// Starts as None; ShowMenu switches it to PPTPlayer, and DoBeforeClickMenu acts only for
        /// PPTPlayer, so the tool buttons prepare nothing until ShowMenu has run once.
        /// </summary>
        private BatonPlayer m_BatonPlayer = BatonPlayer.None;
        private TimeMeterWindow m_TimeWindow = null;
        private PaintWindow m_PaintWindow = null;
        private CaptureWindow m_CaptureWindow = null;
        private PictureWindow m_PictureWindow = null;
        /// <summary>
        /// Set by each tool button and never reset to MenuNone after construction; ResumeSubWindows
        /// reads it to pick the one window to bring back on top.
        /// </summary>
        private MenuType m_CurMenuType = MenuType.MenuNone;
        public static PaintMenu instance
        {
            get
            {
                if (null == m_Instance)
                {
                    m_Instance = new PaintMenu();
                }
                return m_Instance;
            }
        }
        /// <summary>
        /// When true, ShowMenu skips the DoBeforeOpenTool call and only shows the window.
        /// </summary>
        public bool resumeMode { get; set; }
        public PaintMenu()
        {
            this.InitializeComponent();
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            double cw = System.Windows.SystemParameters.PrimaryScreenWidth;
            double ch = System.Windows.SystemParameters.PrimaryScreenHeight;
            // Width and Height are already set from the markup by InitializeComponent. For
            // example, a 1920x1080 screen and an 80-high, 400-wide menu give Left = 960 - 200 =
            // 760 and Top = 1080 - 80 = 1000; the int cast drops any fraction.
            this.Left = (int)(cw / 2 - this.Width / 2);
            this.Top = (int)(ch - this.Height);
            this.resumeMode = false;
            this.m_CurMenuType = MenuType.MenuNone;
        }

        public void ShowMenu()
        {
            if (m_BatonPlayer == BatonPlayer.None)
            {
                m_BatonPlayer = BatonPlayer.PPTPlayer;
            }
            // The dispatcher is told about the presentation only when a last presentation with a
            // non-empty path exists and the menu is not being resumed.
            if ((null != PptOperator.GetInstance().lastPPT) &&
                (!String.IsNullOrEmpty(PptOperator.GetInstance().lastPPT.filePath)) &&
                (this.resumeMode == false))
            {
                ToolDispatcher.instance.DoBeforeOpenTool(BatonPlayer.PPTPlayer, 
                    PptOperator.GetInstance().lastPPT.filePath, ToolScreenMode.PaintMenuMode);
            }
            // BeginInvoke only queues this work, so ShowMenu returns before the menu is visible;
            // an existing timer window is shown again along with it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainWindow.instance.titleBar.CloseMessageCenterUserCenter();
                WindowHelper.HideTaskbar();
                this.Topmost = true;
                this.Show();
                if (null != m_TimeWindow)
                {
                    m_TimeWindow.Show();
                }
            }), null);
        }

        public void HideMenu()
        {
            // Queued like ShowMenu, so a HideMenu called from inside a tool button's queued work
            // runs after that work finishes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Topmost = false;
                this.Hide();
                WindowHelper.ShowTaskbar();
            }), null);
        }

        public void CloseMenu()
        {
            // Closes only the timer window; the menu itself and the other tool windows stay as
            // they are.
            if (null != m_TimeWindow)
            {
                m_TimeWindow.DoCloseWindow();
                m_TimeWindow = null;
            }
        }
        public void DoAfterCloseToolWindow()
        {
            // Dropping these references means the next button click builds a fresh window. The
            // timer reference is not cleared here.
            if (null != m_PaintWindow)
            {
                m_PaintWindow = null;
            }
            if (null != m_CaptureWindow)
            {
                m_CaptureWindow = null;
            }
            if (null != m_PictureWindow)
            {
                m_PictureWindow = null;
            }
            //若浮动窗口为置顶状态，则置顶菜单后顶掉浮动窗口，所以再次设置
            if (FloatingWindow.FloatingWindow.instance.Topmost != true)
            {
                FloatingWindow.FloatingWindow.instance.Topmost = true;
            }
        }
        /// <summary>
        /// Every button except the timer uses the FullScreenMode default. The timer passes
        /// SubScreenMode, so the floating window keeps its topmost state for it.
        /// </summary>
        private void DoBeforeClickMenu(ToolScreenMode eMode = ToolScreenMode.FullScreenMode)
        {
            switch (m_BatonPlayer)
            {
                case BatonPlayer.PPTPlayer:
                    {
                        // With no last presentation nothing happens. Unlike ShowMenu, the file
                        // path is not checked for emptiness before it is passed on.
                        if (null != PptOperator.GetInstance().lastPPT)
                        {
                            if (FloatingWindow.FloatingWindow.instance.Topmost == true &&
                                eMode == ToolScreenMode.FullScreenMode)
                            {
                                /*
                                    全屏模式下取消浮动窗口置顶，以防挡住PPT当前页面右下角的播放页码;
                                    尤其是翻页笔指点画笔按钮后，会出现PPT图片水印，导致鼠标事件无响应
                                 */
                                FloatingWindow.FloatingWindow.instance.Topmost = false;
                            }
                            ToolDispatcher.instance.DoBeforeOpenTool(BatonPlayer.PPTPlayer, 
                                PptOperator.GetInstance().lastPPT.filePath, eMode);
                            PptOperator.GetInstance().lastPPT.Show();
                        }
                    }
                    break;
            }
        }
        public void ResumeSubWindows()
        {
            // Only the window that matches the last chosen tool is raised. The board uses the
            // shared boardInstance, so it has no stored field to check.
            if ((m_CurMenuType == MenuType.MenuPainter) &&
                (null != m_PaintWindow))
            {
                m_PaintWindow.Topmost = true;
            }
            if (m_CurMenuType == MenuType.MenuBoard)
            {
                PaintWindow.boardInstance.Topmost = true;
            }
            if ((m_CurMenuType == MenuType.MenuCapture) &&
                (null != m_CaptureWindow))
            {
                m_CaptureWindow.Topmost = true;
            }
            if ((m_CurMenuType == MenuType.MenuComparePic) &&
                (null != m_PictureWindow))
            {
                m_PictureWindow.Topmost = true;
            }
            if ((m_CurMenuType == MenuType.MenuTimer) &&
                (null != m_TimeWindow))
            {
                m_TimeWindow.Topmost = true;
            }
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window object alive, so the shared instance can be shown again.
            // It then hides and restores the taskbar like HideMenu, but at once rather than
            // queued.
            e.Cancel = true;
            this.Hide();
            WindowHelper.ShowTaskbar();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // 避免首次显示本窗体时，发生PPT监听线程挂起
            this.Owner = null;
        }
        /// <summary>
        /// Deletes earlier snapshots with the same prefix, then names a new one. For example, if
        /// Ticks were 5, the path is persistentTempPath + "\CurImage_Sydator_5.jpg". The leading
        /// backslash is needed because the parts are joined without a separator.
        /// </summary>
        private string DoBeforeSnapScreen()
        {
            FileHelper.DeleteSpecificFiles(EnvironmentPath.persistentTempPath, "CurImage_Sydator_", "jpg");
            string time = string.Format(@"\CurImage_Sydator_{0}.jpg", DateTime.Now.Ticks.ToString());
            string sImage = EnvironmentPath.persistentTempPath + time;
            return sImage;
        }
        private void btnPainter_Click(object sender, RoutedEventArgs e)
        {            
            DoBeforeClickMenu();
            // The finally block re-enables the button as soon as the dispatcher work is queued.
            // The disable therefore covers only the snapshot step, not the creation of the window.
            this.btnPainter.IsEnabled = false;
            try
            {
                m_CurMenuType = MenuType.MenuPainter;

                string sImagePath = DoBeforeSnapScreen();
                // If the snapshot fails, no window opens, but m_CurMenuType already names the
                // painter.
                if (ImageHelper.SnapFullScreen(sImagePath))
                {
                    // Called before the tool window is given MainWindow as its owner.
                    MainWindow.instance.SetHitTestVisible(true);
                    MainWindow.instance.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        m_PaintWindow = new PaintWindow(PaintWindow.PaintWindowMode.PainterMode);
                        // In painter mode the board controls are hidden and the frozen screen
                        // snapshot becomes the background, so strokes appear over the captured
                        // screen.
                        m_PaintWindow.HideBoardUI();
                        m_PaintWindow.DoChangePainterBg(sImagePath);
                        m_PaintWindow.Owner = (MainWindow)MainWindow.instance;
                        HideMenu();

                        m_PaintWindow.Topmost = true;
                        m_PaintWindow.Show();
                    }), null);                  
                }
            }
            finally
            {
                this.btnPainter.IsEnabled = true;
            }
        }

        private void btnBoard_Click(object sender, RoutedEventArgs e)
        {
            DoBeforeClickMenu();
            this.btnBoard.IsEnabled = false;
            try
            {
                m_CurMenuType = MenuType.MenuBoard;

                MainWindow.instance.SetHitTestVisible(true);
                MainWindow.instance.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // boardInstance is shared between clicks, so its owner is set only the first
                    // time, while shouldPopBoards is set to true on every open.
                    if (null == PaintWindow.boardInstance.Owner)
                    {
                        PaintWindow.boardInstance.Owner = (MainWindow)MainWindow.instance;
                    }
                    HideMenu();

                    PaintWindow.boardInstance.Topmost = true;
                    PaintWindow.boardInstance.shouldPopBoards = true;
                    PaintWindow.boardInstance.Show();

                }), null);
            }
            finally
            {
                this.btnBoard.IsEnabled = true;
            }
        }

        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            DoBeforeClickMenu();
            this.btnCapture.IsEnabled = false;
            try
            {
                m_CurMenuType = MenuType.MenuCapture;

                string sImagePath = DoBeforeSnapScreen();
                if (ImageHelper.SnapFullScreen(sImagePath))
                {
                    MainWindow.instance.SetHitTestVisible(true);
                    MainWindow.instance.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        m_CaptureWindow = new CaptureWindow();
                        m_CaptureWindow.DoChangePictureBg(sImagePath);
                        m_CaptureWindow.Owner = (MainWindow)MainWindow.instance;
                        HideMenu();

                        m_CaptureWindow.Topmost = true;
                        // ShowDialog blocks inside this queued callback until the capture window
                        // closes.
                        m_CaptureWindow.ShowDialog();
                    }), null);                    
                }
            }
            finally
            {
                this.btnCapture.IsEnabled = true;
            }
        }

        private void btnComparePic_Click(object sender, RoutedEventArgs e)
        {
            DoBeforeClickMenu();
            this.btnComparePic.IsEnabled = false;
            try
            {
                m_CurMenuType = MenuType.MenuComparePic;

                string sImagePath = DoBeforeSnapScreen();
                if (ImageHelper.SnapFullScreen(sImagePath))
                {
                    MainWindow.instance.SetHitTestVisible(true);
                    MainWindow.instance.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        m_PictureWindow = new PictureWindow();
                        m_PictureWindow.DoChangePictureBg(sImagePath);
                        m_PictureWindow.Owner = (MainWindow)MainWindow.instance;
                        HideMenu();
                        
                        m_PictureWindow.Topmost = true;
                        // Modal like the capture tool; the menu was hidden just before, so it
                        // stays hidden while the picture window is open.
                        m_PictureWindow.ShowDialog();
                    }), null);                 
                }
            }
            finally
            {
                this.btnComparePic.IsEnabled = true;
            }
        }

        private void btnTimer_Click(object sender, RoutedEventArgs e)
        {
            // Allows only one timer. A repeat click while the reference is set does nothing until
            // ClearTimeMenterWindow or CloseMenu clears it.
            if (null != m_TimeWindow)
            {
                return;
            }
            DoBeforeClickMenu(ToolScreenMode.SubScreenMode);
            this.btnTimer.IsEnabled = false;
            try
            {
                m_CurMenuType = MenuType.MenuTimer;

                MainWindow.instance.SetHitTestVisible(true);
                MainWindow.instance.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The timer gets no owner and HideMenu is not called, so the menu stays
                    // visible next to the timer; ShowMenu also shows this window again.
                    m_TimeWindow = new TimeMeterWindow();
                    m_TimeWindow.Topmost = true;
                    m_TimeWindow.Show();
                }), null);                
            }
            finally
            {
                this.btnTimer.IsEnabled = true;
            }
        }
        public void ClearTimeMenterWindow()
        {
            // Only drops the reference without closing anything, so the next timer click can
            // create a new window.
            if (null != m_TimeWindow)
            {
                m_TimeWindow = null;
            }
        }
    }
}
