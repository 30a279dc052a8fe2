/*
 * Downloads one URL with an HTTP GET, either into a string or by streaming bytes into a temporary
 * file that is moved onto the save path only when the byte count checks out. A constructor fixes
 * the URL and the target and temp paths, and deletes any old copies. Connect then runs HttpGet,
 * which builds the request, reads the response and hands binary bodies to WriteFile. Completion
 * goes through the DownloadEnd callback: text downloads pass the body itself, the others pass the
 * name of the final HttpConnectState. stopConnect can be set from outside and is checked before
 * the request, after the response and on every read.
 */
using System.Text;
using System.IO;
using System.Net;

namespace Download
{
    public class HttpConnect
    {
        public delegate void DownloadProgressChanged(float dProgress);

        public event DownloadProgressChanged OnDownloadProgressChanged;

        /// <summary>
        /// Last state reached. For types other than Str, its ToString form is what the callback
        /// receives, for example "Success".
        /// </summary>
        public HttpConnectState httpState { get; private set; }

        public string strData { get; private set; }

        private const string GetMethod = "GET";
        private const string PostMethod = "POST";

        private Stream m_WebStream;

        private FileStream m_FileStream;

        public string fileName
        {
            get { return m_FileName; }
        }

        public string m_Url;

        public DownloadType m_DownloadType;

        public string m_FileName;

        /// <summary>
        /// ContentLength of the response, or -1 when the server sends none; WriteFile compares the
        /// written byte total with it.
        /// </summary>
        public long m_FileLen;

        public float progress { get; private set; }

        public string m_Path;

        /// <summary>
        /// File that the body is written into before RenameFile moves it onto m_Path; it is left
        /// null when no save path was given.
        /// </summary>
        public string m_TmpPath;

        /// <summary>
        /// Read buffer sizes: images use 3 KB, video and data files use 10 KB.
        /// </summary>
        private const int BUFFER_SIZE_10K = 10 * 1024;
        private const int BUFFER_SIZE_3K = 3 * 1024;

        private byte[] m_ReadBuffer;

        /// <summary>
        /// Starts at 0 and is only ever added to, so it counts the bytes of a single download.
        /// </summary>
        private long m_WriteLen = 0;

        private DownloadEnd m_DownloadEnd;

        private DownloadTextResult m_DownloadTextResult;

        public bool stopConnect { get; set; }

        /// <summary>
        /// Set when ClearDownloadFile cannot delete an old file; Connect then reports Error without
        /// making any request.
        /// </summary>
        private bool m_IsError;

        /// <summary>
        /// Text-download constructor: the type is always Str, and with a save path the temp path is
        /// the directory plus "/tmp_" plus the file name taken from the URL. The body is also
        /// stored in oDownloadTextResult.value.
        /// </summary>
        public HttpConnect(string sUrl, string sSavePath, DownloadTextResult oDownloadTextResult, DownloadEnd oDownloadEnd)
        {
            progress = 0;
            m_Url = sUrl;
            m_DownloadTextResult = oDownloadTextResult;
            m_DownloadType = DownloadType.Str;
            m_FileName = FileHelper.FileNameFromUrl(sUrl);
            m_Path = sSavePath;
            if (!string.IsNullOrEmpty(sSavePath))
            {
                string sDirectoryName = FileHelper.GetDirectoryName(sSavePath);

                m_TmpPath = sDirectoryName + "/tmp_" + m_FileName;

                FileHelper.CreatDirectory(sDirectoryName);
            }

            ClearDownloadFile();

            m_DownloadEnd = oDownloadEnd;
        }

        /// <summary>
        /// Constructor for a chosen type; the temp name comes from the save path, so dir/a.mp4
        /// gives dir/tmp_a.tmp.
        /// </summary>
        public HttpConnect(string sUrl, string sSavePath, DownloadType oDownloadType, DownloadEnd oDownloadEnd)
        {
            progress = 0;
            m_Url = sUrl;
            m_DownloadType = oDownloadType;
            m_FileName = FileHelper.FileNameFromUrl(sUrl);
            m_Path = sSavePath;
            if (!string.IsNullOrEmpty(sSavePath))
            {
                string sDirectoryName = FileHelper.GetDirectoryName(sSavePath);
                string sFileNameWithout = System.IO.Path.GetFileNameWithoutExtension(sSavePath);

                m_TmpPath = sDirectoryName + "/tmp_" + sFileNameWithout + ".tmp";

                FileHelper.CreatDirectory(sDirectoryName);
            }

            ClearDownloadFile();

            m_DownloadEnd = oDownloadEnd;
        }

