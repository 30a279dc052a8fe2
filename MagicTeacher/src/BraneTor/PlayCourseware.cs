/*
 * Opens a courseware: it prepares a download controller, shows download progress and, once every
 * resource is present, sends the open command to the courseware player.
 * StartLoadBundleAndLoadScene rejects repeat clicks within a second and cases it cannot run, picks
 * a DownloadResourcesCtr and hands off to StartLoadBundle, which stores the bean and has the
 * controller build its queue. Controller events then show progress (DoStartDownloadRes), flag
 * errors, or finish and open the player (DoAllDownloadEnd). On every rendered frame while
 * m_IsLoading is set, DoOnRender queues Update, which tidies up after opening, stops on connection
 * errors and refreshes the progress text. Player messages toggle the favourite state, handle close
 * or minimize, and forward tool calls.
 */
using System;
using System.Linq;
using MagicTeacher.Src.Business.Other.Tools;
using MagicTeacher.Src.Business.Collection;
using Download;
using WPFMediaKit.DirectShow.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace BraneTor
{
    /// <summary>
    /// 播放课件
    /// </summary>
    public class PlayCourseware
    {
        #region 类变量/事件
        public delegate void CoursewareOpen(CoursewareBean oCoursewareBean);
        /// <summary>
        /// Raised in DoAllDownloadEnd with the loaded bean, before the player tool is prepared and
        /// the open command is sent.
        /// </summary>
        public event CoursewareOpen DoCoursewareOpen;

        private CoursewareBean m_CoursewareBean;//当前课件对象
        private bool m_IsLoading;//是否正在加载资源
        /// <summary>
        /// Set by DoAllDownloadEnd. The next Update sees it, clears it, stops the downloader and
        /// closes progress again.
        /// </summary>
        private bool m_OpenLoadScene;//打开加载界面
        /// <summary>
        /// Reset to false in StartLoadBundle. While it is false, CheckNetStatue stops a load when
        /// NetworkIsLocalConnected reports false.
        /// </summary>
        private bool m_Is4GNetDownload;//是否使用3/4g网络下载
        /// <summary>
        /// True when the controller came from a download already running for this item.
        /// StartLoadPrepare then skips building a new queue and goes straight to
        /// DoStartDownloadRes.
        /// </summary>
        private bool m_IsHasLoading;//当前bean的下载队列已打开
        /// <summary>
        /// Set by the controller's error event. DoOnRender reads it to end the load.
        /// </summary>
        private bool m_DownloadError;//下载发生错误
        /// <summary>
        /// 当前课件播放是否处于综合课件播放状态
        /// </summary>
        public bool isCombined
        {
            get;
            set;
        }
        private DownloadResourcesCtr m_DownloadResourcesCtr;//下载资源控制器
        #endregion

        #region 公开函数/属性
        /// <summary>
        /// 获取实例
        /// </summary>
        public static PlayCourseware Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new PlayCourseware();
                }
                return s_Instance;
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        private PlayCourseware()
        {
            // Subscribes once, in the private constructor, to WPF's per-frame
            // CompositionTarget.Rendering event. That event drives all polling of the download
            // state.
            CompositionTarget.Rendering += DoOnRender;
            DirecterServer.Instance.OnCoursewarePlayerMsg += new DirecterServer.CoursewarePlayerMsg(DoCoursewarePlayerMsg);
            isCombined = false;
        }
        /// <summary>
        /// 课件播放器状态/事件处理
        /// </summary>
        /// <param name="sMsg"></param>
        private void DoCoursewarePlayerMsg(string sMsg)
        {
            // Any message containing "Collection" only toggles the favourite state of the current
            // bean and ends handling. It needs a bean from an earlier load.
            if (sMsg.Contains("Collection"))
            {
                SetCollectionStatue();
                return;
            }
            if (sMsg.Equals("Close")||sMsg.Equals("UnityMin"))
            {
                //窗体恢复、发送关闭/最小化 消息至课件播放器 必须 先调用此方法以确保记录视频时长正确

                UserBehaviourDataCtr.Instence.LeaveCourseware(m_CoursewareBean);

                //课件播放器界面关闭
                if (sMsg.Equals("Close"))
                {
                    ToolDispatcher.instance.DoAfterCloseCourseware();
                }
                ToolDispatcher.instance.ResumeInitStates();
                MagicTeacher.MainWindow.instance.ResumeWindowState();
                MagicTeacher.Src.Utils.UIHelper.WindowHelper.ShowTaskbar();
                return;
            }
            // Checked after Close and UnityMin, so those exact messages are never forwarded as
            // tool calls.
            if (sMsg.Contains("ToolInvoke"))
            {
                ToolDispatcher.instance.DoHandlePlayerMsg(sMsg);
            }            
        }
        /// <summary>
        /// 设置下载资源控制器
        /// </summary>
        /// <param name="oDownloadResourcesCtr"></param>
        private void SetDownloadResourcesCtr(DownloadResourcesCtr oDownloadResourcesCtr)
        {
            m_DownloadResourcesCtr = oDownloadResourcesCtr;
            // Wires the four controller events to this singleton. These callbacks move a load from
            // building the queue to showing progress and opening the player.
            m_DownloadResourcesCtr.OnAllDownloadEnd += new DownloadResourcesCtr.DownloadResourcesCtrDelegate(DoAllDownloadEnd);
            m_DownloadResourcesCtr.OnDownloadOneResEnd += new DownloadResourcesCtr.DownloadResourcesCtrDelegate(DoDownloadOneResEnd);
            m_DownloadResourcesCtr.OnStartDownloadRes += new DownloadResourcesCtr.DownloadResourcesCtrDelegate(DoStartDownloadRes);
            m_DownloadResourcesCtr.OnDownloadError += new DownloadResourcesCtr.DownloadResourcesCtrDelegate(m_DownloadResourcesCtr_OnDownloadError);
        }

        void m_DownloadResourcesCtr_OnDownloadError()
        {
            m_DownloadError = true;
        }
        /// <summary>
        /// 更新时调用，播放界面消息/状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoOnRender(object sender, EventArgs e)
        {
            if (m_IsLoading)
            {
                // An error ends loading here, before the queued Update runs. That Update then sees
                // m_IsLoading false and only checks m_OpenLoadScene.
                if (m_DownloadError)
                {
                    m_IsLoading = false;
                    StopDownload();
                    BraneTor.DownloadNetWarning.instance.EndDownload();
                    MagicTeacher.MainWindow.instance.SetHitTestVisible(true);
                }
                // Update is queued on the current thread's dispatcher rather than run inside the
                // render callback.
                System.Windows.Threading.Dispatcher dis = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                dis.BeginInvoke(new Action(() =>
                {
                    Update();
                }));                
            }
        }
        /// <summary>
        /// 获取当前课件是否被收藏
        /// </summary>
        /// <returns></returns>
        public bool GetIsCollection()
        {
            // m_CoursewareBean is null until StartLoadBundle has run once.
            return CollectionManager.Instance.IsCollected("course", m_CoursewareBean.thisBookID, m_CoursewareBean.realID);
        }
        //设置课件收藏状态
        private void SetCollectionStatue()
        {
            CollectionManager.Instance.ClickCollectionBtn("course", m_CoursewareBean.thisBookID, m_CoursewareBean.realID);
        }

        /// <summary>
        /// Debounce flag: set when a load is accepted and cleared by a one-second timer tick.
        /// </summary>
        bool isTimer = false;
        void timer_Tick(object sender, EventArgs e)
        {
            isTimer = false;
        }


        /// <summary>
        /// 加载课件包
        /// </summary>
        /// <param name="subBookInfo">课件信息</param>
        public void StartLoadBundleAndLoadScene(CoursewareBean subBookInfo, bool bIsCombined = false)
        {
            if (isTimer)
            {
                return;
            }
            isTimer = true;
            // Example: calls at 0 ms and 600 ms, so the second returns at once; a call after the
            // 1000 ms tick goes ahead.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += timer_Tick;
            timer.Start();
            

            // Reset for each request and set again only when a running download of the same item
            // is reused.
            m_IsHasLoading = false;

            if (ApplicationInfo.IsXPLower && subBookInfo.isEasyAR)
            {
                //xp系统上不加载AR课件
                PromptingUser.Instance.ShowImageLine("操作系统版本过低，无法使用本课件", 3);
                return;
            }

            // A second request for the bean that is already loading is dropped, and the running
            // download continues.
            if (m_IsLoading && m_CoursewareBean != null && m_CoursewareBean.realID.Equals(subBookInfo.realID))
            {
                return;
            }

            if (!bIsCombined)
            {
                // Outside combined mode, a download of this item already in the Downloading state
                // lends its controller, so progress continues instead of a second download
                // starting. Every other case gets a new controller.
                MagicTeacher.ResourceDownloadInfo item = MagicTeacher.WPFDownloadVedioHelper.Instance.FindCoureware(subBookInfo.realID);
                if (item != null)
                {
                    if (item.state == MagicTeacher.DownloadState.Downloading)
                    {
                        DownloadResourcesCtr newCtr = item.combinedwareDownloadCtr.curCombinedwareDldType.downloadResourcesCtr;
                        this.SetDownloadResourcesCtr(newCtr);
                        m_IsHasLoading = true;
                    }
                    else
                    {
                        DownloadResourcesCtr newCtr = new DownloadResourcesCtr();
                        this.SetDownloadResourcesCtr(newCtr);
                    }
                }
                else
                {
                    DownloadResourcesCtr newCtr = new DownloadResourcesCtr();
                    this.SetDownloadResourcesCtr(newCtr);
                }
            }
            else
            {
                DownloadResourcesCtr newCtr = new DownloadResourcesCtr();
                this.SetDownloadResourcesCtr(newCtr);
            }
            
            //关闭素材库
            if (MagicTeacher.Views.CombinedWare.MaterialLibraryView.GetInstance()!=null)
            {
                MagicTeacher.Views.CombinedWare.MaterialLibraryView.GetInstance().ShowOrHidePanel(false);
            }

            isCombined = bIsCombined;

            //判断是否需要摄像头，且系统是否安装摄像头
            if (subBookInfo.isUseCamera && MultimediaUtil.VideoInputNames.Length==0)
            {
                if (bIsCombined)
                {
                    MagicTeacher.CombinedWare.CombinedwarePlayer.Instance.ShowPromptLine("当前设备无摄像头，请连接摄像头");
                }
                else
                {
                    PromptingUser.Instance.ShowImageLine("当前设备无摄像头，请连接摄像头", 3);
                }
                return;
            }
            this.StartLoadBundle(subBookInfo, bIsCombined);
        }
        /// <summary>
        /// 恢复之前打开的课件
        /// </summary>
        public void ResumeCurCourseware()
        {
            if (m_CoursewareBean != null)
            {
                // Sends the open command again for the last bean, in the mode it was last opened
                // in.
                DirectorToCoursewarePlayer.Instance.SendMsgToUnity(m_CoursewareBean, isCombined);
            }
        }
        #endregion



        #region 私有函数
        static PlayCourseware s_Instance;
        /// <summary>
        /// 加载课件包
        /// </summary>
        /// <param name="subBookInfo">课件信息</param>
        private void StartLoadBundle(CoursewareBean subBookInfo, bool bIsCombined)
        {
#region 判断当前课件bean是否正正在下载
            // Switching to a different bean clears m_IsLoading so the new request can go ahead.
            // The old download is not stopped here.
            if (m_CoursewareBean != null && !m_CoursewareBean.realID.Equals(subBookInfo.realID))
            {
                m_IsLoading = false;
            }
#endregion

            if (m_IsLoading)
            {                
                return;
            }
            // Per-load state is reset and the bean stored before StartLoadPrepare, because the
            // controller callbacks that follow read m_CoursewareBean and isCombined.
            m_DownloadError = false;
            this.isCombined = bIsCombined;
            m_Is4GNetDownload = false;
            m_CoursewareBean = subBookInfo;
            m_OpenLoadScene = false;

            //记录打开课件信息
            UserBehaviourDataCtr.Instence.EnterCourseware(m_CoursewareBean);

            this.StartLoadPrepare();           
        } 
        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
            
            // Order matters: a finished load is tidied first, then errors are checked, then
            // progress text is set. The last two act only while m_IsLoading is set, so a finished
            // or failed load is not refreshed.
            CheckDownloadEnd();
            CheckDownloadState();
            SetProgress();
        }
        /// <summary>
        /// 设置进度
        /// </summary>
        private void SetProgress()
        {
            if (m_IsLoading)
            {
                // Passes the controller's 1-based item number and total, then the current item's
                // fraction. The percentage is for one file, not for the whole queue.
                DownloadNetWarning.instance.UpdateDownloadText(m_DownloadResourcesCtr.curResourceNum, m_DownloadResourcesCtr.resourcesNum);
                DownloadNetWarning.instance.UpdateDownloadProgress(m_DownloadResourcesCtr.GerPropress());
            }
            
        }
        /// <summary>
        /// 检查下载状态
        /// </summary>
        void CheckDownloadState()
        {
            if (m_IsLoading)
            {
                try
                {
                    if (m_DownloadResourcesCtr == null)
                    {
                        return;
                    }
                    // A connection error or a missing file shows the warning, stops the download,
                    // closes the progress window and gives input back to the main window.
                    // Exceptions here are only logged, so the render loop keeps running.
                    if (m_DownloadResourcesCtr.curConnectState == HttpConnectState.Error || m_DownloadResourcesCtr.curConnectState == HttpConnectState.NotFound)
                    {
                        DownloadNetWarning.instance.ShowWarningDownFalse();
                        StopDownload();
                        DownloadNetWarning.instance.EndDownload();
                        MagicTeacher.MainWindow.instance.SetHitTestVisible(true);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log(ex.Message);
                }
            }
        }
        /// <summary>
        /// 检查网络状态
        /// </summary>
        void CheckNetStatue()
        {
            if (m_IsLoading)
            {
                // With no connection at all, loading ends with the ShowWarningNoNet warning. With
                // a connection that is not local while m_Is4GNetDownload is false, it ends with
                // the ShowWaring3GNet warning.
                if (CheckInternet.NetworkIsConnected(false) == false)
                {
                    m_IsLoading = false;

                    DownloadNetWarning.instance.ShowWarningNoNet(true);
                    this.StopDownload();
                    return;
                }

                if (CheckInternet.NetworkIsLocalConnected() == false && m_Is4GNetDownload == false)
                {
                    m_IsLoading = false;
                    DownloadNetWarning.instance.ShowWaring3GNet(true);
                    this.StopDownload();
                }
            }
        }
        /// <summary>
        /// 检查下载结束
        /// </summary>
        private void CheckDownloadEnd()
        {
            // Runs on a frame after DoAllDownloadEnd. It repeats EndDownload and the hit-test
            // restore, and also stops the downloader's threads.
            if (m_OpenLoadScene == true)
            {
                m_OpenLoadScene = false;
                this.StopDownload();
                BraneTor.DownloadNetWarning.instance.EndDownload();

                MagicTeacher.MainWindow.instance.SetHitTestVisible(true);
            }
        }
        /// <summary>
        /// 显示加载界面
        /// </summary>
        private void StartLoadPrepare()
        {
            // A reused controller already holds its queue, so the start step runs directly.
            // Otherwise the controller builds the queue and later raises OnStartDownloadRes or
            // OnAllDownloadEnd itself.
            if (!m_IsHasLoading)
            {
                m_DownloadResourcesCtr.CreatDownloadMsg(m_CoursewareBean);
            }
            else
            {
                DoStartDownloadRes();
            }
        }
        private void DoStartDownloadRes()
        {
            // Example: 3 queued resources block input on the main window and show "1/3(" progress.
            // An empty queue goes straight to opening the courseware.
            if (m_DownloadResourcesCtr.resourcesNum > 0)
            {
                MagicTeacher.MainWindow.instance.SetHitTestVisible(false);
                DownloadNetWarning.instance.BeginDownload(m_DownloadResourcesCtr.curResourceNum, m_DownloadResourcesCtr.resourcesNum);
                m_IsLoading = true;
            }
            else
            {
                this.DoAllDownloadEnd();
            }
        }
        /// <summary>
        /// 结束下载
        /// </summary>
        private void StopDownload()
        {
            m_IsLoading = false;
            // Uses the controller set by StartLoadBundleAndLoadScene.
            m_DownloadResourcesCtr.StopNewThread();
        }
        /// <summary>
        /// 当单个资源下载结束时
        /// </summary>
        private void DoDownloadOneResEnd()
        {
            
        }
        /// <summary>
        /// 当所有资源下载结束时
        /// </summary>
        private void DoAllDownloadEnd()
        {
            // m_OpenLoadScene makes the next Update tidy up. m_IsLoading is cleared so that
            // progress polling stops.
            m_OpenLoadScene = true;
            m_IsLoading = false;

            DownloadNetWarning.instance.EndDownload();
            MagicTeacher.MainWindow.instance.SetHitTestVisible(true);

            if (DoCoursewareOpen != null)
            {
                DoCoursewareOpen(m_CoursewareBean);
            }

            //打开播放器窗体
            ToolDispatcher.instance.DoBeforeOpenTool(BatonPlayer.CoursePlayer, "", ToolScreenMode.PaintMenuMode);
            //关闭加载界面
            PromptingUser.Instance.HidePromptWindow();


            //发送打开课件命令
            DirectorToCoursewarePlayer.Instance.SendMsgToUnity(m_CoursewareBean, isCombined);
        }
        #endregion

        }
}
