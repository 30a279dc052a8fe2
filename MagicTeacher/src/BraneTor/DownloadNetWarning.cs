/*
 * Shows a rotating progress window for resource downloads, reached through one shared instance
 * that is created on first use. BeginDownload stores a count prefix such as "2/5(" and asks the
 * main window's dispatcher to create the window. UpdateDownloadText and UpdateDownloadProgress
 * then refresh that prefix and append a rounded percentage, and EndDownload closes the window. A
 * request flag guarded by m_CreateLock lets EndDownload cancel a window whose creation is still
 * queued. The window object itself is the lock that orders its setup, updates and closing.
 */
using System;
using System.Text;
using System.Windows;
using MagicTeacher;
using MagicTeacher.Views.Widgets;
using System.Windows.Threading;

namespace BraneTor
{
    public class DownloadNetWarning
    {
        /// <summary>
        /// Threshold for UpdateDownloadText: the prefix is rebuilt only when the resource number is
        /// above it. EndDownload sets it back to 1.
        /// </summary>
        private int m_CurNum = 1;
        public string m_ProgressText{set;get;}
        private RotateProgressWindow m_ProgressWindow;//加载进度图
        private readonly object m_CreateLock = new object();
        /// <summary>
        /// True from BeginDownload until EndDownload. The queued creation code checks it, so no
        /// window opens after the download has already ended.
        /// </summary>
        private bool m_WindowRequested;
        public DownloadNetWarning()
        {

        }
        public static DownloadNetWarning s_Instance;
        public static DownloadNetWarning instance
        {
            get
            {
                // Created on first access, with no locking around the check.
                if (s_Instance == null)
                {
                    s_Instance = new DownloadNetWarning();
                }
                return s_Instance;
            }
        }
        public void ShowWarningInit()
        {
           
        }
       
        public void SetProgress(string s_Num)
        {
          
        }
        public void SetProgress(float dNum)
        {
            string sNum = (dNum * 100).ToString("f0") + "%)";
        }
        /// <summary>
        /// 开始下载时显示进度条
        /// </summary>
        /// <param name="nCurNum"></param>
        /// <param name="nTotalNum"></param>
        public void BeginDownload(int nCurNum, int nTotalNum)
        {
            #region IsMinShi
            StringBuilder builder = new StringBuilder();
            // Example: nCurNum 2 and nTotalNum 5 give "2/5(". A single resource gives just "(".
            // The percentage and the closing ")" are added later.
            if (nTotalNum > 1)
            {
                builder.Append(nCurNum.ToString());
                builder.Append("/");
                builder.Append(nTotalNum.ToString());
                builder.Append("(");
            }
            else
            {
                builder.Append("(");
            }
            m_ProgressText = builder.ToString();
            lock (m_CreateLock)
            {
                m_WindowRequested = true;
            }
            // This check runs outside the lock and only avoids a needless dispatch. The queued
            // action checks both conditions again under m_CreateLock, so two quick calls still
            // create one window.
            if (m_ProgressWindow == null)
            {
                System.Windows.Threading.Dispatcher dis = MainWindow.instance.Dispatcher;
                // The window is created asynchronously on the main window's dispatcher thread.
                // m_ProgressWindow stays null until this runs, so progress updates before then are
                // skipped by their null check.
                dis.BeginInvoke(new Action(() =>
                {
                    RotateProgressWindow window;
                    lock (m_CreateLock)
                    {
                        if (!m_WindowRequested || m_ProgressWindow != null)
                        {
                            return;
                        }
                        window = m_ProgressWindow = new RotateProgressWindow();
                    }
                    // Locks the same window object that UpdateDownloadProgress and EndDownload
                    // lock, so they wait until the owner, position and first text are set.
                    // Exceptions while showing the window are swallowed.
                    lock (window)
                    {
                        try
                        {
                            m_ProgressWindow.Owner = MainWindow.instance;
                            m_ProgressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            m_ProgressWindow.BeginRotation();
                            m_ProgressWindow.Show();
                            m_ProgressWindow.UpdateInfo(m_ProgressText + "0%)");
                        }
                        catch
                        {
                        }
                    }
                }));
            }
            #endregion
        }
        /// <summary>
        /// 更新下载文本信息
        /// </summary>
        /// <param name="nCurNum"></param>
        /// <param name="nTotalNum"></param>
        public void UpdateDownloadText(int nCurNum,int nTotalNum)
        {
            #region IsMinShi

            if (nCurNum > m_CurNum)
            {
                StringBuilder builder = new StringBuilder();

                if (nTotalNum > 1)
                {
                    builder.Append(nCurNum.ToString());
                    builder.Append("/");
                    builder.Append(nTotalNum.ToString());
                    builder.Append("(");
                }
                else
                {
                    builder.Append("(");
                }
                m_ProgressText = builder.ToString();
            }
            #endregion
        }
          /// <summary>
        /// 更新下载进度条
        /// </summary>
        /// <param name="dNum"></param>
        public void UpdateDownloadProgress(float dNum)
        {
            #region
            if (m_ProgressWindow != null)
            {
                lock (m_ProgressWindow)
                {
                    // Example: prefix "2/5(" and dNum 0.456 give "2/5(46%)". "f0" rounds to a
                    // whole percent, and dNum is treated as a fraction, so 1 shows 100%.
                    string s_Num = m_ProgressText + (dNum * 100).ToString("f0") + "%)";
                    m_ProgressWindow.UpdateInfo(s_Num);
                }
            }
            #endregion
        }
        /// <summary>
        /// 下载结束关闭进度条
        /// </summary>
        public void EndDownload()
        {
            #region
            m_CurNum = 1;
            lock (m_CreateLock)
            {
                // Cleared before the window is closed, so a creation still queued on the
                // dispatcher returns without opening a window.
                m_WindowRequested = false;
            }
            if (m_ProgressWindow != null)
            {
                lock (m_ProgressWindow)
                {
                    m_ProgressWindow.CloseEx();
                    // Nulled under the window's lock, so a later BeginDownload can create a new
                    // window.
                    m_ProgressWindow = null;
                }
            }
            #endregion
        }
        public void SetProgressText(string sMsg)
        {
        }
        public void CloseWarning()
        {
            ActiveThis(false);
        }
        public void ShowLoading(bool bIsShow)
        {
            ShowWarningInit();
            if (bIsShow)
            {
                SetProgressText("加载中");
            }

        }
        public void ShowWarningDownFalse()
        {
            ShowWarningInit();
            ActiveThis(true);
        }
        public void ShowWarningNoNet(bool bIsShow)
        {
            ShowWarningInit();
            ActiveThis(true);
        }
        public void ShowWaring3GNet(bool bIsShow)
        {
            ShowWarningInit();
            ActiveThis(true);
        }
        private void ActiveThis(bool bIsActive)
        {
          
        }


    }

}
