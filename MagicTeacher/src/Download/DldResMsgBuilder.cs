/*
 * Builds the download queue for a courseware whose separate resources are listed in a JSON version
 * file, then adds the courseware package items. CreatMsg works out the cache folder and the local
 * copy of that file. If the copy exists, CheckLocalFile queues any listed file that is missing on
 * disk. Otherwise the list is fetched over HTTP, and DoDownloadEnd compares it with any local copy
 * through CreatDownloadMsg and saves it. Both paths end in MsgBuilderOverEx, which adds the
 * package items and reports the finished queue through DoMsgBuilderOver; the JSON is read as an
 * array of objects with url and versionNum.
 */
using LitJson;

namespace Download
{
    /// <summary>
    /// 下载文件消息构建器，用于创建下载文件消息队列
    /// </summary>
    public class DldResMsgBuilder:DldBaseResMsg
    {       
        private string m_NewVerJsonName;//单独资源配置文件名，用于本地存放
        private string m_LocalPath;//单独资源配置文件路径
        private DldCoursewareMsgBuilder m_DldCoursewareMsgBuilder;//课件包下载消息构建器
        /// <summary>
        /// Its own downloader, used only to fetch the version file; its end event goes to
        /// DoDownloadEnd.
        /// </summary>
        private DownloadManager m_DownloadMgr;//下载管理器

        public DldResMsgBuilder()
        {
            m_DldCoursewareMsgBuilder = new DldCoursewareMsgBuilder();
            m_DownloadMgr = new DownloadManager();
            m_DownloadMgr.OnDownloadEnd += new DownloadEnd(DoDownloadEnd);
        }

