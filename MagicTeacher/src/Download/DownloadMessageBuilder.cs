/*
 * Collects DownloadInfo entries in one list and announces it through OnMsgBuilderOver. Subclasses
 * call Reset, add entries with AddDownloadMessage, then call DoMsgBuilderOver. The event and
 * GetTotalInfo hand out this same list object, so a later Reset empties what a listener holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Download
{
    //下载信息列表创建
    public class DownloadMessageBuilder
    {
        protected List<DownloadInfo> m_DownloadInfos;

        public delegate void MsgBuilderOver(List<DownloadInfo> arrUrl);
        public event MsgBuilderOver OnMsgBuilderOver = null;

        public DownloadMessageBuilder()
        {
            m_DownloadInfos = new List<DownloadInfo>();
        }

        protected void AddDownloadMessage(DownloadInfo oDownloadInfo)
        {
            m_DownloadInfos.Add(oDownloadInfo);
        }

        public List<DownloadInfo> GetTotalInfo()
        {
            return m_DownloadInfos;
        }

        public int GetCount()
        {
            return m_DownloadInfos.Count;
        }

        /// <summary>
        /// Returns null rather than throwing for an index outside 0..Count-1.
        /// </summary>
        public DownloadInfo GetInfo(int nIndex)
        {
            if (nIndex >= 0 && nIndex < m_DownloadInfos.Count)
            {
                return m_DownloadInfos[nIndex];
            }
            return null;
        }

        protected virtual void Reset()
        {
            this.m_DownloadInfos.Clear();
        }

        protected void DoMsgBuilderOver()
        {
            // With no subscriber the finished list is simply kept.
            if (OnMsgBuilderOver != null)
            {
                OnMsgBuilderOver(m_DownloadInfos);
            }
        }
    }
}
