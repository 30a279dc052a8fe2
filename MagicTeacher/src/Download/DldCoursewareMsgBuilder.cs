/*
 * Builds the download request for one courseware file and queues a download only when no local
 * copy is found. CreatMsg resets the builder through the base class and sets the target folder. It
 * then adds at most one DownloadInfo and signals completion with DoMsgBuilderOver whether or not
 * anything was queued.
 */
using System.IO;
using BraneTor;

namespace Download
{
    public class DldBaseResMsg : DownloadMessageBuilder
    {
        protected string m_DirPath;
        protected CoursewareBean m_SubBookInfo;

        public virtual void CreatMsg(CoursewareBean oSubBookInfo)
        {
            m_SubBookInfo = oSubBookInfo;
            m_DirPath = CoursewareCache.GetCoursewareCacheDirectory() + m_SubBookInfo.realID + "/";

            this.Reset();
        }
    }

    public class DldCoursewareMsgBuilder : DldBaseResMsg
    {
        public override void CreatMsg(CoursewareBean oSubBookInfo)
        {
            base.CreatMsg(oSubBookInfo);

            // Replaces the realID-based folder set by the base call, so single courseware files
            // are stored under the sceneName folder instead.
            m_DirPath = CoursewareCache.GetCoursewareCacheDirectory() + m_SubBookInfo.sceneName + "/";
            string sFileName = FileHelper.FileNameFromUrl(m_SubBookInfo.url);

            string sPath = m_DirPath + sFileName;
            // Because of the short-circuit, IsHaveOldFile runs only when the expected file is
            // missing.
            if (!FileHelper.FileExists(sPath) && !IsHaveOldFile())  //当文件夹中已经存在此文件时则不需要再次下载
            {
                DownloadInfo oInfo = new DownloadInfo(m_SubBookInfo.url, sPath, "单个课件");
                oInfo.SetTypeAndID(oSubBookInfo.realID, MagicTeacher.CombinedWare.LessonMaterialType.CourseWare);
                this.AddDownloadMessage(oInfo);
            }

            this.DoMsgBuilderOver();
        }

        /// <summary>
        /// Works only in local mode when the folder exists. If the folder holds any *.b files, it
        /// points url at the one FileHelper.LastCreattime picks and returns true, so no download is
        /// queued. Otherwise it returns false.
        /// </summary>
        private bool IsHaveOldFile()
        {
            bool isOldFile = false;
            if (StartNetworkingSorting.Instance.isLocalMode && FileHelper.IsHaveDirectory(m_DirPath))
            {
                string[] files = Directory.GetFiles(m_DirPath, "*.b");

                if (files.Length == 0)
                {
                    isOldFile = false;
                }
                else
                {
                    int maxIndex = 0;
                    if (files.Length > 0)
                    {
                        maxIndex = FileHelper.LastCreattime(files);
                    }
                    m_SubBookInfo.url = files[maxIndex];
                    isOldFile = true;
                }
            }
            return isOldFile;
        }
    }
}
