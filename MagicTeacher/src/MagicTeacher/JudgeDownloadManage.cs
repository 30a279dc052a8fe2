/*
 * Decides whether a courseware is fully present in the local cache. IsAlreadyDownload stores the
 * cache folder and the local path of its version JSON in fields that CheckLocalFile then reads, so
 * CheckLocalFile only makes sense after it. The local check alone is not enough:
 * DldCoursewareMsgBuilder.CreatMsg runs for the bean every time, and the result is true only when
 * the builder also reports a count of zero.
 */
using BraneTor;
using Download;
using LitJson;

namespace MagicTeacher
{
    class JudgeDownloadManage
    {
        private string m_NewVerJsonName;
        private string m_LocalPath;
        private DldCoursewareMsgBuilder m_DldCoursewareMsgBuilder;
        private string m_DirPath;

        public JudgeDownloadManage()
        {
            m_DldCoursewareMsgBuilder = new DldCoursewareMsgBuilder();
        }

        public bool IsAlreadyDownload(CoursewareBean oCoursewareBean)
        {
            bool bRes = false;
            m_DirPath = CoursewareCache.GetCoursewareCacheDirectory() + oCoursewareBean.sceneName + "/";
            m_NewVerJsonName = FileHelper.FileNameFromUrl(oCoursewareBean.resUrl);
            m_LocalPath = m_DirPath + m_NewVerJsonName;

            //如果课件资源已经下载了
            if (FileHelper.FileExists(m_LocalPath))
            {
                if (CheckLocalFile())
                {
                    bRes = true;
                    LogHelper.Log("课件单独资源不更新");
                }
            }
            //获取远程配置文件内容
            m_DldCoursewareMsgBuilder.CreatMsg(oCoursewareBean);
            return bRes && m_DldCoursewareMsgBuilder.GetCount() == 0;
        }

        private bool CheckLocalFile()
        {
            bool bRes = true;
            string sJson = FileHelper.ReadText(m_LocalPath);
            JsonData oNewVerJsonData = null;
            try
            {
                // Only JsonException is caught; JSON that cannot be parsed counts as not
                // downloaded.
                oNewVerJsonData = JsonMapper.ToObject(sJson);
            }
            catch (JsonException)
            {
                oNewVerJsonData = null;
            }

            if (oNewVerJsonData == null)
            {
                bRes = false;
            }
            else
            {
                // The JSON is read as a list of entries that each have a url; each named file must
                // be in the same folder, and the first missing one stops the scan. An empty list
                // passes.
                for (int i = 0; i < oNewVerJsonData.Count; i++)
                {
                    JsonData data = oNewVerJsonData[i];
                    string resUrl = data["url"].ToString();

                    string resPath = m_DirPath + FileHelper.FileNameFromUrl(resUrl);
                    if (!FileHelper.FileExists(resPath))
                    {
                        bRes = false;
                        break;
                    }
                }
            }
            return bRes;
        }
    }
}
