/*
 * Runs the items of one combined resource one after another and reports a single result.
 * PrepareDownload asks a CombinedwareDldMsgBuilder for the items: each courseware arrives through
 * DnCombinedwareDldMsgToCourseware, and the other items arrive in DoMsgBuilderOver, which then
 * starts item 0. Each item's end event, or its GetOnDownload call, enters
 * downloadManager_OnDownloadEnd, which advances m_ResourceIndex and starts the next item until the
 * list is exhausted, then raises OnDownloadAllEnd. Progress from the current item is forwarded
 * with a refreshed status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Download;
using MagicTeacher.CombinedWare;

namespace MagicTeacher.CombinedWare
{
    /// <summary>
    /// 组合资源，下载控制
    /// </summary>
    public class CombinedwareDownloadCtr
    {
        public CombinedwareDldType curCombinedwareDldType { get; private set; }
        private List<CombinedwareDldType> m_CombinedwareDldType = new List<CombinedwareDldType>();

        private bool m_hasCourseware;

        private int m_ResourceIndex;

        private CombinedWareBean m_CombinedwareBean;
        private Download.CombinedwareDldMsgBuilder m_CombinedwareMsgBuilder;

        public string curDownloadingText { get; private set; }
        /// <summary>
        /// The 1-based number of the item shown in curDownloadingText; it rises together with
        /// m_ResourceIndex, so it stays one ahead of it.
        /// </summary>
        private int m_Num = 1;

        public CombinedwareDownloadCtr(CombinedWareBean oCombinedwareBean)
        {
            m_CombinedwareBean = oCombinedwareBean;
            m_CombinedwareMsgBuilder = new Download.CombinedwareDldMsgBuilder();
            m_CombinedwareMsgBuilder.OnCombinedwareDldMsgToCourseware += DnCombinedwareDldMsgToCourseware;
            m_CombinedwareMsgBuilder.OnMsgBuilderOver += DoMsgBuilderOver;
        }

        /// <summary>
        /// Marks every item whose courseware realID equals sId, not just the first one, so that
        /// StartDownload skips them; returns whether any matched.
        /// </summary>
        public bool HaveARCourseware(string sId)
        {
            bool bRes = false;
            for (int i = 0; i < m_CombinedwareDldType.Count; i++)
            {
                if (m_CombinedwareDldType[i].coursewareBeanMsg != null && m_CombinedwareDldType[i].coursewareBeanMsg.realID == sId)
                {
                    m_CombinedwareDldType[i].SetHasDownload();
                    bRes = true;
                }
            }
            
            return bRes;
        }

        public void PrepareDownload()
        {
            m_CombinedwareMsgBuilder.CreateMsg(m_CombinedwareBean); 
        }
        private void DnCombinedwareDldMsgToCourseware(CoursewareBean oCoursewareBean)
        {
            //添加AR课件下载
            m_CombinedwareDldType.Add(new CombinedwareDldType(oCoursewareBean, this));
            m_hasCourseware = true;
        }

        private void DoMsgBuilderOver(List<DownloadInfo> arrUrl)
        {
            // With no plain items, a batch that holds only courseware still runs; an empty batch
            // ends at once with Success.
            if (arrUrl.Count == 0)
            {
                if (m_hasCourseware)
                {
                    m_ResourceIndex = 0;
                    StartDownload();
                }
                else
                {
                    DownloadEnd("Success");
                }
                return;
            }

            LogHelper.Log("几个资源要下载：" + arrUrl.Count.ToString());
            for (int i = 0; i < arrUrl.Count; i++)
            {
                // CourseWare entries are skipped here, so courseware items enter the list only
                // through DnCombinedwareDldMsgToCourseware.
                if (arrUrl[i].lessonMaterialType != LessonMaterialType.CourseWare)
                {
                    m_CombinedwareDldType.Add(new CombinedwareDldType(arrUrl[i], this));
                }
            }

            m_ResourceIndex = 0;
            StartDownload();
        }

        private void StartDownload()
        {
            LogHelper.Log("StartDownload" + m_ResourceIndex.ToString());
            LogHelper.Log(m_CombinedwareDldType.Count.ToString());
            // Does nothing once the index is past the list; handlers are attached to the item just
            // before it starts, so its end moves the batch on.
            if (m_CombinedwareDldType.Count > 0 && m_ResourceIndex < m_CombinedwareDldType.Count)
            {
                curCombinedwareDldType = m_CombinedwareDldType[m_ResourceIndex];
                curCombinedwareDldType.OnDownloadEnd += downloadManager_OnDownloadEnd;
                curCombinedwareDldType.OnDownloadProgressChanged += downloadManager_OnDownloadProgressChanged;
                curCombinedwareDldType.StartDownload();

                SetCurDownloadingText();
            }
        }

        private void downloadManager_OnDownloadProgressChanged(float dProgress)
        {
            // The status text is refreshed only when something listens for progress.
            if (OnDownloadProgressChanged != null)
            {
                SetCurDownloadingText();
                OnDownloadProgressChanged(dProgress);
            }
        }

        public void GetOnDownload()
        {
            // An empty message counts as success, so skipped or already finished items never set
            // m_Error.
            downloadManager_OnDownloadEnd("");
        }

        private string m_Error;

        private void downloadManager_OnDownloadEnd(string sMsg)
        {
            // sMsg must not be null, because Equals is called on it below. Example with three
            // items: the ends bring m_ResourceIndex to 1, 2 and 3, and OnDownloadAllEnd is raised
            // only at 3.
            m_ResourceIndex++;
            LogHelper.Log("下载结束：" + m_ResourceIndex.ToString());

            m_Num++;

            // One "Error" or "NotFound" marks the whole batch. The final message is the last such
            // failure if any item failed, otherwise "All".
            if (sMsg.Equals("Error") || sMsg.Equals("NotFound"))
            {
                m_Error = sMsg;
            }

            if (m_ResourceIndex == m_CombinedwareDldType.Count)
            {
                LogHelper.Log("全部结束");
                if (m_Error != null)
                {
                    sMsg = m_Error;
                }
                else
                {
                    sMsg = "All";
                }
                DownloadEnd(sMsg);
            }
            else
            {
                StartDownload();
            }
        }

        private void DownloadEnd(string sMsg)
        {
            if (OnDownloadAllEnd != null)
            {
                OnDownloadAllEnd(sMsg);
            }
            // WPFDownloadVedioHelper is notified whether or not anything subscribed to
            // OnDownloadAllEnd.
            WPFDownloadVedioHelper.Instance.DownloadEnd();
        }

        private void SetCurDownloadingText()
        {
            // E.g. m_Num 2 and a PPT item give 加载第2个PPT.
            curDownloadingText = "加载第" + m_Num.ToString() + "个" + curCombinedwareDldType.GetDescriptionText();
        }
       
        public event Download.DownloadEnd OnDownloadAllEnd;
        public event Download.HttpConnect.DownloadProgressChanged OnDownloadProgressChanged;
    }
}