        /// <summary>
        /// 清理可能存在的下载缓存(.tmp)文件,文件夹
        /// </summary>
        private void ClearDownloadFile()
        {
            // Both the old target and the old temp file are removed, so a later success leaves
            // only fresh data. A failed delete is recorded in m_IsError instead of being thrown.
            try
            {
                if (FileHelper.FileExists(m_Path))
                {
                    File.Delete(m_Path);
                }

                if (FileHelper.FileExists(m_TmpPath))
                {
                    File.Delete(m_TmpPath);
                }
            }
            catch
            {
                m_IsError = true;
            }
        }

        /// <summary>
        /// Subscribe to OnDownloadProgressChanged before calling this, because progress is raised
        /// inside the read loop.
        /// </summary>
        public void Connect()
        {
            if (m_IsError)
            {
                httpState = HttpConnectState.Error;
                DoOnDownloadEnd(httpState);
                return;
            }


            try
            {
                HttpGet();
            }
            catch (WebException oEx)
            {
                LogHelper.Log(oEx.Message);
                httpState = HttpConnectState.Error;
                DoOnDownloadEnd(httpState);
            }
        }

        /// <summary>
        /// 将下载流内容读入文件
        /// </summary>
        private void WriteFile(HttpWebResponse oResponse)
        {
            // A stop seen here returns without opening the temp file; HttpGet still reports the
            // state afterwards.
            if (this.stopConnect)
            {
                httpState = HttpConnectState.Stopped;
                return;
            }

            int iReadSize = 0;

            int iBuffer = m_ReadBuffer.Length;

            #region 创造临时下载文件

            // FileMode.Create truncates any temp file left over from earlier.
            m_FileStream = new System.IO.FileStream(m_TmpPath, System.IO.FileMode.Create);
            #endregion 创造临时下载文件

            if (this.m_FileStream != null && this.m_FileStream.CanWrite)
            {

                try
                {
                    // Reads until the stream returns 0; a stop breaks out before the chunk just
                    // read is written.
                    while ((iReadSize = m_WebStream.Read(m_ReadBuffer, 0, iBuffer)) > 0)
                    {
                        if (this.stopConnect)
                        {
                            break;
                        }
                        this.m_FileStream.Write(m_ReadBuffer, 0, iReadSize);
                        m_WriteLen += iReadSize;
                        // Fraction of the expected length. For example, 30720 of 102400 bytes
                        // gives 0.3. Without a Content-Length it stays 0.
                        this.progress = m_FileLen > 0 ? (float)m_WriteLen / m_FileLen : 0;
                        if (this.OnDownloadProgressChanged != null)
                        {
                            this.OnDownloadProgressChanged(this.progress);
                        }
                    }
                }
                catch
                {
                    // A read or write failure sets Error; the streams are still closed below
                    // before the final state is chosen.
                    httpState = HttpConnectState.Error;
                }
                // The temp file is closed before RenameFile, so it can be moved.
                m_FileStream.Close();
                m_FileStream.Dispose();

                m_WebStream.Close();
                m_WebStream.Dispose();
                oResponse.Close();
                // Only an exact match with ContentLength counts as success, or, when the server
                // sent none (-1), a body read to its end. Only then is the temp file moved, so a
                // partial file never replaces the target.
                if (m_WriteLen == m_FileLen || (m_FileLen < 0 && !this.stopConnect && httpState != HttpConnectState.Error))
                {
                    RenameFile();

                    httpState = HttpConnectState.Success;
                }
                else
                {
                    httpState = HttpConnectState.Error;
                }

            }
            else
            {
                httpState = HttpConnectState.Error;
            }
        }

        /// <summary>
        /// Replaces m_Path with the finished temp file. Any existing target is deleted first,
        /// because FileInfo.MoveTo throws when the destination exists.
        /// </summary>
        private void RenameFile()
        {
            System.IO.FileInfo oTmpFileInfo = new FileInfo(m_TmpPath);

            if (FileHelper.FileExists(m_Path))
            {
                File.Delete(m_Path);
            }

            oTmpFileInfo.MoveTo(m_Path);
        }



        /// <summary>
        /// Passes the state as its enum name, for example HttpConnectState.NotFound becomes
        /// "NotFound".
        /// </summary>
        private void DoOnDownloadEnd(HttpConnectState eState)
        {
            if (this.m_DownloadEnd != null)
            {
                this.m_DownloadEnd(eState + "");
            }
        }

