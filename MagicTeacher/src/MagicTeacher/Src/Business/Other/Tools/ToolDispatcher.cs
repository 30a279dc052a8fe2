/*
 * Opens and tracks the classroom tool windows: painter, board, capture, picture compare and timer.
 * A courseware player message is split on a fixed separator into a tool flag and an optional image
 * file. DoHandlePlayerMsg records CoursePlayer as the caller, then a DoStart method sets the
 * current menu type and creates the window on MainWindow's dispatcher. m_ToolOpened blocks further
 * messages until DoAfterCloseTool runs. The batonPlayer, subToolMode and m_Param values set by
 * DoBeforeOpenTool decide what DoAfterCloseTool and ResumePaintMenu restore.
 */
namespace MagicTeacher.Src.Business.Other.Tools
{
    using BraneTor;
    using MagicTeacher.Models.PPT;
    using MagicTeacher.Views.Other.Tools;
    using System;
    using System.Text.RegularExpressions;

    internal class ToolDispatcher
    {
        private const string s_MsgSeparator = "-!@#qwe-";
        /// <summary>
        /// True while a painter, board, capture or compare tool is open; the timer never sets it.
        /// DoAfterCloseTool clears it.
        /// </summary>
        private bool m_ToolOpened;
        /// <summary>
        /// File that DoAfterCloseTool reopens through PptOperator when the caller was the PPT
        /// player. When it is empty, nothing is reopened.
        /// </summary>
        private string m_Param;
        /// <summary>
        /// Tool number parsed from the message: 1 painter, 2 board, 3 capture, 4 picture compare, 5
        /// timer. These match the s_...Flag constants, although the switch uses the literals.
        /// </summary>
        private int m_ToolFlag;
        /// <summary>
        /// File name relative to the courseware cache directory, used as a tool's background image.
        /// It is empty when the message has no third part.
        /// </summary>
        private string m_CaptureImgFile;
        private MenuType m_CurMenuType;
        /// <summary>
        /// The window fields below are assigned inside dispatcher callbacks, so each stays null
        /// until the UI thread runs its callback.
        /// </summary>
        private MagicTeacher.Views.Other.Tools.TimeMeterWindow m_TimeWindow;
        private MagicTeacher.Views.Other.Tools.PaintWindow m_PaintWindow;
        private MagicTeacher.Views.Other.Tools.CaptureWindow m_CaptureWindow;
        private MagicTeacher.Views.Other.Tools.PictureWindow m_PictureWindow;
        private const int s_PainterFlag = 1;
        private const int s_BoardFlag = 2;
        private const int s_CaptureFlag = 3;
        private const int s_ComparePicFlag = 4;
        private const int s_TimerFlag = 5;
        private static ToolDispatcher s_Instance;

        public BatonPlayer batonPlayer { get; set; }

        public ToolScreenMode subToolMode { get; set; }

