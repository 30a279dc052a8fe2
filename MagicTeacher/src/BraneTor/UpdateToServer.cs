/*
 * Asks the server whether a newer client exists. When one is offered, it either opens the
 * force-update window or downloads the package to update.zip in the run path. One DownloadManager
 * serves both the version check and the package download. m_CurDownloadType, set before each
 * request, tells oDownloadManager_OnDownloadEnd whether a message is the check's text reply or the
 * end of the file download. The marker file upfig.m records the version being downloaded, so the
 * next check can compare it with the running version. Events report check failures, check success
 * and failed earlier updates to listeners.
 */
using System;
using Download;
using LitJson;
using MagicTeacher;
using System.Windows.Media.Animation;

namespace BraneTor
{
    public class UpdateToServer : IClientPost
    {
        public delegate void UpdateHandler();

        public event UpdateHandler OnUpdateFailed;

        public event UpdateHandler OnGetRequestError;

        public event UpdateHandler OnGetRequestSuccess;

        public static bool isGetRequestOK { get; private set; }
        public string updateUrl { get; private set; }

        public UpdateToServer()
        {
            m_Path = EnvironmentPath.getRunPath + "/update.zip";   //下载更新 包 的保存地址
            m_ConfigPath = EnvironmentPath.getRunPath + "/upfig.m"; //标志 文件
            LogHelper.Log("Path" + m_Path);

            isUpdateFailed = false;

            m_DownloadManager = new DownloadManager();
            // The handler is subscribed once, so every request this instance makes, check or
            // download, ends in oDownloadManager_OnDownloadEnd.
            m_DownloadManager.OnDownloadEnd += oDownloadManager_OnDownloadEnd;
        }
        private DownloadManager m_DownloadManager;
        private DownloadType m_CurDownloadType;
        /// <summary>
        /// Becomes true only when a data-file download ends with a message other than Error or
        /// NotFound. GetUpdateMsg returns it.
        /// </summary>
        private bool m_HasUpdate = false;
        private string m_ConfigPath = string.Empty;
        private string m_Path = string.Empty;
        private string m_UpdateMsg = string.Empty;
        public bool isUpdateFailed = false;
        //请求 是否有更新
        public void SendUpdateToServer()
        {
            // In proxy mode this first requests the network agent settings. Their answer arrives
            // in ClientPostResult.
            GetNetworkAgentInfo();
            m_CurDownloadType = DownloadType.Str;
            // The first two publisher types append the version to the configured update URL, and
            // the other two build a pcUpdate query from the server URL. Any other publisher type
            // sends no request.
            switch (ChangeToServerUrl.PublisherType)
            {
                case PublisherTypeEnum.TORRAVIO:
                    m_DownloadManager.StartHttpGET(ChangeToServerUrl.GetUrlForUpdata() + ApplicationInfo.version);
                    break;
                case PublisherTypeEnum.PEP:
                    m_DownloadManager.StartHttpGET(ChangeToServerUrl.GetUrlForUpdata() + ApplicationInfo.version);
                    break;
                case PublisherTypeEnum.AldaDexTORRAVIO:
                    m_DownloadManager.StartHttpGET(ChangeToServerUrl.GetServerUrl() + "/api/wx/pcUpdate?appversion=" + ApplicationInfo.version);
                    break;
                case PublisherTypeEnum.AldaDexPEP:
                    m_DownloadManager.StartHttpGET(ChangeToServerUrl.GetServerUrl() + "/api/wx/pcUpdate?appversion=" + ApplicationInfo.version);
                    break;
            }
        }

