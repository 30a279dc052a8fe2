/*
 * Downloads a video to a save path and tracks its state with two marker files in the same
 * directory, named "Start" or "End" followed by the file name. A Start marker means a download was
 * begun and not abandoned; an End marker means it ended with "Success". LocalFileIsOk needs both
 * the End marker and the video. m_StartPath and m_EndPath are reset by SetStartEndPath on each
 * call, so Stop and the end handler act on the most recently used path.
 */
using System;
using Download;

namespace MagicTeacher
{
    /// <summary>
    /// 下载 视频 管理器 
    /// </summary>
    public class DowloadVideoManager
    {
        public DowloadVideoManager()
        {
            m_DownloadMgr = new DownloadManager();
        }
        private string m_StartPath;
        private string m_EndPath;
        /// <summary>
        /// 本地视频 文件 是否 可用
        /// </summary>
        /// <returns></returns>
        public bool LocalFileIsOk(string sLocalPath)
        {
            bool isOk = false;

            SetStartEndPath(sLocalPath);

            if (FileHelper.FileExists(m_EndPath) && FileHelper.FileExists(sLocalPath))
            {
                isOk = true;
            }

            return isOk;
        }
        /// <summary>
        /// 开启 下载 线程 
        /// </summary>
        /// <param name="sUrl"></param>
        /// <param name="sSavePath"></param>
        public void  StartHttp(string sUrl, string sSavePath)
        {
            if (m_DownloadMgr == null)
            {
                m_DownloadMgr = new DownloadManager();
            }

            SetStartEndPath(sSavePath);

            // An existing Start marker means this file is already downloading or done, so no
            // second download begins. The marker is written before the request starts.
            if (FileHelper.FileExists(m_StartPath))
            {
                return ;
            }
            FileHelper.WriteText(m_StartPath, "End");
                
            m_DownloadMgr.OnDownloadEnd += m_DownloadMgr_OnDownloadEnd;
            m_DownloadMgr.StartHttpGET(sUrl, sSavePath, DownloadType.Video);
        }
        private DownloadManager m_DownloadMgr;
        void m_DownloadMgr_OnDownloadEnd(string sMsg)
        {
            // Any message other than "Success" removes the Start marker, so a later StartHttp can
            // retry.
            if (sMsg.Equals("Success"))
            {
                FileHelper.WriteText(m_EndPath, "End");
            }
            else if (FileHelper.FileExists(m_StartPath))
            {
                System.IO.File.Delete(m_StartPath);
            }
        }
        /// <summary>
        /// 停止线程
        /// </summary>
        public void Stop()
        {
            if(m_DownloadMgr!=null)
            {
                m_DownloadMgr.StopAllThread();
            }
            // The Start marker is removed only when there is no End marker, so a finished video
            // keeps both markers and an interrupted one can be downloaded again.
            if (m_StartPath != null && FileHelper.FileExists(m_StartPath) && !FileHelper.FileExists(m_EndPath))
            {
                System.IO.File.Delete(m_StartPath);
            }
        }

        private void SetStartEndPath(string sSavePath)
        {
            string sFileName = FileHelper.FileNameFromUrl(sSavePath);
            string sDirecPath = FileHelper.GetDirectoryName(sSavePath);

            m_StartPath = sDirecPath + "/" + "Start" + sFileName;
            m_EndPath = sDirecPath + "/" + "End" + sFileName;
        }
    }
}
