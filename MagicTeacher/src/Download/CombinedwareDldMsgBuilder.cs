/*
 * Builds the download list for a combined courseware by walking its elements, queuing direct file
 * downloads itself and handing each courseware element to a child builder whose results arrive
 * later through a callback. m_PendingBuilders is a countdown: it starts at 1 for the walk itself
 * and gains one per child builder. The walk and each child callback take one off it. The inherited
 * completion event fires when it reaches zero, after the walk and every child have reported. When
 * OnCombinedwareDldMsgToCourseware has a handler, courseware elements go to that handler instead
 * and add nothing to this list.
 */
using System;
using System.Collections.Generic;
using BraneTor;
using MagicTeacher.CombinedWare;
using MagicTeacher.MyResources;

namespace Download
{
    public class CombinedwareDldMsgBuilder : DownloadMessageBuilder
    {
        private CombinedWareBean m_CombinedwareBean = null;
        /// <summary>
        /// Child builders created during the walk; Reset clears this list along with the inherited
        /// download list.
        /// </summary>
        private List<DldBaseResMsg> m_CoursewareMsgBuilders=null;
        /// <summary>
        /// Example with two child builders that finish later: 1 before the walk, 3 after queuing
        /// both, 2 when the walk ends, then 1 and 0 as the callbacks arrive, firing the event at 0.
        /// </summary>
        private int m_PendingBuilders = 0;

        public delegate void CombinedwareDldMsgBuilderDel(CoursewareBean oCoursewareBean);
        /// <summary>
        /// When set, each valid courseware element's bean is passed here and no child builder is
        /// made for it.
        /// </summary>
        public event CombinedwareDldMsgBuilderDel OnCombinedwareDldMsgToCourseware = null;

        public CombinedwareDldMsgBuilder()
        {
              m_CoursewareMsgBuilders = new List<DldBaseResMsg>();      
        }

        /// <summary>
        /// With a null bean, the count goes from 1 straight to 0 and the completion event fires
        /// with the just-cleared, empty list.
        /// </summary>
        public void CreateMsg(CombinedWareBean oBean)
        {
            Reset();
            // Holding one count for the walk stops a child that reports synchronously from
            // reaching zero and firing the event before later elements are queued.
            m_PendingBuilders = 1;
            if (oBean != null)
            {
                m_CombinedwareBean = oBean;
                DoCreateMsg();
            }
            if (--m_PendingBuilders == 0) DoMsgBuilderOver();//回调
        }

        protected override void Reset()
        {
            base.Reset();
             m_CoursewareMsgBuilders.Clear();            
        }

        private void DoCreateMsg()
        {
            for (int i = 0; i < m_CombinedwareBean.elements.Count; i++)
            {
                LessonMaterial element = m_CombinedwareBean.elements[i];
                // Reading valid runs the element's lookup; invalid elements are logged and
                // skipped.
                if (!element.valid)
                {
                    LogHelper.LogError(m_CombinedwareBean.elements[i].title + "  是无效的！");
                    continue;
                }
                if (element.type == LessonMaterialType.CourseWare)
                {
                    if (OnCombinedwareDldMsgToCourseware != null)
                    {
                        OnCombinedwareDldMsgToCourseware(element.courseware);
                    }
                    else
                    {
                        CoursewareBean oCoursewareBean = element.courseware;
                        DldBaseResMsg oMsgBuilder = null;
                        // isOtherRes picks the generic resource builder, otherwise the courseware
                        // builder.
                        if (oCoursewareBean.isOtherRes)
                        {
                            oMsgBuilder = new DldResMsgBuilder();
                        }
                        else
                        {
                            oMsgBuilder = new DldCoursewareMsgBuilder();
                        }
                        // Subscribing and incrementing before CreatMsg keeps the count correct
                        // even if the child completes inside that call.
                        oMsgBuilder.OnMsgBuilderOver+=OnCoursewareMsgBuildOver;//回调
                        m_CoursewareMsgBuilders.Add(oMsgBuilder);
                        m_PendingBuilders++;
                        oMsgBuilder.CreatMsg(oCoursewareBean);
                    }

                }
                else
                {
                    string sUrl = element.url;
                    string sLocalFile = element.localFile;
                    if (element.type == LessonMaterialType.Microlecture)
                    {
                        // A too-small video is deleted first, so the existence check below treats
                        // it as missing and queues it again.
                        CheckVideoFile(sLocalFile);
                    }
                    bool needDownload = !FileHelper.FileExists(sLocalFile);
                    // An existing user resource is downloaded again when the text in its stamp
                    // file differs from the bean's userResUpdateTime.
                    if (FileHelper.FileExists(sLocalFile) && element.type == LessonMaterialType.UserResource)
                    {
                        //如果是我的资源，还需要判断标签时间
                        MyResourcesBean bean = element.m_MyResource;
                        string stampFile = MyResourcesContainer.GetResourceStampFile(bean);
                        string sTime = FileHelper.ReadText(stampFile);
                        needDownload = !sTime.Equals(bean.userResUpdateTime);
                    }

                    if (needDownload)
                    {
                        DownloadInfo oDownloadInfo = new DownloadInfo(sUrl, sLocalFile,element.title);
                        oDownloadInfo.SetTypeAndID(element.id, element.type);
                        AddDownloadMessage(oDownloadInfo);
                    }                   
                }
            }
        }

        /// <summary>
        ///如果本地已有视频，但视频太小了，那么就是之前的问题，需要删除
        /// </summary>
        private void CheckVideoFile(string sVideoFile)
        {
            // Files under 5120 bytes are deleted; missing files are left alone.
            if (FileHelper.FileExists(sVideoFile) && FileHelper.GetFileLength(sVideoFile) < 5120)
            {
                FileHelper.DeleFileSafely(sVideoFile);
            }
        }

        /// <summary>
        /// Appends one child's results to the shared list and counts that child as finished.
        /// </summary>
        public void OnCoursewareMsgBuildOver(List<DownloadInfo> oDownloadInfos)
        {
            m_DownloadInfos.AddRange(oDownloadInfos);
            if (--m_PendingBuilders == 0) DoMsgBuilderOver();
        }                
    }
}
