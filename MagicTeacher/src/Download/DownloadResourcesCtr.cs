/*
 * Wraps one DownloadManager and three message builders into a sequential download queue for a
 * courseware or combined courseware. CreatDownloadMsg resets state and asks the matching builder
 * to build the list. Every builder's completion goes to DoMsgBuilderOver, which stores the list
 * and starts item 0. Each successful end in DoDownloadEnd advances m_ResourceIndex and fetches the
 * next item until the index equals the count, and then OnAllDownloadEnd fires. The other events
 * report the first start, each finished item and a failure, while progress and connection state
 * are read straight from the manager.
 */
using System;
using System.Collections.Generic;
using MagicTeacher;

using System.Windows;
using MagicTeacher.CombinedWare;
using BraneTor;

namespace Download
{
    /// <summary>
    /// 下载资源控制器类，它将对多个文件下载管理器进行封装，方便上层操作，创建下载列表，使用下载管理器按照队列依次下载
    /// 提供下次进度信息
    /// </summary>
    public class DownloadResourcesCtr
    {

        public delegate void DownloadResourcesCtrDelegate();
        public event DownloadResourcesCtrDelegate OnAllDownloadEnd;//下载队列结束
        public event DownloadResourcesCtrDelegate OnStartDownloadRes;//开始下载资源
        public event DownloadResourcesCtrDelegate OnDownloadOneResEnd;//单个资源下载结束
        public event DownloadResourcesCtrDelegate OnDownloadError;

        private List<DownloadInfo> m_DownloadUrlList;//资源列表
        
        private DownloadManager m_DownloadManager;//下载管理器
        private DownloadType m_CurType;//当前下载类型
        /// <summary>
        /// Zero-based position in m_DownloadUrlList. curResourceNum adds one for display, so after
        /// the last item it reads count plus one.
        /// </summary>
        private int m_ResourceIndex;//当前下载标号
        private DldResMsgBuilder m_DldResMsgBuilder;//单独资源下载消息构建器
        private DldCoursewareMsgBuilder m_DldCoursewareMsgBuilder;//课件下载消息构建器
        private CombinedwareDldMsgBuilder m_CombinedwareMsgBuilder;//综合课件下载消息构建器

        /// <summary>
        /// Set on Error or NotFound and cleared by InitData. While it is set, OnStartDownloadRes is
        /// not raised.
        /// </summary>
        private bool m_DownloadError;