        //请求 是否有更新
        public void SendUpdateAfterLogin()
        {

            m_CurDownloadType = DownloadType.Str;
            PublisherTypeEnum oPublisherType = ChangeToServerUrl.PublisherType;
            string version = ApplicationInfo.version;
            // Requires user info to be loaded. GetUrlForUpdateAfterLogin must be a format string
            // with {0} for the version and {1} for the user id.
            string userId = UserMsgToServer.Instance.userInfo.appUserID;

            switch (oPublisherType)
            {
                case PublisherTypeEnum.TORRAVIO:
                    m_DownloadManager.StartHttpGET(
                        string.Format(ChangeToServerUrl.GetUrlForUpdateAfterLogin(), version, userId));
                    break;
                case PublisherTypeEnum.PEP:
                    m_DownloadManager.StartHttpGET(
                        string.Format(ChangeToServerUrl.GetUrlForUpdateAfterLogin(), version, userId));
                    break;
                case PublisherTypeEnum.AldaDexTORRAVIO:
                    m_DownloadManager.StartHttpGET(
                        string.Format(ChangeToServerUrl.GetServerUrl() + "/api/wx/pcUpdateAfterLogin?appversion={0}&userId={1}", version, userId));
                    break;
                case PublisherTypeEnum.AldaDexPEP:
                    m_DownloadManager.StartHttpGET(
                        string.Format(ChangeToServerUrl.GetServerUrl() + "/api/wx/pcUpdateAfterLogin?appversion={0}&userId={1}", version, userId));
                    break;
            }
        }

        private void oDownloadManager_OnDownloadEnd(string sMsg)
        {
            LogHelper.Log("gexinjieshu+" + m_CurDownloadType.ToString());
            // An empty message counts as a failed check whichever type is pending. "Error" and
            // "NotFound" are the failure strings the download layer reports.
            if (!string.IsNullOrEmpty(sMsg))
            {
                if (m_CurDownloadType == DownloadType.Str)
                {
                    if (sMsg.Equals("Error") || sMsg.Equals("NotFound"))
                    {
                        GetRequestError();
                        return;

                    }

                    ReadJson(sMsg);
                    return;
                }

                // For the package download, a failure shows a prompt and leaves m_HasUpdate false.
                // Success only marks the package as downloaded.
                if (m_CurDownloadType == DownloadType.DataFile)
                {
                    if (sMsg.Equals("Error") || sMsg.Equals("NotFound"))
                    {
                        PromptingUser.Instance.ShowImageLine("下载更新错误！", 3);
                        return;
                    }

                    m_HasUpdate = true;
                    LogHelper.Log(m_HasUpdate + "xiazai");
                }
            }
            else
            {
                GetRequestError();
            }
        }

        private  void GetRequestError()
        {
            if(OnGetRequestError!=null)
            {
                OnGetRequestError();
            }
            PromptingUser.Instance.ShowImageCirle("获取更新失败",3);
        }

        private void GetNetworkAgentInfo()
        {
            if (HttpConfig.IsProxyModel())
            {
                JsonData jd = new JsonData();
                jd["type"] = "getNetworkAgentInfo";
                string sMsg = SignatureCtrl.GetSignature(ref jd);
                string url = ChangeToServerUrl.GetNetworkAgentInfo();
                ClientToServer.Instance.SendMsg(url, sMsg, this, null);
            }
        }

