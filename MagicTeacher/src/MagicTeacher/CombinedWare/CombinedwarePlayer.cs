/*
 * A single shared instance downloads a combined courseware's resources and then opens the player
 * dialog. StartLoadResource gives the bean to DownloadResourcesCtr. The controller's events drive
 * the rest: starting a download sets m_IsLoading and shows the progress view, each finished
 * resource advances the counter, and completion opens CombinedCoursewarePlayer on the main
 * window's dispatcher. A handler on WPF's per-frame rendering event queues a callback that runs
 * Update only while m_IsLoading is true. Update refreshes progress and stops on connection errors.
 * m_IsLoading also makes a repeat request for the same bean return early.
 */
using System;
using System.Windows;
using System.Windows.Media;
using BraneTor;
using Download;
using MagicTeacher.Views.CombinedWare;
using System.Windows.Threading;


namespace MagicTeacher.CombinedWare
{
    public class CombinedwarePlayer
    {
        /// <summary>
        /// Created on first access to Instance.
        /// </summary>
        private static CombinedwarePlayer s_Instance = null;//唯一实例

        /// <summary>
        /// Replaced each time a player dialog is opened; used to show error lines at its bottom.
        /// </summary>
        public CombinedCoursewarePlayer curOpenWindow //当前的打开的窗体
        {
            get;
            set;
        }

