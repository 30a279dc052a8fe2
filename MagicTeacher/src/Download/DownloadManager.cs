/*
 * Runs each HTTP GET as an HttpConnect on its own background thread and forwards completion and
 * progress to listeners. Every start call replaces m_CurrentHttpConnect, so progress and
 * downloadState describe only the most recent request. m_HttpConnects and threads keep every
 * request for StopAllThread. When the static isLocalMode is set, every start call returns without
 * creating a connection or raising any event.
 */
using System.Collections.Generic;
using System.Threading;
using MagicTeacher;

namespace Download
{
    public class DownloadTextResult
    {
        public string key { set; get; }
        public string value { set; get; }
    }
    /// <summary>
    /// Http 下载 管理器
    /// </summary>
    public class DownloadManager
    {
        /// <summary>
        /// 是否本地 模式下 
        /// </summary>
        public static bool isLocalMode
        {
            get;
            set;
        }

        public event DownloadEnd OnDownloadEnd;

        public event HttpConnect.DownloadProgressChanged OnDownloadProgressChanged;
        /// <summary>
        /// 下载 状态
        /// </summary>
        public HttpConnectState downloadState
        {
            get
            {
                return m_CurrentHttpConnect.httpState;
            }
        }
        /// <summary>
        /// 进度
        /// </summary>
        public float progress
        {
            // Reports 100 when no request has been started on this manager.
            get
            {
                if (m_CurrentHttpConnect != null)
                {
                    return m_CurrentHttpConnect.progress;
                }

                return 100;
            }
        }
        public DownloadManager()
        {
            m_HttpConnects = new List<HttpConnect>();
            threads = new List<Thread>();
        }
        /// <summary>
        /// 开始 下载 文件 
        /// </summary>
        public void StartHttpGET(string sUrl, string sWritePath, DownloadType oDownloadType)
        {
            if (isLocalMode)
            {
                return;
            }
            m_CurrentHttpConnect = new HttpConnect(sUrl, sWritePath, oDownloadType, DoDownloadEnd);
            m_HttpConnects.Add(m_CurrentHttpConnect);
            // Only this file overload forwards progress, so OnDownloadProgressChanged fires just
            // for file downloads.
            m_CurrentHttpConnect.OnDownloadProgressChanged += CurrentHttpConnect_OnDownloadProgressChanged;
            //链接 
            CreatThread();
        }

        // 进度 改变
        void CurrentHttpConnect_OnDownloadProgressChanged(float dProgress)
        {
            if (OnDownloadProgressChanged != null)
            {
                OnDownloadProgressChanged(dProgress);
            }
        }

        /// <summary>
        /// 开始 下载 文件 
        /// </summary>
        public void StartHttpGET(string sUrl)
        {
            if (isLocalMode)
            {
                return;
            }
            // A text request: no write path, and its end message goes through DoDownloadEnd to
            // OnDownloadEnd.
            m_CurrentHttpConnect = new HttpConnect(sUrl, "", DownloadType.Str, DoDownloadEnd);
            m_HttpConnects.Add(m_CurrentHttpConnect);
            //链接 
            CreatThread();
        }

        public void StartHttpGetString(string sUrl, string sWritePath, DownloadTextResult oDownloadTextResult, DownloadEnd oDownloadEnd)
        {
            if (isLocalMode)
            {
                return;
            }
            // The caller's callback is used in place of DoDownloadEnd, so OnDownloadEnd does not
            // fire for this request.
            m_CurrentHttpConnect = new HttpConnect(sUrl, sWritePath, oDownloadTextResult, oDownloadEnd);
            m_HttpConnects.Add(m_CurrentHttpConnect);
            //链接 
            CreatThread();
        }

        private void CreatThread()
        {
            // The thread runs Connect on whatever m_CurrentHttpConnect holds, so each start method
            // calls this right after assigning it.
            Thread oDownloadThread = new Thread(m_CurrentHttpConnect.Connect);
            oDownloadThread.IsBackground = true;
            oDownloadThread.Start();
            threads.Add(oDownloadThread);

        }

        /// <summary>
        /// 把事件 传 出去
        /// </summary>
        /// <param name="sMsg"></param>
        private void DoDownloadEnd(string sMsg)
        {
            if (OnDownloadEnd != null)
                OnDownloadEnd(sMsg);
        }

        /// <summary>
        /// 停止所有 线程
        /// </summary>
        public void StopAllThread()
        {
            // Stop flags are set on every connection before the threads are aborted. The thread
            // list is cleared, but connections stay in m_HttpConnects.
            for (int i = 0; i < m_HttpConnects.Count; i++)
            {
                m_HttpConnects[i].stopConnect = true;
            }

            for (int i = 0; i < threads.Count; i++)
            {
                threads[i].Abort();
            }
            threads.Clear();
        }
        private List<HttpConnect> m_HttpConnects;
        //当前 的链接
        private HttpConnect m_CurrentHttpConnect;
        public List<Thread> threads;
    }
}
