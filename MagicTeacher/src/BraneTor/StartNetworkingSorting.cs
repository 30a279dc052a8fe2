/*
 * A singleton that runs the startup network sequence. Unless it is in local mode, it syncs the
 * time difference and then posts a signed "getApiOrgNew" request for the content server address.
 * On success it stores that address, runs login-window setup, update checks and data loads, and
 * then sends the same request type with the scan org type to get the scan server address. Both
 * replies come through ClientPostResult, which uses m_ConnectSort (the kind of the last request
 * sent) to route them; content-server failures go to GetUrlError, which clears isSuccess. It also
 * raises OnDoSomething with stored web credentials and OnToMainWindow for local or online entry,
 * counts resource-ready callbacks before preparing combined courseware, and posts a blocking
 * logout.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Net;
using System.IO;

namespace BraneTor
{
    /// <summary>
    /// 启动时请求服务器地址
    /// </summary>
    public class StartNetworkingSorting : IClientPost
    {

        /// <summary>
        /// Raised by WebDataLogin with a two-element array: phone number, then password.
        /// </summary>
        public delegate void DoSomething(string[] arrMsg);//做点什么
        public event DoSomething OnDoSomething;

        /// <summary>
        /// Raised by LocalUserToMainWindow and by GetCoursewareMsg to move on to the main window.
        /// </summary>
        public delegate void ToMainWindow();
        public event ToMainWindow OnToMainWindow;

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool isSuccess { get; private set; }

        /// <summary>
        /// 定义 访问服务器 枚举
        /// </summary>
        public enum ConnectSort
        {
            None ,//空元素
            /// <summary>
            /// First routes the reply to ReadMsg (content server), Second routes it to ReadScanMsg
            /// (scan server). While the value is still None, replies are only logged.
            /// </summary>
            First ,//获取服务器地址
            Second ,//获取服务器地址 
         }

        /// <summary>
        /// 访问服务器枚举值
        /// </summary>
        private ConnectSort m_ConnectSort;

        /// <summary>
        /// Counts ResourcesEnd calls since the last GetCoursewareMsg reset it to zero.
        /// </summary>
        private int m_Sum;

        /// <summary>
        /// Set only by LocalUserToMainWindow and never cleared here. It makes Start and HttpPost do
        /// nothing.
        /// </summary>
        public bool isLocalMode { get; private set; }

        public static StartNetworkingSorting Instance
        {
            get
            {
                // Created on first access without locking, and the private constructor keeps this
                // the only way to get an instance.
                if (s_Instance == null)
                {
                    s_Instance = new StartNetworkingSorting();
                }
                return s_Instance;

            }
        }
        static StartNetworkingSorting s_Instance = null;

        private StartNetworkingSorting()
        {
            isLocalMode = false;
        }

        public void Start() 
        {
            // In local mode no time sync or address lookup happens, so isSuccess keeps its default
            // of false.
            if (isLocalMode)
            {
                return ;
            }

            //=== 网络连接 获取时间差
            NetTimeCtr.GetTimeDifference();            
            GetConstUrl();
        }


        
        /// <summary>
        /// 更新前获取 服务器地址
        /// </summary>
        private void GetConstUrl()
        {
            LitJson.JsonData jData = new LitJson.JsonData();
            jData["type"] = "getApiOrgNew";            
            jData["orgType"] = ChangeToServerUrl.getPublisherVersion.getOrgType;
            string sSendData = SignatureCtrl.GetSignature(ref jData);

            // Set before sending so that ClientPostResult hands this reply to ReadMsg rather than
            // ReadScanMsg.
            m_ConnectSort = ConnectSort.First;

            PromptingUser.Instance.ShowImageCirle("连接中...", 3);

            //=== 网络问题 设置
            isSuccess = true;

            // isSuccess is set to true before the reply arrives, so IsConnectServer reports
            // success while the request is still in flight. GetUrlError is wired as the error
            // callback only for this request; the scan lookup passes none.
            ClientToServer.Instance.SendMsg(ChangeToServerUrl.GetConstNewUrl(), sSendData, this, new HttpPostError(GetUrlError));
            LogHelper.Log("启动");
        }


        /// <summary>
        /// 更新前
        /// 获取服务器地址 网络错误
        /// </summary>
        /// <param name="sMsg"></param>
        private void GetUrlError(string sMsg)
        {
            isSuccess = false;
            // An empty message still marks failure, but without showing the prompt.
            if (!string.IsNullOrEmpty(sMsg))
            {
                LogHelper.Log("启动shiba");
                PromptingUser.Instance.ShowImageLine("请求服务失败，检查网络，退出重试！", 3);
            }
        }

        private void ReadMsg(string sRes)
        {
            LogHelper.Log("启动结束");
            if (!string.IsNullOrEmpty(sRes))
            {
                LitJson.JsonData jSonRes = null;
                try
                {
                    jSonRes = LitJson.JsonMapper.ToObject(sRes);

                }
                catch (Exception)
                {
                    jSonRes = null;
                }

                // Both a JSON parse failure and an empty reply end in the same user-facing error
                // through GetUrlError.
                if (jSonRes == null)
                {
                    GetUrlError("请求服务器失败！退出重试。");
                    return;
                }
                // A reply with any other type does nothing. No error is shown and isSuccess keeps
                // its earlier value.
                if (jSonRes["type"].ToString().Equals("getApiOrgNew"))
                {
                    if (jSonRes["code"].ToString().Equals("0"))
                    {
                        string sUrl = jSonRes["data"]["org"].ToString();
                        if (!sUrl.Contains("http"))
                        sUrl = "http://" + sUrl + "/";
                        ChangeToServerUrl.SetServerUrl(sUrl.Substring(0, sUrl.Length - 1));
                        //=== 正确设置
                        isSuccess = true;
                        // Setup runs before the scan-server lookup is started.
                        StartSetting();
                        // The scan server is looked up once the content server is known.
                        Next(sUrl);
                        return;
                    }
                    GetUrlError("请求服务器失败！退出重试。");
                    return;
                }
            }
            else
            {
                GetUrlError("请求服务器失败！退出重试。");
                return;
            }
        }

        public UpdateToServer updateToServer { get; private set; }

        private void StartSetting()
        {
            LogHelper.Log("完了");
            // Called without a null check, so the login window must already exist when the first
            // reply arrives.
            MagicTeacher.LoginWindow.instence.SetHitVisible(true);
            UserBehaviourDataCtr.Instence.DealLocalData();

            updateToServer = new UpdateToServer();
            // A failed update only shows the update-failed message on the login window through
            // UpdateToServer_OnUpdateFailed.
            updateToServer.OnUpdateFailed += new UpdateToServer.UpdateHandler(UpdateToServer_OnUpdateFailed);
            updateToServer.SendUpdateToServer();
            GradeUnitToServer.Instance.GetMsgPost();

            WebLoadCtr.LoadWebLoadCtr();

            // Automatic login happens only when the startup record was read and its second field
            // was not "yes".
            if (WebLoadCtr.hasData && !WebLoadCtr.isFirst)
            {
                WebDataLogin();
            }


        }

        /// <summary>
        /// Raises OnDoSomething with the phone number and password from WebLoadCtr. Both stay null
        /// when the record had only three fields.
        /// </summary>
        public void WebDataLogin() 
        {
            if (OnDoSomething != null)
            {
                string[] arrWebData = new string[2] { WebLoadCtr.phoneNum, WebLoadCtr.password }; 

                OnDoSomething(arrWebData);
            }
        }

        private void UpdateToServer_OnUpdateFailed()
        {
            try
            {
                // Any exception here is swallowed, since the window may already be closed when the
                // update failure arrives.
                if (MagicTeacher.LoginWindow.instence != null)
                {
                    MagicTeacher.LoginWindow.instence.ShowUpdateFailed("");
                }
            }
            catch (Exception)
            {
                //说明已经窗体关闭了
            }
        }

        /// <summary>
        /// 获取 AR扫描服务器地址
        /// </summary>
        private void GetArScanOrgUrl()
        {
            LitJson.JsonData jData = new LitJson.JsonData();
            jData["type"] = "getApiOrgNew";
            jData["orgType"] = ChangeToServerUrl.getPublisherVersion.getScanType;
            string sSendData = SignatureCtrl.GetSignature(ref jData);

            // Routes the reply to ReadScanMsg. No error callback is given, so a failed scan lookup
            // is silent.
            m_ConnectSort = ConnectSort.Second;
            ClientToServer.Instance.SendMsg(ChangeToServerUrl.GetConstNewUrl(), sSendData, this); 
        }


        private void ReadScanMsg(string sRes) 
        {
            if (!string.IsNullOrEmpty(sRes))
            {
                LitJson.JsonData jSonRes = null;
                try
                {
                    jSonRes = LitJson.JsonMapper.ToObject(sRes);
                }
                catch (Exception)
                {
                    // A parse failure shows a prompt and then returns. Any other failure in this
                    // method shows nothing.
                    PromptingUser.Instance.ShowImageLine("上传资源失败！", 3);
                    jSonRes = null;
                }

                if (jSonRes == null)
                {
                    return;
                }

                if (jSonRes["type"].ToString().Equals("getApiOrgNew"))
                {//获取服务器地址成功

                    if (jSonRes["code"].ToString().Equals("0"))
                    {
                        string sUrl = jSonRes["data"]["org"].ToString();
                        // Unlike the content server address, this value is stored exactly as
                        // returned, with no scheme added and no character trimmed.
                        ChangeToServerUrl.SetUrlForUploadTexData(sUrl); 
                    }
                }
            }
        }

        /// <summary>
        /// 继续下一个请求连接
        /// </summary>
        /// <param name="sNext"></param>
        public void Next(string sNext) 
        {
            // Only starts the scan-server lookup; the argument is not read.
            GetArScanOrgUrl();
        }

        /// <summary>
        /// 请求第一个服务器返回
        /// </summary>
        /// <param name="sRes"></param>
        public void ClientPostResult(string sRes)
        {
            LogHelper.Log(sRes);
            // Only the latest m_ConnectSort counts, so the requests rely on each reply arriving
            // before the next request is sent.
            if (m_ConnectSort == ConnectSort.First)
            {
                //处理服务器返回：获取服务器地址
                ReadMsg(sRes);

                //=== 关闭其他相关提示
                PromptingUser.Instance.Close();
            }
            else if (m_ConnectSort == ConnectSort.Second)
            {
                //处理服务器返回：获取服务器地址
                ReadScanMsg(sRes);

                //=== 关闭其他相关提示
                PromptingUser.Instance.Close();
            }
            LogHelper.Log("ClientPostResult");
        }

        public void LocalUserToMainWindow()
        {
            // Set before the events fire, so HttpPost and later Start calls already see local
            // mode.
            isLocalMode = true;
            MagicTeacher.CompanionPPT.CompanionPptToServer.Instance.PrepareData();

            Download.DownloadManager.isLocalMode = isLocalMode;

            if (OnToMainWindow != null)
            {
                OnToMainWindow();
            }
        }

        internal void GetCoursewareMsg()
        {
            // Resets the counter that ResourcesEnd uses to wait for the resource loads started
            // below.
            m_Sum = 0;
            UserInfo userInfo = UserMsgToServer.Instance.userInfo;
            ClientToServer.Instance.deviceToServer.GetDeviceListPost(userInfo.appUserID);
            if (OnToMainWindow != null)
            {
                OnToMainWindow();
            }

            MagicTeacher.Src.Business.Collection.CollectionManager.Instance.Init();
            MagicTeacher.Src.Business.History.HistoryManager.Instance.Init();
            MagicTeacher.Src.Business.ThumbsUp.ThumbsUpManager.Instance.Init();
             
             
            GetCollectionToServer.Instance.GetInformation();
            GetHistroyToServer.Instance.GetInformation();             
            BraneTor.Microlecture.GetMicrolectureToServer.Instance.PrepareData();
             // The handlers are added again on every call, and each subscription counts toward
             // m_Sum.
             BraneTor.Microlecture.GetMicrolectureToServer.Instance.OnMicrolectureDataEnd += ResourcesEnd;
             MagicTeacher.CompanionPPT.CompanionPptToServer.Instance.PrepareData();
             MagicTeacher.CompanionPPT.CompanionPptToServer.Instance.OnPptDataEnd += ResourcesEnd;

            MagicTeacher.MyResources.GetMyResourcesToServer.Instance.PrepareData();
            // This event is on GetBookResourceToServer, while the PrepareData call above is on
            // GetMyResourcesToServer.
            MagicTeacher.MyResources.GetBookResourceToServer.Instance.OnMyResourcesDataEnd += ResourcesEnd;

        }
        public void CoursewareMsgOver()
        {
            ResourcesEnd();
        }
        private void ResourcesEnd()
        {
            m_Sum++;
            // Four calls are needed: one each from the microlecture, PPT and book-resource events,
            // plus CoursewareMsgOver. Because the test is >=, a fifth or later call runs
            // PrepareData(true) again.
            if (m_Sum >= 4)
            {
                LogHelper.Log("当前 等待其他资源 准备阶段 =" + m_Sum);
                MagicTeacher.CombinedWare.CombinedWareToServer.GetInstance().PrepareData(true);
            }
        }

        /// <summary>
        /// 用户退出
        /// </summary>
        public void UserQuitPost()
        {
            // The payload carries the device identifier and user id, and is signed before it is
            // posted.
            LitJson.JsonData jData = new LitJson.JsonData();
            jData["type"] = "logout";
            jData["deviceID"] = ApplicationInfo.deviceUniqueIdentifier;
            jData["userId"] = UserData.UserStaticData.userId;

            string sDat = SignatureCtrl.GetSignature(ref jData);
            LogHelper.Log(sDat);

            string sUrl = ClientToServer.Instance.url + "logout";
            HttpPost(sUrl, sDat);
        }

        /// <summary>
        /// 用户退出专用的post方法
        /// </summary>
        /// <param name="url"></param>
        /// <param name="paramData"></param>
        /// <returns></returns>
        private string HttpPost(string url, string paramData)
        {
            // Returns null in local mode and an empty string when the request throws. The error is
            // only logged, so callers cannot tell a failed logout from an empty reply.
            if (isLocalMode)
            {
                return null;
            }
            string responseData = string.Empty;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                // The length is the UTF-8 byte count. StreamWriter writes UTF-8 without a byte
                // order mark by default, so the body matches the declared length.
                httpWebRequest.ContentLength = System.Text.Encoding.UTF8.GetByteCount(paramData);
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    using (StreamWriter streamWriter = new StreamWriter(stream))
                    {
                        streamWriter.Write(paramData);
                    }
                }
                // GetResponse blocks the calling thread until the server answers or the request
                // fails.
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (Stream stream = httpWebResponse.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        responseData = streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception x)
            {
                LogHelper.Log(x.Message);
            }

            return responseData;
        }

        #region 代理相关
        /// <summary>
        /// 是否可以正常连接服务器
        /// </summary>
        /// <returns></returns>
        internal bool IsConnectServer()
        {
            // In proxy mode, readiness comes from HttpConfig.isReady rather than from the address
            // lookup alone.
            if (isSuccess)
            {
                if (Download.HttpConfig.IsProxyModel())
                {
                    bool isReady = Download.HttpConfig.isReady;
                    if (!isReady)
                    {
                        PromptingUser.Instance.ShowImageLine("切换服务器", 3);
                    }
                    return isReady;
                }
                else
                {
                    return isSuccess;
                }
            }
            else
            {
                // The non-empty message makes GetUrlError show its network prompt, and it also
                // leaves isSuccess false.
                GetUrlError("ShowConnectError");
                return isSuccess;
            }
        }

        #endregion

    }
}
