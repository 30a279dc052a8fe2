/*
 * Keeps one list of ResourceDownloadInfo items and runs them one at a time through a lazily
 * created singleton. DownloadCombinedware and DownloadResource reuse an item with the same id or
 * add a new Ready one. They then call DoDownloadOneInfo, which starts a waiting item only when
 * none is Downloading. MakeListOneNull blanks an item's slot, and DownloadEnd drops blank slots
 * and starts the next waiting item. The Find methods look items up by id or by contained
 * courseware and skip blank slots.
 */
using System.Collections.Generic;
using Download;

namespace MagicTeacher
{
    public class WPFDownloadVedioHelper
    {
        /// <summary>
        /// 视频下载ctr
        /// </summary>
        private List<ResourceDownloadInfo> m_ResDownloadList = new List<ResourceDownloadInfo>();

        private static WPFDownloadVedioHelper s_Instance = null;

        public static WPFDownloadVedioHelper Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new WPFDownloadVedioHelper();
                }

                return s_Instance;
            }
        }

        public void DownloadEnd()
        {
            lock (this)
            {
                // Walks backwards, so RemoveAt does not shift the indices still to be checked.
                for (int i = m_ResDownloadList.Count - 1; i >= 0; i--)
                {
                    if(m_ResDownloadList[i] == null)
                    {
                        m_ResDownloadList.RemoveAt(i);
                    }
                }
            }
            // Called after the lock is released. DoDownloadOneInfo takes the lock again itself.
            DoDownloadOneInfo();
        }

        private void DoDownloadOneInfo()
        {
            // Stays true only if no item is Downloading.
            bool Un_Download = true;
            int nWait = -1;
            lock (this)
            {
                //检测完成下载的
                for (int i = m_ResDownloadList.Count - 1; i >= 0; i--)
                {
                    if (m_ResDownloadList[i] != null)
                    {
                        // The scan runs from the end, so nWait ends up as the highest-index Ready
                        // item, the one added most recently. Example: [A Ready, B Ready] starts B.
                        // [A Downloading, B Ready] starts nothing, because reaching A clears
                        // Un_Download.
                        if (nWait == -1)
                        {
                            if (m_ResDownloadList[i].state == DownloadState.Ready)
                            {
                                nWait = i;
                            }
                        }

                        if (m_ResDownloadList[i].state == DownloadState.Downloading)
                        {
                            Un_Download = false;
                            break;
                        }
                    }
                }

                //没有下载任何资源
                if (Un_Download)
                {
                    if(nWait != -1)
                    {
                        // StartDownload runs inside the lock. Monitor locks are reentrant, so code
                        // it calls on the same thread can take this lock again.
                        m_ResDownloadList[nWait].StartDownload();
                    }                  
                }
            }
        }

        /// <summary>
        /// 下载资源
        /// </summary>
        /// <param name="oCombinedWareBean"></param>
        public ResourceDownloadInfo DownloadCombinedware(MagicTeacher.CombinedWare.CombinedWareBean oCombinedWareBean, System.Action<ResourceDownloadInfo> oBeforeStart)
        {
            // An id already in the list returns that same item, whatever its state, instead of
            // queuing a duplicate.
            ResourceDownloadInfo oRDI = FindCombinedWare(oCombinedWareBean.id);
            if (oRDI == null)
            {
                //直接启动下载，不检测是否下载完成
                oRDI = new ResourceDownloadInfo(oCombinedWareBean);
                lock (this)
                {
                    m_ResDownloadList.Add(oRDI);
                }
            }

            // The caller attaches its end handlers first: with nothing to fetch the end comes
            // inside the start.
            oBeforeStart(oRDI);
            // Starts this item only if nothing else is downloading. Otherwise it waits as Ready.
            DoDownloadOneInfo();
            return oRDI;
        }

        /// <summary>
        /// 下载视频
        /// </summary>
        /// <param name="sURL"></param>
        /// <param name="sFilePath"></param>
        /// <param name="nId"></param>
        /// <param name="oType"></param>
        public ResourceDownloadInfo DownloadResource(string sURL, string sFilePath, int nId, DownloadResType oType)
        {
            // Matches on type and on the id text. For example, nId 7 finds an item whose id is
            // "7".
            ResourceDownloadInfo oRDI = FindDownloadFile(oType, nId);
            //下载视频
            if (oRDI == null)
            {
                //直接启动下载，不检测是否下载完成
                oRDI = new ResourceDownloadInfo(sURL, sFilePath, oType, nId.ToString());
                lock (this)
                {
                    m_ResDownloadList.Add(oRDI);
                }
            }

            DoDownloadOneInfo();
            return oRDI;
        }


        /// <summary>
        /// 查找课件 --1.0.0.6
        /// </summary>
        /// <param name="sId"></param>
        /// <returns></returns>
        public ResourceDownloadInfo FindCoureware(string sId)
        {
            for (int i = 0; i < m_ResDownloadList.Count; i++)
            {
                ResourceDownloadInfo oRDI = m_ResDownloadList[i];
                // Only package items whose current download type and its coursewareBeanMsg are
                // both set are asked HaveARCourseware. The first match in list order wins.
                if (oRDI != null && DownloadResType.CombinedWare == oRDI.type
                    && oRDI.combinedwareDownloadCtr.curCombinedwareDldType != null
                     && oRDI.combinedwareDownloadCtr.curCombinedwareDldType.coursewareBeanMsg != null)
                {
                    if (oRDI.combinedwareDownloadCtr.HaveARCourseware(sId))
                    {
                        return oRDI;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 查找组合包
        /// </summary>
        /// <param name="sId"></param>
        /// <returns></returns>
        public ResourceDownloadInfo FindCombinedWare(string sId)
        {
            for (int i = 0; i < m_ResDownloadList.Count; i++)
            {
                ResourceDownloadInfo oRDI = m_ResDownloadList[i];
                if (oRDI != null && DownloadResType.CombinedWare == oRDI.type && sId == oRDI.id)
                {
                    return oRDI;
                }
            }

            return null;
        }

        /// <summary>
        /// 查找某个文件资源
        /// </summary>
        /// <param name="oType"></param>
        /// <param name="nId"></param>
        /// <returns></returns>
        public ResourceDownloadInfo FindDownloadFile(DownloadResType oType, int nId)
        {
            for (int i = 0; i < m_ResDownloadList.Count; i++)
            {
                ResourceDownloadInfo oRDI = m_ResDownloadList[i];
                if (oRDI != null && oType == oRDI.type && nId.ToString() == oRDI.id)
                {
                    return oRDI;
                }
            }

            return null;
        }

        /// <summary>
        /// 将ctr设置为null
        /// </summary>
        public void MakeListOneNull(ResourceDownloadInfo oVedioDownloadInfo)
        {
            // A null argument or an item not in the list is ignored.
            if (oVedioDownloadInfo == null)
            {
                return;
            }
            if (m_ResDownloadList.Contains(oVedioDownloadInfo))
            {
                int nIndex = m_ResDownloadList.IndexOf(oVedioDownloadInfo);
                // The slot is blanked, not removed. The Find methods skip it, and DownloadEnd
                // removes it later.
                m_ResDownloadList[nIndex] = null;
            }
        }

    }

}