        public static CombinedwarePlayer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new CombinedwarePlayer();
                }
                return s_Instance;
            }
        }

        
        private CombinedWareBean m_CombinedwareBean = null;	//要浏览的课件
        private bool m_IsLoading = false;//是否正在加载资源
        private bool m_OpenLoadScene = false;//是否正在加载场景
        /// <summary>
        /// Set when the user has agreed to download over a mobile-data connection.
        /// </summary>
        private bool m_Is4GNetDownload = false;
        /// <summary>
        /// Stored from StartLoadResource; not read elsewhere in this class.
        /// </summary>
        private bool m_IsBackground = false;

        private DownloadResourcesCtr m_DownloadResourcesCtr = null;//下载资源控制器
        /// <summary>
        /// One-based and clamped so it never exceeds the controller's resource count.
        /// </summary>
        private int m_CurNum = 1;//记录当前正在下载的是第几个资源，用于下载界面提示
        
        
        /// <summary>
        /// Subscribes once to the controller's events and to CompositionTarget.Rendering; being a
        /// single instance, these stay attached for the program's life.
        /// </summary>
        private CombinedwarePlayer()
        {
            m_DownloadResourcesCtr = new DownloadResourcesCtr();
            m_DownloadResourcesCtr.OnStartDownloadRes += DoStartDownloadRes;
            m_DownloadResourcesCtr.OnDownloadOneResEnd += DoDownloadOneResEnd;
            m_DownloadResourcesCtr.OnAllDownloadEnd += DoAllDownloadEnd;

            CompositionTarget.Rendering += DoOnRender;
        }

        /// <summary>
        /// 出错时，在最下方显示错误信息
        /// </summary>
        /// <param name="sMsg"></param>
        public void ShowPromptLine(string sMsg)
        {
            if (curOpenWindow != null)
            {
                curOpenWindow.ShowPromptLine(sMsg);
            }
        }
        

        /// <summary>
        /// 开始加载下载pre包以及灌下载包资源
        /// </summary>
        /// <param name="oCombinedwareBean"></param>
        public void StartLoadResource(CombinedWareBean oCombinedwareBean,bool bBackground)
        {
            // A request for a different bean (IsSame with true) clears the loading flag so it is
            // not blocked; the same bean while loading returns at once.
            if (m_CombinedwareBean != null && !m_CombinedwareBean.IsSame(oCombinedwareBean, true))
            {
                m_IsLoading = false;
            }

            if (m_IsLoading)
            {
                return;
            }

            m_Is4GNetDownload = false;
            m_CombinedwareBean = oCombinedwareBean;
            m_OpenLoadScene = false;
            m_IsBackground = bBackground;

            StartLoadPrepare();
        }

        /// <summary>
        /// 如果是3G/4G网卡连接，就直接下载
        /// </summary>
        public void Net4GConnectDownload()
        {
            // Restarts preparation for the current bean with mobile-data download allowed.
            m_Is4GNetDownload = true;
            StartLoadPrepare();
        }


        /// <summary>
        /// 每一帧都会触发一次
        /// </summary>
        private void Update()
        {
            CheckDownloadEnd();
            CheckDownloadState();
            SetProgress();
        }

        /// <summary>
        /// 刷新下载进度条
        /// </summary>
        private void SetProgress()
        {
            if (m_IsLoading == true)
            {
                DownloadNetWarning.instance.UpdateDownloadProgress(m_DownloadResourcesCtr.GerPropress());
            }
        }

        /// <summary>
        //**检查网络连接下载状态****正在下载的时候网络断开触发监听事件为Error****从manifest的HEAD连接错误在这里就不判断了
        /// </summary>
        private void CheckDownloadState()
        {
            // Error or NotFound during loading shows the failure warning, stops the download
            // thread, closes the progress view and re-enables input.
            if (m_IsLoading == true && (m_DownloadResourcesCtr.curConnectState == HttpConnectState.Error || m_DownloadResourcesCtr.curConnectState == HttpConnectState.NotFound))
            {
                DownloadNetWarning.instance.ShowWarningDownFalse();
                StopDownload();
                DownloadNetWarning.instance.EndDownload();
                MainWindow.instance.SetHitTestVisible(true);
            }
        }

        /// <summary>
        /// 检查网络状态
        /// </summary>
        private void CheckNetStatue()
        {
            // No network stops with the no-network warning; a network that is not a local
            // connection stops with the mobile-data warning unless mobile download was allowed.
            if (m_IsLoading == true)
            {//**判断是否无网络下载**** 
                if (!CheckInternet.NetworkIsConnected(false))
                { 
                    m_IsLoading = false;
                    DownloadNetWarning.instance.ShowWarningNoNet(true);
                    StopDownload();
                    return;
                }
                else
                {
                    if ( !CheckInternet.NetworkIsLocalConnected() && m_Is4GNetDownload == false)
                    {                        
                        m_IsLoading = false;
                        DownloadNetWarning.instance.ShowWaring3GNet(true);
                        StopDownload();
                        return;
                    }
                }
            }            
        }

        /// <summary>
        /// 检查下载资源是否结束
        /// </summary>
        private void CheckDownloadEnd()
        {
            if (m_OpenLoadScene)
            {//场景打开后关闭等待框                
                m_OpenLoadScene = false;
                StopDownload();
                DownloadNetWarning.instance.EndDownload();
                MainWindow.instance.SetHitTestVisible(true);
            }
        }

        //刚开始加载
        private void StartLoadPrepare()
        {
            // The controller reports back through the events subscribed in the constructor; the
            // counter restarts at 1 for the new list.
            m_DownloadResourcesCtr.CreatDownloadMsg(m_CombinedwareBean);
            m_CurNum = 1;            
        }

        private void DoStartDownloadRes()
        {
            // With zero resources nothing is shown and m_IsLoading stays false, so the per-frame
            // work is skipped.
            if (m_DownloadResourcesCtr.resourcesNum > 0)
            {
                // Main window input is blocked while the download runs.
                MainWindow.instance.SetHitTestVisible(false);
                DownloadNetWarning.instance.BeginDownload(m_CurNum, m_DownloadResourcesCtr.resourcesNum);
                m_IsLoading = true;
            }
        }

        private void StopDownload()
        {
            m_IsLoading = false;
            m_DownloadResourcesCtr.StopNewThread();
        }

        //当下载完一个资源后，刷新下载进度
        private void DoDownloadOneResEnd()
        {
            m_CurNum++;
            // Example with 3 resources: after the third finishes, the counter would be 4 and is
            // clamped back to 3.
            if (m_CurNum > m_DownloadResourcesCtr.resourcesNum)
            {
                m_CurNum = m_DownloadResourcesCtr.resourcesNum;
            }
        }

        public void ShowFullScreen(CombinedWareBean oCombinedwareBean)
        {
            // Opens the player without downloading; BeginInvoke queues the modal ShowDialog so
            // this method returns first.
            MainWindow.instance.SetHitTestVisible(true);
            MainWindow.instance.Dispatcher.BeginInvoke(
      (Action)(() =>
      {
          curOpenWindow = new CombinedCoursewarePlayer();
          curOpenWindow.InitData(oCombinedwareBean);
          curOpenWindow.ShowDialog();
      }), null);   
        }

        //所有资源下载结束
        private void DoAllDownloadEnd()
        {           
            // Marks loading finished, closes the progress view and queues the player dialog for
            // the downloaded bean.
            m_OpenLoadScene = true;
            m_IsLoading = false;
            DownloadNetWarning.instance.EndDownload();
            MainWindow.instance.SetHitTestVisible(true);
            MainWindow.instance.Dispatcher.BeginInvoke(
      (Action)(() =>
      {
          curOpenWindow = new CombinedCoursewarePlayer();
          curOpenWindow.InitData(m_CombinedwareBean);
          curOpenWindow.ShowDialog();
      }), null);       
        }

        void DoOnRender(object sender, EventArgs e)
        {
            // The queued callback rechecks m_IsLoading when it runs, so state changes made in
            // between are respected.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                if (m_IsLoading == true)
                {
                    Update();
                }
            }), null);   
        }
    }



}