        /// <summary>
        /// 创建下载信息,用于创建课件信息，会判断是否创建
        /// </summary>
        /// <param name="oSubBookInfo"></param>
        public override void CreatMsg(CoursewareBean oSubBookInfo)
        {
            
            base.CreatMsg(oSubBookInfo);
            // The version file and every listed resource are stored under their URL file names
            // inside this per-scene cache folder.
            m_DirPath =CoursewareCache.GetCoursewareCacheDirectory() + m_SubBookInfo.sceneName + "/";
            m_NewVerJsonName = FileHelper.FileNameFromUrl(m_SubBookInfo.resUrl);
            m_LocalPath = m_DirPath + m_NewVerJsonName;
            // An existing local copy is used as-is and is not fetched again. Both branches finish
            // through MsgBuilderOverEx.
            if (FileHelper.FileExists(m_LocalPath))
            {
                if (!CheckLocalFile())
                {
                    MsgBuilderOverEx();
                }
                else
                {
                    LogHelper.Log("课件单独资源不更新");
                    MsgBuilderOverEx();
                }
            }
            else
            {
                m_DownloadMgr.StartHttpGET(m_SubBookInfo.resUrl);
            }
        }
        /// <summary>
        /// 检查本地文件，创建下载消息队列
        /// </summary>
        /// <returns>true为本地文件已存在且完整，没有缺少的资源和课件，false为缺少的资源和课件，并已创建将缺少内容的下载信息</returns>
        private bool CheckLocalFile()
        {
            bool reVal = true;
            string s = FileHelper.ReadText(m_LocalPath);
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(s);
            // A null parse queues nothing and reports false.
            if (jsonData == null)
            {
                reVal = false;
            }
            else
            {
                // Entries without url are skipped. Versions are not compared here, only whether
                // each file is on disk.
                for (int i = 0; i < jsonData.Count; i++)
                {
                    if (jsonData[i].Contains("url"))
                    {
                        string tmpUrl = jsonData[i]["url"].ToString();
                        string tmpPath = m_DirPath + FileHelper.FileNameFromUrl(tmpUrl);
                        if (!FileHelper.FileExists(tmpPath))
                        {
                            AddDownloadMessage(new DownloadInfo(tmpUrl, tmpPath,"CoursewareResources"));
                            reVal = false;
                        }
                    }
                }
            }
            return reVal;
        }
        /// <summary>
        /// 文件下载结束事件函数
        /// </summary>
        /// <param name="sMsg"></param>
        private void DoDownloadEnd(string sMsg)
        {
            // A failed fetch hands over its state name instead of the list.
            if (sMsg.Equals("Error") || sMsg.Equals("NotFound"))
            {
                // Only a prompt is shown. MsgBuilderOverEx is not called, so no queue is reported
                // for this request.
                BraneTor.PromptingUser.Instance.ShowImageLine("下载课件失败！检查网络。", 3);
            }
            else if (!string.IsNullOrEmpty(sMsg))
            {
                // The queue is built before the new list overwrites the local file, because
                // CreatDownloadMsg reads the old copy to compare against.
                CreatDownloadMsg(sMsg);      
                FileHelper.WriteText(m_LocalPath, sMsg);
                MsgBuilderOverEx();
            }
            else
            {
                // An empty reply still completes, with only the package items.
                MsgBuilderOverEx();
            }
        }
        /// <summary>
        /// 根据下载文件消息创建下载队列
        /// </summary>
        /// <param name="sNewMsg"></param>        
        public void CreatDownloadMsg(string sNewMsg)
        {
            string sLocalMsg = FileHelper.ReadText(m_LocalPath);
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(sNewMsg);
            // A missing or empty local copy means every listed resource is queued.
            if (!string.IsNullOrEmpty(sLocalMsg))
            {
                LitJson.JsonData oLocalJD = LitJson.JsonMapper.ToObject(sLocalMsg);
                CheckVersionMsg(jsonData, oLocalJD);
            }
            else
            {
                LogHelper.Log("全是新的，" + sNewMsg);
                for (int i = 0; i < jsonData.Count; i++)
                {
                    int nNewVer = int.Parse(jsonData[i]["versionNum"].ToString());
                    string sUrl = jsonData[i]["url"].ToString();
                    string sName = FileHelper.FileNameFromUrl(sUrl);
                    AddDownloadMessage(new DownloadInfo(sUrl, m_DirPath + sName, "CoursewareResources"));
                }
            }
        }
        /// <summary>
        /// 结束
        /// </summary>
        private void MsgBuilderOverEx()
        {
            // Package items are added after the resource items, and then the whole list is
            // reported.
            BuilderCoursewareMsg();
            DoMsgBuilderOver();
        }
        /// <summary>
        /// 创建课件下载信息
        /// </summary>
        private void BuilderCoursewareMsg()
        {
            // Lets the package builder run, then copies its items in, relabelling each
            // description.
            m_DldCoursewareMsgBuilder.CreatMsg(m_SubBookInfo);
            string sDescription = "资源加课件包";
            for (int i = 0; i < m_DldCoursewareMsgBuilder.GetCount(); i++)
            {
                DownloadInfo tmpItemDownLoadInfo = m_DldCoursewareMsgBuilder.GetInfo(i);
                tmpItemDownLoadInfo.description = sDescription;
                AddDownloadMessage(tmpItemDownLoadInfo);
            }
        }
        /// <summary>
        /// 检查版本信息
        /// </summary>
        /// <param name="oNewJD">新版本信息对象</param>
        /// <param name="oLocalJD">本地版本信息对象</param>
        private void CheckVersionMsg(LitJson.JsonData oNewJD, LitJson.JsonData oLocalJD)
        {
            for (int i = 0; i < oNewJD.Count; i++)
            {
                int nNewVer = int.Parse(oNewJD[i]["versionNum"].ToString());
                string sUrl = oNewJD[i]["url"].ToString();
                string sName = FileHelper.FileNameFromUrl(sUrl);
                // Stays true when no local entry has the same url, meaning the resource is new and
                // is queued.
                bool isExit = true;
                LogHelper.Log("sLocalMsgNUL" + i.ToString());
                // A null local list makes the method return on the first entry, so nothing is
                // queued.
                if (oLocalJD == null)
                {
                    return;
                }
                for (int j = 0; j < oLocalJD.Count; j++)
                {
                    int nLocalVer = int.Parse(oLocalJD[j]["versionNum"].ToString());
                    string sLocalUrl = oLocalJD[j]["url"].ToString();
                    if (sUrl.Equals(sLocalUrl))
                    {
                        isExit = false;
                        // Example: new version 3 against local 2 is queued. An equal or lower
                        // version is queued only if its file is missing. A non-numeric versionNum
                        // throws from int.Parse.
                        if (nNewVer > nLocalVer)
                        {
                            AddDownloadMessage(new DownloadInfo(sUrl, m_DirPath + sName, "CoursewareResources"));
                        }
                        else
                        {
                            if (!FileHelper.FileExists(m_DirPath + sName))
                            {
                                AddDownloadMessage(new DownloadInfo(sUrl, m_DirPath + sName, "CoursewareResources"));
                            }
                        }
                    }
                }
                if (isExit)
                {
                    AddDownloadMessage(new DownloadInfo(sUrl, m_DirPath + sName, "CoursewareResources"));
                }                     
            }
        }

    }
    
}
