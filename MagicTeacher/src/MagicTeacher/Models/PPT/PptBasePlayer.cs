/*
 * Base class for the slide-show players. A subclass opens a file and sets the window handle and
 * open flag, and this class shows, hides and checks that window through user32 calls. Show reopens
 * the file when the window is gone.
 */
namespace MagicTeacher.Models.PPT
{
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;

    public abstract class PptBasePlayer
    {
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        public static extern int ShowWindow(int hwnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "IsWindow")]
        public static extern bool IsWindow(int hWnd);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(int hWnd);

        /// <summary>
        /// nCmdShow values passed to ShowWindow.
        /// </summary>
        public const int SW_SHOW = 5;
        public const int SW_HIDE = 0;
        private const int SW_SHOWMINIMIZED = 2;

        public string filePath { get; protected set; }
        protected int m_HWND;
        protected bool m_Open;

        public virtual bool isValid()
        {
            // The handle must still name a live window, so a window closed from outside makes the
            // player invalid even while m_Open is set.
            return m_Open && PptBasePlayer.IsWindow(m_HWND);
        }

        public void Show()
        {
            try
            {
                if (isValid())
                {
                    PptBasePlayer.ShowWindow(m_HWND, PptBasePlayer.SW_SHOW);
                }
                else
                {
                    // Open stores a new m_HWND, which the foreground call below then uses.
                    Open(filePath);
                }
                PptBasePlayer.SetForegroundWindow(m_HWND);
            }
            catch { }
        }

        public void Hide()
        {
            try
            {
                // Hide does nothing once the show has ended and m_Open is false.
                if (m_Open)
                {
                    PptBasePlayer.ShowWindow(m_HWND, PptBasePlayer.SW_HIDE);
                }
            }
            catch { }
        }

        public abstract bool Open(string sFilePath);

        public abstract void Close();
    }
}
