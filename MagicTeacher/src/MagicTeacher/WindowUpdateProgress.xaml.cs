/*
 * Runs the client update flow. ShowWindow fetches an update message and shows the prompt panel
 * modally. Agreeing starts an HTTP download of the update URL into the run directory, and
 * DownloadManager events report progress and the end result, which are marshalled onto the UI
 * thread through Dispatcher. On success the finish panel appears, and confirming quits the app for
 * a zip or launches the downloaded exe and then quits. Failures switch to an error panel whose
 * button opens a server page and quits. The field m_Path is set in the constructor, replaced by
 * btn_Agree_Click, and read by btn_Qure_Click.
 */
using System;
using System.Windows;
using System.Threading;
using Download;
using BraneTor;
using System.Windows.Threading;

namespace MagicTeacher
{
    /// <summary>
    /// WindowUpdateProgress.xaml 的交互逻辑
    /// </summary>
    public partial class WindowUpdateProgress : Window
    {
        /// <summary>
        /// A zip download is always saved under this name, whatever the URL's file name is. Other
        /// files keep their own name.
        /// </summary>
        private const string TargetPackageName = "update.zip";

        private string m_Path = "";

        private DownloadManager m_DownloadManager;

        private System.Threading.Thread mProgressThread;

        public WindowUpdateProgress()
        {
            InitializeComponent();

            // This is only a default; btn_Agree_Click sets the real path before any download
            // starts.
            m_Path = EnvironmentPath.getRunPath + "/" + TargetPackageName;
            LogHelper.Log("Path" + m_Path);
            //创建下载管理者
            m_DownloadManager = new DownloadManager();
            m_DownloadManager.OnDownloadProgressChanged += m_DownloadManager_OnDownloadProgressChanged;
            m_DownloadManager.OnDownloadEnd += m_DownloadManager_OnDownloadEnd;
        }

        /// <summary>
        /// The factor of 100 treats the reported progress as a fraction, so 0.42 sets the bar to
        /// 42. The update is posted through the bar's Dispatcher so it runs on the UI thread.
        /// </summary>
        void m_DownloadManager_OnDownloadProgressChanged(float dProgress)
        {
            progressBar1.Dispatcher.BeginInvoke(new ThreadStart(delegate { progressBar1.Value = dProgress * 100f; }));
        }

        void m_DownloadManager_OnDownloadEnd(string sMsg)
        {
            // Only "Error" and "NotFound" count as failure. Any other end message, including an
            // unexpected one, shows the finish panel.
            if(sMsg.Equals("Error") || sMsg.Equals("NotFound"))
            {
                ErrorPrompt();
            }
            else
            {
                gProgress.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    gDownloadFinish.Visibility = Visibility.Visible;
                    ShowStaticText.Visibility = Visibility.Hidden;
                }));
            }
        }

        /// <summary>
        /// A background thread posts a bar update and then sleeps 1500 ms on each of 101
        /// iterations, so one full run takes about 151 seconds.
        /// </summary>
        private void ProgressBegin()
        {
            mProgressThread = new Thread(new System.Threading.ThreadStart(delegate
            {
                for (int i = 0; i <= 100; i++)
                {
                    progressBar1.Dispatcher.BeginInvoke(new ThreadStart(delegate
                    {
                        progressBar1.Value = i;
                    }));

                    System.Threading.Thread.Sleep(1500);
                }


                if (mProgressThread.IsAlive)
                {
                    mProgressThread.Abort();
                }
            }));
            mProgressThread.Start();
        }

        private void btn_Qure_Click(object sender, RoutedEventArgs e)
        {
            // This stays true unless a launch succeeds. A missing file, any other extension, or a
            // failed exe start all end in ErrorPrompt.
            bool bIsLaunchEnd = true;
            if (FileHelper.FileExists(m_Path))
            {
                string fileName = FileHelper.FileNameFromUrl(m_Path);
                // For a zip the app just quits; nothing in this method extracts the package.
                if (fileName.EndsWith(".zip"))
                {
                    bIsLaunchEnd = false;
                    App.instence.AppQuit();
                    
                }
                else if (fileName.EndsWith(".exe"))
                {
                    bool bRet = StartExeHelper.StartNextWithEXName(fileName);
                    // The app quits only when StartNextWithEXName reports success.
                    if (bRet)
                    {
                        bIsLaunchEnd = false;
                        App.instence.AppQuit();
                    }
                }
            }


            if(bIsLaunchEnd)
            {
                ErrorPrompt();
            }
        }

        /// <summary>
        /// This can run on the download's event thread, so the panel switch is posted through
        /// Dispatcher.
        /// </summary>
        private void ErrorPrompt()
        {
            LogHelper.Log("启动失败");

            stpPromptError.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                stpPromptError.Visibility = Visibility.Visible;
                stpPrompt.Visibility = Visibility.Hidden;
                gProgress.Visibility = Visibility.Hidden;
            }));
        }

        private void btn_Agree_Click(object sender, RoutedEventArgs e)
        {
            string strUrl = StartNetworkingSorting.Instance.updateToServer.updateUrl;
            string fileName = FileHelper.FileNameFromUrl(strUrl);
            if(fileName.EndsWith(".zip"))
            {
                m_Path = EnvironmentPath.getRunPath + "\\" + TargetPackageName;
            }
            else
            {
                m_Path = EnvironmentPath.getRunPath + "\\" + fileName;
            }


            stpPrompt.Visibility = Visibility.Hidden;
            gProgress.Visibility = Visibility.Visible;

            // Results arrive later through the two event handlers wired in the constructor.
            m_DownloadManager.StartHttpGET(strUrl, m_Path, DownloadType.DataFile);
        }

        private void SetText(string sMsg)
        {
            LogHelper.Log(sMsg);

            // A null or empty message falls back to the built-in default update text.
            if (string.IsNullOrEmpty(sMsg))
            {
                tbText.Text = "检测到魔法园丁新版本客户端： \r\n优化课件体验；\r\n增加几种功能；\r\n将为您自动升级，无需等待安装；";
            }
            else
            {
                tbText.Text = sMsg;
            }
            

            ShowDialog();
        }

        internal void ShowWindow()
        {
            // The panels are reset to the prompt state before SetText opens the window modally.
            stpPrompt.Visibility = Visibility.Visible;
            gProgress.Visibility = Visibility.Hidden;

            string strMsg = "";
            StartNetworkingSorting.Instance.updateToServer.GetUpdateMsg(out strMsg);
            SetText(strMsg);
        }

        private void btn_Error_Click(object sender, RoutedEventArgs e)
        {
            // Opens the server page before quitting, the same as btn_Open_Click in the prompt
            // dialog.
            ChangeToServerUrl.OpenOrgUrl();
            App.instence.AppQuit();
        }
    }
}