        private void ReadJson(string sMsg)
        {
            Console.WriteLine("得到的更新 客户端 从服务器 得到的消息  ===="+sMsg);

            if (string.IsNullOrEmpty(sMsg))
            {
                FileHelper.DeleteFile(m_Path);
                return;
            }

            // This event is raised before the reply is parsed, so it fires for any non-empty
            // reply, including ones that offer no update.
            if (OnGetRequestSuccess != null) OnGetRequestSuccess();
            JsonData jd = JsonMapper.ToObject(sMsg);
            if (jd == null)
            {
                FileHelper.DeleteFile(m_Path);
                return;
            }
            // The res field names the reply. Only the two check replies are handled; any other
            // kind deletes a stale package.
            string sTpye = jd["res"].ToString();
            if (sTpye.Equals("checkPcUpdateRes") || sTpye.Equals("checkPcUpdateResAfterLogin"))
            {
                if (jd["data"]["result"] == null)
                {
                    return;
                }
                string sUpdateUrl = jd["data"]["result"].ToString();
                // The literal "False" means no update is offered. The old package is deleted and
                // the server's message is only logged.
                if (!sUpdateUrl.Equals("False"))
                {
                    string sResultUrl = sUpdateUrl;
                    bool isForceUpdate = jd["data"]["isForceUpdate"].ToString().Equals("true");
                    // The type switches to DataFile before the package request starts, so that
                    // request's end message is read as a file result.
                    m_CurDownloadType = DownloadType.DataFile;
                    LogHelper.Log("这个是  新的客户端 更新的地址=========="+sResultUrl);
                    m_UpdateMsg = jd["data"]["pcMessage"].ToString();
                   string sVersion  = jd["data"]["version"].ToString();

                    if (!string.IsNullOrEmpty(sResultUrl))
                    {
                        updateUrl = sResultUrl;
                        // A forced update starts no download here. It opens the update window on
                        // the login window for the pre-login check and on the main window
                        // otherwise, with updateUrl holding the address.
                        if (isForceUpdate)
                        {
                            if (sTpye.Equals("checkPcUpdateRes"))
                            {
                                MagicTeacher.LoginWindow.instence.ShowUpdateWindow("");
                            }
                            else
                            {
                                MagicTeacher.MainWindow.instance.ShowUpdateWindow("");

                            }
                        }
                        else
                        {
                            // The marker is checked only when a package is already on disk. If the
                            // marker holds the running version, say "1.2" while running 1.2, it is
                            // deleted. If it holds a different non-empty version, listeners are
                            // told the update failed and isUpdateFailed is set.
                            if (FileHelper.FileExists(m_Path))
                            {
                                string sMgs = FileHelper.ReadText(m_ConfigPath);
                                if (sMgs.Equals(ApplicationInfo.version))
                                {
                                    FileHelper.DeleteFile(m_ConfigPath);
                                }
                                else if (!string.IsNullOrEmpty(sMgs))
                                {
                                    if (OnUpdateFailed != null)
                                        OnUpdateFailed();

                                    isUpdateFailed = true;
                                }
                            }

                            m_DownloadManager.StartHttpGET(sResultUrl, m_Path, m_CurDownloadType);
                           
                            // The offered version is written after the download starts, so the
                            // next check can compare it with the running version.
                            FileHelper.WriteText(m_ConfigPath, sVersion);
                        }
                    }
                }
                else
                {
                    FileHelper.DeleteFile(m_Path);
                    
                    LogHelper.Log("这个是 pc 客户端更新时候的消息  == "+jd["data"]["pcMessage"].ToString());
                }
            }
            else
            {
                FileHelper.DeleteFile(m_Path);
            }
        }

        /// <summary>
        /// Joins the '*'-separated server message into lines each ending in CRLF; for example "a*b"
        /// becomes "a\r\nb\r\n". An empty message is returned as it is. The return value says
        /// whether a package was fully downloaded.
        /// </summary>
        public bool GetUpdateMsg(out string sMsg)
        {
            if(string.IsNullOrEmpty(m_UpdateMsg))
            {
                sMsg = m_UpdateMsg;
                return m_HasUpdate;
            }
            string[] arrMsg = m_UpdateMsg.Split('*');
            string strSumMsg = "";
            for (int i = 0; i < arrMsg.Length; i++)
            {
                strSumMsg += arrMsg[i] + "\r\n";
            }
            sMsg = strSumMsg;
            return m_HasUpdate;
        }

        /// <summary>
        /// Receives the network agent answer: it closes the prompt and passes the raw text to
        /// HttpConfig.
        /// </summary>
        public void ClientPostResult(string sRes)
        {
            JsonData jd = JsonMapper.ToObject(sRes);
            PromptingUser.Instance.Close();
            HttpConfig.ReadConfig(sRes);
        }
    }
}