        public static ToolDispatcher instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new ToolDispatcher();
                }
                return s_Instance;
            }
        }

        private ToolDispatcher()
        {
            this.m_CurMenuType = MenuType.MenuNone;
            this.InitFields();
        }

		/// <summary>
		/// Sets the window of the current menu type back to topmost. The board needs no null check
		/// because it is the shared static boardInstance.
		/// </summary>
		public void ResumeSubWindows()
		{
			if(this.m_CurMenuType == MenuType.MenuPainter && this.m_PaintWindow != null)
			{
				this.m_PaintWindow.Topmost = true;
				return;
			}
			if(this.m_CurMenuType == MenuType.MenuBoard)
			{
				MagicTeacher.Views.Other.Tools.PaintWindow.boardInstance.Topmost = true;
				return;
			}
			if(this.m_CurMenuType == MenuType.MenuCapture && this.m_CaptureWindow != null)
			{
				this.m_CaptureWindow.Topmost = true;
				return;
			}
			if(this.m_CurMenuType == MenuType.MenuComparePic && this.m_PictureWindow != null)
			{
				this.m_PictureWindow.Topmost = true;
			}
		}

        /// <summary>
        /// Closes the timer on the UI thread and drops the other tool window references. Those
        /// other windows are not closed here.
        /// </summary>
        public void DoAfterCloseCourseware()
        {
            if (this.m_TimeWindow != null)
            {
                MainWindow.instance.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.m_TimeWindow.DoCloseWindow();
                    // The reference is cleared inside the callback, so DoStartTimer can create a
                    // new timer only after this callback has run.
                    this.m_TimeWindow = null;
                }), new object[0]);
            }
            if (this.m_PaintWindow != null)
            {
                this.m_PaintWindow = null;
            }
            if (this.m_CaptureWindow != null)
            {
                this.m_CaptureWindow = null;
            }
            if (this.m_PictureWindow != null)
            {
                this.m_PictureWindow = null;
            }
        }

        /// <summary>
        /// Shared by the constructor and ResumeInitStates: no calling player, paint-menu mode, no
        /// tool open and no file to reopen.
        /// </summary>
        private void InitFields()
        {
            this.batonPlayer = BatonPlayer.None;
            this.subToolMode = ToolScreenMode.PaintMenuMode;
            this.m_ToolOpened = false;
            this.m_Param = "";
        }

        /// <summary>
        /// Example: "a-!@#qwe-3-!@#qwe-pic.png" splits into three parts, giving flag 3 and file
        /// pic.png. Two parts give a flag and an empty file, and one part returns false. A
        /// non-numeric second part makes TryParse return false and set m_ToolFlag to 0.
        /// </summary>
        private bool DoParseMsg(string sMsg)
        {
            bool flag = false;
            string[] strArray = Regex.Split(sMsg, "-!@#qwe-", RegexOptions.IgnoreCase);
            if (strArray.Length >= 2)
            {
                flag = int.TryParse(strArray[1], out this.m_ToolFlag);
            }
            // Only exactly three parts yield a file; four or more parts leave the file empty.
            if (strArray.Length == 3)
            {
                this.m_CaptureImgFile = strArray[2];
            }
            else
            {
                this.m_CaptureImgFile = "";
            }
            return flag;
        }

        public void DoHandlePlayerMsg(string sMsg)
        {
            // While a tool is open, every new message is ignored.
            if (!this.m_ToolOpened)
            {
                ToolScreenMode mode;
                bool flag = this.DoParseMsg(sMsg);
                if (flag)
                {
                    // Only the timer runs in TimerMode; every other flag, including an unknown
                    // one, uses PaintMenuMode.
                    if (this.m_ToolFlag == 5)
                    {
                        mode = ToolScreenMode.TimerMode;
                    }
                    else
                    {
                        mode = ToolScreenMode.PaintMenuMode;
                    }
                    // This call runs before the switch, so a flag outside 1..5 still records
                    // CoursePlayer and clears m_Param without opening any tool.
                    this.DoBeforeOpenTool(BatonPlayer.CoursePlayer, "", mode);
                    int toolFlag = this.m_ToolFlag;
                    switch (toolFlag)
                    {
                        case 1:
                        {
                            this.m_ToolOpened = true;
                            this.DoStartPainter();
                            break;
                        }
                        case 2:
                        {
                            this.m_ToolOpened = true;
                            this.DoStartBoard();
                            break;
                        }
                        case 3:
                        {
                            this.m_ToolOpened = true;
                            this.DoStartCapture();
                            break;
                        }
                        case 4:
                        {
                            this.m_ToolOpened = true;
                            this.DoStartComparePic();
                            break;
                        }
                        default:
                        {
                            // The timer leaves m_ToolOpened false, so messages keep being handled
                            // while the timer is shown.
                            if (toolFlag == 5)
                            {
                                this.DoStartTimer();
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// m_CaptureImgFile is read when the dispatcher callback runs, not when it is queued.
        /// </summary>
        private void DoStartPainter()
        {
            MainWindow.instance.SetHitTestVisible(true);
            this.m_CurMenuType = MenuType.MenuPainter;
            MainWindow.instance.Dispatcher.BeginInvoke(new Action(delegate {
                this.m_PaintWindow = new MagicTeacher.Views.Other.Tools.PaintWindow(PaintWindow.PaintWindowMode.PainterMode);
                this.m_PaintWindow.HideBoardUI();
                // A background is applied only if the cache directory plus the message's file name
                // is an existing file; otherwise no background is set.
                string file = CoursewareCache.GetCoursewareCacheDirectory() + this.m_CaptureImgFile;
                if (FileHelper.FileExists(file))
                {
                    this.m_PaintWindow.DoChangePainterBg(file);
                }
                this.m_PaintWindow.Owner = MainWindow.instance;
                this.m_PaintWindow.Topmost = true;
                this.m_PaintWindow.Show();
            }), new object[0]);
        }

        /// <summary>
        /// The board reuses the static boardInstance instead of creating a new window, and its
        /// Owner is assigned only the first time. Unlike the other tools, this path does not call
        /// SetHitTestVisible.
        /// </summary>
        private void DoStartBoard()
        {
            this.m_CurMenuType = MenuType.MenuBoard;
            MainWindow.instance.Dispatcher.BeginInvoke(new Action(delegate {
                if (MagicTeacher.Views.Other.Tools.PaintWindow.boardInstance.Owner == null)
                {
                    MagicTeacher.Views.Other.Tools.PaintWindow.boardInstance.Owner = MainWindow.instance;
                }
                MagicTeacher.Views.Other.Tools.PaintWindow.boardInstance.Topmost = true;
                MagicTeacher.Views.Other.Tools.PaintWindow.boardInstance.shouldPopBoards = true;
                MagicTeacher.Views.Other.Tools.PaintWindow.boardInstance.Show();
            }), new object[0]);
        }

        private void DoStartCapture()
        {
            MainWindow.instance.SetHitTestVisible(true);
            this.m_CurMenuType = MenuType.MenuCapture;
            MainWindow.instance.Dispatcher.BeginInvoke(new Action(delegate {
                this.m_CaptureWindow = new MagicTeacher.Views.Other.Tools.CaptureWindow();
                string file = CoursewareCache.GetCoursewareCacheDirectory() + this.m_CaptureImgFile;
                if (FileHelper.FileExists(file))
                {
                    this.m_CaptureWindow.DoChangePictureBg(file);
                }
                this.m_CaptureWindow.Owner = MainWindow.instance;
                this.m_CaptureWindow.Topmost = true;
                // ShowDialog makes the capture window modal, so this callback does not return
                // until the window closes.
                this.m_CaptureWindow.ShowDialog();
            }), new object[0]);
        }

        private void DoStartComparePic()
        {
            MainWindow.instance.SetHitTestVisible(true);
            this.m_CurMenuType = MenuType.MenuComparePic;
            MainWindow.instance.Dispatcher.BeginInvoke(new Action(delegate {
                this.m_PictureWindow = new MagicTeacher.Views.Other.Tools.PictureWindow();
                string file = CoursewareCache.GetCoursewareCacheDirectory() + this.m_CaptureImgFile;
                if (FileHelper.FileExists(file))
                {
                    this.m_PictureWindow.DoChangePictureBg(file);
                }
                this.m_PictureWindow.Owner = MainWindow.instance;
                this.m_PictureWindow.Topmost = true;
                // Also modal, like the capture window.
                this.m_PictureWindow.ShowDialog();
            }), new object[0]);
        }

        /// <summary>
        /// Opens at most one timer: flag 5 is ignored while m_TimeWindow is set, until
        /// DoAfterCloseCourseware or ClearTimeMenterWindow clears it.
        /// </summary>
        private void DoStartTimer()
        {
            if (this.m_TimeWindow == null)
            {
                MainWindow.instance.SetHitTestVisible(true);
                this.m_CurMenuType = MenuType.MenuTimer;
                MainWindow.instance.Dispatcher.BeginInvoke(new Action(delegate {
                    this.m_TimeWindow = new MagicTeacher.Views.Other.Tools.TimeMeterWindow();
                    this.m_TimeWindow.Topmost = true;
                    this.m_TimeWindow.Show();
                }), new object[0]);
            }
        }

        public void ResumeInitStates()
        {
            this.InitFields();
        }

        /// <summary>
        /// Records who opened the tool and what to restore: the calling player, the screen mode
        /// and, for the PPT player, a file to reopen.
        /// </summary>
        public void DoBeforeOpenTool(BatonPlayer ePlayer, string sParam, ToolScreenMode eMode = ToolScreenMode.PaintMenuMode)
        {
            this.batonPlayer = ePlayer;
            this.subToolMode = eMode;
            this.m_Param = sParam;
        }

        /// <summary>
        /// Hands control back to the player stored in batonPlayer. batonPlayer itself is left
        /// unchanged; ResumeInitStates resets it to None.
        /// </summary>
        public void DoAfterCloseTool()
        {
            switch (this.batonPlayer)
            {
                case BatonPlayer.None:
                    break;

                case BatonPlayer.PPTPlayer:
                {
                    if (!string.IsNullOrEmpty(this.m_Param))
                    {
                        PptOperator.GetInstance().OpenFile(this.m_Param, false);
                    }
                    PaintMenu.instance.DoAfterCloseToolWindow();
                    break;
                }
                case BatonPlayer.CoursePlayer:
                {
                    PlayCourseware.Instance.ResumeCurCourseware();
                    break;
                }
                default:
                {
                    break;
                }
            }

            this.subToolMode = ToolScreenMode.PaintMenuMode;
            // Clearing this lets DoHandlePlayerMsg accept the next message.
            this.m_ToolOpened = false;
        }

        /// <summary>
        /// True only when no player is recorded as having opened a tool.
        /// </summary>
        public bool ShouldResumeWindowState()
        {
            return (this.batonPlayer == BatonPlayer.None);
        }

        /// <summary>
        /// Acts only for the PPT player when a last-opened deck exists. Outside full-screen mode it
        /// reopens the deck and shows the menu if the menu is not topmost; in full-screen mode it
        /// only restores PaintMenu's sub windows.
        /// </summary>
        public void ResumePaintMenu()
        {
            if (this.batonPlayer == BatonPlayer.PPTPlayer && PptOperator.GetInstance().lastPPT != null)
            {
                if (!string.IsNullOrEmpty(PptOperator.GetInstance().lastPPT.filePath) && (this.subToolMode != ToolScreenMode.FullScreenMode))
                {
                    // resumeMode is true only around the reopen; the finally block resets it even
                    // if OpenFile throws.
                    PaintMenu.instance.resumeMode = true;
                    try
                    {
                        PptOperator.GetInstance().OpenFile(PptOperator.GetInstance().lastPPT.filePath, false);
						
						if (!PaintMenu.instance.Topmost)
						{
							PaintMenu.instance.ShowMenu();
						}
                    }
                    finally
                    {
                        PaintMenu.instance.resumeMode = false;
                    }
                }
                if (this.subToolMode == ToolScreenMode.FullScreenMode)
                {
                    PaintMenu.instance.ResumeSubWindows();
                }
            }
        }

        /// <summary>
        /// Dropping the reference lets DoStartTimer open a new timer; PaintMenu's own reference is
        /// cleared as well.
        /// </summary>
        public void ClearTimeMenterWindow()
        {
            if (this.m_TimeWindow != null)
            {
                this.m_TimeWindow = null;
            }
            PaintMenu.instance.ClearTimeMenterWindow();
        }
    }
}