        private void HttpGet()
        {
            if (this.stopConnect)
            {
                httpState = HttpConnectState.Stopped;
                DoOnDownloadEnd(httpState);
                return;
            }

            #region 请求流

            HttpWebRequest oWr = null;
            try
            {
                oWr = WebRequest.Create(m_Url) as HttpWebRequest;

                if (oWr != null)
                {
                    // When HttpConfig is ready, the request goes through its proxy with its
                    // credentials; proxyProt is parsed as the port number.
                    if (HttpConfig.isReady)
                    {
                        oWr.Proxy = new WebProxy(HttpConfig.proxyIp, int.Parse(HttpConfig.proxyProt));
                        oWr.Proxy.Credentials = new NetworkCredential(HttpConfig.userName, HttpConfig.password);
                    }

                    oWr.Method = GetMethod;

                    // Request timeout of 15000 ms.
                    oWr.Timeout = 15000;
                }

            }
            catch (WebException oEx)
            {
                LogHelper.Log(oEx.Message);
                httpState = HttpConnectState.Error;
                oWr = null;
            }



            if (oWr == null)
            {
                httpState = HttpConnectState.Error;
                DoOnDownloadEnd(httpState);
                return;
            }

            #endregion 请求流

            httpState = HttpConnectState.Downloading;

            #region 响应流

            try
            {

                HttpWebResponse oRes = oWr.GetResponse() as HttpWebResponse;

                // A stop that arrives while waiting for the response ends the download without
                // reading the body.
                if (this.stopConnect)
                {
                    httpState = HttpConnectState.Stopped;
                    DoOnDownloadEnd(httpState);
                    return;
                }

                if (oRes != null)
                {
                    this.m_FileLen = oRes.ContentLength;

                    // Any status other than 200 OK is an Error, which a non-Str download reports
                    // below.
                    if (oRes.StatusCode == HttpStatusCode.OK)
                    {
                        //读取流
                        m_WebStream = oRes.GetResponseStream();

                        if (m_WebStream != null)
                        {
                            // The buffer is chosen by type and allocated before WriteFile, because
                            // WriteFile reads its Length.
                            if (m_DownloadType == DownloadType.Img)
                            {
                                m_ReadBuffer = new byte[BUFFER_SIZE_3K];
                                WriteFile(oRes);
                            }
                            else if (m_DownloadType == DownloadType.Video || m_DownloadType == DownloadType.DataFile)
                            {
                                m_ReadBuffer = new byte[BUFFER_SIZE_10K];
                                WriteFile(oRes);
                            }
                            else if (m_DownloadType == DownloadType.Str)
                            {
                                // Text bodies are read whole and saved to m_Path if one is set,
                                // then copied into the result holder. The callback then receives
                                // the body itself, not a state name.
                                using (StreamReader oSr = new StreamReader(m_WebStream))
                                {
                                    strData = oSr.ReadToEnd();
                                    m_WebStream.Close();
                                    m_WebStream.Dispose();

                                    if (!string.IsNullOrEmpty(m_Path))
                                    {
                                        FileHelper.WriteText(m_Path, strData);
                                    }

                                    if (this.m_DownloadTextResult != null)
                                    {
                                        this.m_DownloadTextResult.value = strData;
                                    }

                                    if (this.m_DownloadEnd != null)
                                    {
                                        this.m_DownloadEnd(strData);
                                    }


                                    httpState = HttpConnectState.Success;

                                }
                            }

                        }


                    }
                    else
                    {
                        httpState = HttpConnectState.Error;

                    }

                    // Text downloads have already called back with their body, so only the other
                    // types report the state here.
                    if (m_DownloadType != DownloadType.Str)
                    {
                        DoOnDownloadEnd(httpState);
                    }


                }

            }
            catch (WebException oEx)
            {
                LogHelper.Log(oEx.Message);
                if (m_DownloadEnd != null)
                {
                    httpState = HttpConnectState.Error;

                    // With no response the server was never reached (a timeout, for example), so a
                    // prompt is shown to the user. A 404 becomes NotFound; other statuses stay
                    // Error.
                    HttpWebResponse hwr = oEx.Response as HttpWebResponse;

                    if (hwr == null)
                    {
                        BraneTor.PromptingUser.Instance.ShowImageLine("服务器连接超时，请稍后重试", 3);
                    }
                    else if (hwr.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        httpState = HttpConnectState.NotFound;
                    }

                    DoOnDownloadEnd(httpState);


                }

            }
            #endregion 响应流
        }
    }
}