        /// <summary>
        /// 获取资源总数量
        /// </summary>
        public int resourcesNum { get; private set; }
        /// <summary>
        /// 获取当前下载资源序号
        /// </summary>
        public int curResourceNum
        {
            get
            {
                int tmpCurResNum = m_ResourceIndex + 1;
                return tmpCurResNum;
            }
        }
        /// <summary>
        /// 获取Http下载状态
        /// </summary>
        public HttpConnectState curConnectState
        {
            get
            {
                return m_DownloadManager.downloadState;
            }
        }
        /// <summary>
        /// 获取下载管理器
        /// </summary>
        public DownloadManager getDownloadManager
        {
            get
            {
                return m_DownloadManager;
            }
        }
        /// <summary>
        /// 获取下载进度
        /// </summary>
        /// <returns></returns>
        public float GerPropress()
        {
            // Progress of the file currently being fetched, not of the whole queue.
            return m_DownloadManager.progress;
        }
        /// <summary>
        /// 停止下载
        /// </summary>
        public void StopNewThread()
        {
            m_DownloadManager.StopAllThread();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public DownloadResourcesCtr()
        {
            m_DownloadUrlList = new List<DownloadInfo>();
            m_DownloadManager = new DownloadManager();
            m_DownloadManager.OnDownloadEnd += new DownloadEnd(DoDownloadEnd);

            m_DldResMsgBuilder = new DldResMsgBuilder();
            // All three builders report to the same handler, which appends whatever list it
            // receives and starts from item 0.
            m_DldResMsgBuilder.OnMsgBuilderOver += new DownloadMessageBuilder.MsgBuilderOver(DoMsgBuilderOver);
            
            m_DldCoursewareMsgBuilder = new DldCoursewareMsgBuilder();
            m_DldCoursewareMsgBuilder.OnMsgBuilderOver += new DownloadMessageBuilder.MsgBuilderOver(DoMsgBuilderOver);

            m_CombinedwareMsgBuilder=new CombinedwareDldMsgBuilder();
            m_CombinedwareMsgBuilder.OnMsgBuilderOver+=new DownloadMessageBuilder.MsgBuilderOver(DoMsgBuilderOver);
        }
        public bool CreatDownloadMsgOver=true;
        /// <summary>
        /// 创建下载信息
        /// </summary>
        /// <param name="oSubBookInfo">课件信息</param>
        public void CreatDownloadMsg(CoursewareBean oSubBookInfo)
        {
            CreatDownloadMsgOver = false;
            
            // Resetting first lets one controller be reused. Without it, the next list would be
            // appended to the old one by AddRange.
            this.InitData();
            if (oSubBookInfo.isOtherRes)
            {
                // isOtherRes picks the resource-list builder, which also adds package items.
                // Otherwise only the package builder runs.
                m_DldResMsgBuilder.CreatMsg(oSubBookInfo);
            }
            else
            {
                m_DldCoursewareMsgBuilder.CreatMsg(oSubBookInfo);
            }
        }
        /// <summary>
        /// 创建下载信息
        /// </summary>
        /// <param name="oCombinedwareBean">综合课件信息bean</param>
        public void CreatDownloadMsg(CombinedWareBean oCombinedwareBean)
        {
            CreatDownloadMsgOver = false;
            InitData();
            m_CombinedwareMsgBuilder.CreateMsg(oCombinedwareBean);
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData()
        {
            m_DownloadUrlList.Clear();
            m_ResourceIndex = 0;
            resourcesNum = 0;
            m_DownloadError = false;
        }
        /// <summary>
        /// 设置下载信息列表
        /// </summary>
        /// <param name="oDownloadList">需要添加的下载列表项</param>
        private void SetDownloadUrlList(List<DownloadInfo> oDownloadList)
        {
            if (oDownloadList != null)
            {
                m_DownloadUrlList.AddRange(oDownloadList);
            }
            // The count is taken after appending; a null list leaves the list unchanged.
            resourcesNum = m_DownloadUrlList.Count;
        }
        /// <summary>
        /// 下载结束事件处理函数
        /// </summary>
        /// <param name="sMsg"></param>
        private void DoDownloadEnd(string sMsg)
        {
            // "Error" or "NotFound" from the manager halts the queue. The index is not advanced
            // and no further item is started.
            if (sMsg.Equals("Error") || sMsg.Equals("NotFound"))
            {
                m_DownloadError = true;
                if (OnDownloadError != null)
                {
                    OnDownloadError();
                }
                PromptingUser.Instance.ShowImageLine("下载课件失败！检查网络。", 3);
                return;
            }

            // Only Video-type ends advance the queue. StartDownloadResources always sets this type
            // before fetching.
            if (m_CurType == DownloadType.Video)
            {
                #region 如果上一个队列到结尾
                // Example: with 3 items, the ends at index 0 and 1 start items 1 and 2. After the
                // third end the index is 3, equal to the count, so OnAllDownloadEnd fires.
                m_ResourceIndex++;

                if (OnDownloadOneResEnd != null)
                {
                    OnDownloadOneResEnd();
                }
                StartDownloadResources();
                #endregion
            }
        }
        /// <summary>
        /// 第一次下载资源
        /// </summary>
        private void StartFirstDownload()
        {
            m_ResourceIndex = 0;
            StartDownloadResources();
        }
        /// <summary>
        /// 开始下载资源
        /// </summary>
        private void StartDownloadResources()
        {
            int nNum = m_DownloadUrlList.Count;
            m_CurType = DownloadType.Video;
            // An empty list reaches this branch at once from StartFirstDownload.
            if (m_ResourceIndex == nNum)
            {
                #region 队列为空
                if (OnAllDownloadEnd != null)
                {
                    OnAllDownloadEnd();
                }
                #endregion
            }
            else
            {
                #region 下载

                if (nNum > 0)
                {
                    string sUrl = m_DownloadUrlList[m_ResourceIndex].url;
                    LogHelper.LogWarning(sUrl);
                    m_DownloadManager.StartHttpGET(sUrl, m_DownloadUrlList[m_ResourceIndex].file, DownloadType.Video);
                }
                #endregion
            }
            // Raised only when the first item starts and before any error. An empty queue has
            // only OnAllDownloadEnd.
            if (m_ResourceIndex == 0 && nNum > 0 && OnStartDownloadRes != null && !m_DownloadError)
            {
                OnStartDownloadRes();
            }            
        }
       
        private void DoMsgBuilderOver(List<DownloadInfo> oDownloadList)
        {
            // In local mode a non-empty list is refused with a prompt, and nothing starts or
            // completes. An empty list still goes ahead and ends at once.
            if (StartNetworkingSorting.Instance.isLocalMode && oDownloadList.Count > 0)
            {
                PromptingUser.Instance.ShowImageLine("请联网登录下载使用！", 3);
                return;
            }
            
            this.SetDownloadUrlList(oDownloadList);
            // Item 0 is fetched right away, and OnStartDownloadRes is raised if the list is not
            // empty.
            this.StartFirstDownload();
        }
    }
}
