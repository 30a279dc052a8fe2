/*
 * Submits a courseware rating with optional images in two stages, then closes the rating window.
 * SendAllInfoToServer keeps the EstimateWindow and posts the three scores, the message text and
 * the user's unionID and phone as URL-encoded userFeedback form data through
 * ClientToServer.SendMsgOld. When the reply is a userFeedbackRes with result 0, the returned
 * feedId is stored. Each byte array in m_ImageList is then uploaded on its own thread as a
 * multipart form, built here and sent with HttpWebRequest. EvaluateEnd thanks the user and closes
 * the window once every upload has returned code 0, or at once when there are no images.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using LitJson;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.IO.Compression;

namespace MagicTeacher
{
    /// <summary>
    /// 评价消息
    /// </summary>
    public class EvaluateMsg
    {
        /// <summary>
        /// 操作简便性评分
        /// </summary>
        public int operateEasyScore{ get; private set;}

        /// <summary>
        /// 课件设计风格评分
        /// </summary>
        public int designStyleScore {get; private set;}

        /// <summary>
        /// 课堂使用性评分
        /// </summary>
        public int useInClassScore {get; private set;}

        /// <summary>
        /// 留言输入框的文字
        /// </summary>
        public string evaluateInputText{ get; private set;}

        /// <summary>
        /// Scores and text are stored as given; no range or emptiness check is made.
        /// </summary>
        public EvaluateMsg(int nOES, int nDSS,
            int nUCS, string sInput)
        {
            this.operateEasyScore = nOES;
            this.designStyleScore = nDSS;
            this.useInClassScore = nUCS;
            this.evaluateInputText = sInput;
        }
    }

    public class EvaluateToServer : BraneTor.IClientPost
    {
        private static EvaluateToServer s_Instance = null;
        public static EvaluateToServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new EvaluateToServer();
                }
                return s_Instance;
            }
        }
        /// <summary>
        /// Set only by SendAllInfoToServer and closed by EvaluateEnd, so SendAllInfoToServer must
        /// start the flow for the window to close on success.
        /// </summary>
        private MagicTeacher.Views.Courseware.EstimateWindow m_CurtWindow;
        /// <summary>
        /// Holds the feedId from the first reply; each image upload sends it as feedId.
        /// </summary>
        int m_SecondPostNeedKey;
        public List<byte[]> m_ImageList = new List<byte[]>();

        /// <summary>
        /// m_ImageCount is the size of the batch, and m_SendCount counts uploads that answered code
        /// 0. The thread that raises m_SendCount to m_ImageCount calls EvaluateEnd.
        /// Interlocked.Increment keeps the count exact when several threads finish together.
        /// </summary>
        int m_ImageCount;
        int m_SendCount;

        public void ClearImages()
        {
            if (m_ImageList != null && m_ImageList.Count > 0)
            {
                m_ImageList.Clear();
            }
        }

        public void SendAllInfoToServer(
            CoursewareBean oCoursewareBean,
            EvaluateMsg oEvaluateMsg,
            MagicTeacher.Views.Courseware.EstimateWindow oEstimateWindow)
        {
            m_CurtWindow = oEstimateWindow;
            SendEvaluateMsgToServer(oCoursewareBean, oEvaluateMsg);
        }

        public void SendEvaluateMsgToServer(
            CoursewareBean oCoursewareBean,
            EvaluateMsg oEvaluateMsg)
        {
            LitJson.JsonData oPostToJsonDes = new LitJson.JsonData();
            oPostToJsonDes["type"] = "userFeedback";
            oPostToJsonDes["data"] = new LitJson.JsonData();
            oPostToJsonDes["data"]["couId"] = oCoursewareBean.realID;
            oPostToJsonDes["data"]["operateEasy"] = oEvaluateMsg.operateEasyScore;
            oPostToJsonDes["data"]["designStyle"] = oEvaluateMsg.designStyleScore;
            oPostToJsonDes["data"]["useInClass"] = oEvaluateMsg.useInClassScore;
            oPostToJsonDes["data"]["content"] = oEvaluateMsg.evaluateInputText;

            // Identity fields come from UserMsgToServer's stored userInfo, not from ClientToServer
            // as in the other requests.
            oPostToJsonDes["data"]["unionID"] = BraneTor.UserMsgToServer.Instance.userInfo.unionID;
            oPostToJsonDes["data"]["appUserPhone"] = BraneTor.UserMsgToServer.Instance.userInfo.phoneNum;

            // The body is "userFeedback=" followed by URL-encoded JSON text. Unlike the sync requests, it
            // does not go through SignatureCtrl.
            string sPostString = "userFeedback="+Uri.EscapeDataString(oPostToJsonDes.ToJson());

            string url = ChangeToServerUrl.GetUrlForEvaluateTest();

            // The reply to this post arrives in ClientPostResult, which starts the image stage.
            BraneTor.ClientToServer.Instance.SendMsgOld(url, sPostString, this, null);

            BraneTor.PromptingUser.Instance.ShowImageCirle("上传中", 3f);
        }

        public void ClientPostResult(string sRes)
        {
            // An empty reply shows the retry prompt, and no image upload starts.
            if (string.IsNullOrEmpty(sRes))
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("评价提交失败 请您稍后重试", 3f);
            }
            else
            {
                GetFeedBackFromWWW(sRes);
            }
        }

        /// <summary>
        /// Only a userFeedbackRes reply with result 0 moves on; a parse failure, another type or a
        /// nonzero result ends without any further prompt.
        /// </summary>
        private void GetFeedBackFromWWW(string wwwAnswer)
        {
            LitJson.JsonData obj = null;
            try
            {
                obj = LitJson.JsonMapper.ToObject(wwwAnswer);
            }
            catch (Exception)
            {
                obj = null;
            }
            if (obj == null)
            {
                return;
            }
            if (obj["type"].ToString() == "userFeedbackRes")
            {
                int result = (int)obj["data"]["result"];
                if (result == 0)
                {
                    // feedId must be stored before SendTexToServer, because every upload thread
                    // reads it.
                    m_SecondPostNeedKey = (int)obj["data"]["feedId"];
                    SendTexToServer();
                }
            }
        }

        private void SendTexToServer()
        {
            // With no images the rating counts as finished right away.
            if (m_ImageList.Count != 0)
            {
                string url = ChangeToServerUrl.GetUrlForEvaluate() + "/img";

                LitJson.JsonData oPostToJsonDes = new LitJson.JsonData();
                oPostToJsonDes["type"] = "userImages";
                oPostToJsonDes["data"] = new LitJson.JsonData();
                oPostToJsonDes["data"]["feedId"] = m_SecondPostNeedKey;

                // Both counters and the thread list are reset before any thread starts, so an
                // early finisher compares against this batch's total.
                m_ImageCount = m_ImageList.Count;
                m_SendCount = 0;
                m_ThreadList.Clear();

                for (int i = 0; i < m_ImageList.Count; i++)
                {
                    // data is declared inside the loop body, so each lambda captures its own
                    // image.
                    byte[] data = m_ImageList[i];

                    string img = Convert.ToBase64String(data);

                    oPostToJsonDes["data"]["bugPic"] = img;

                    // When any thread gets an empty reply, it shows the failure prompt and aborts
                    // every upload thread through EndThtread.
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            string sRes = SendImage(data);

                            if (string.IsNullOrEmpty(sRes))
                            {
                                BraneTor.PromptingUser.Instance.ShowImageLine("评价提交失败 请您稍后重试", 3f);
                                EndThtread();
                                return;
                            }
                            else
                            {
                                LitJson.JsonData sResJson = LitJson.JsonMapper.ToObject(sRes);
                                int code = (int)sResJson["code"];
                                // A nonzero code is not counted, so m_SendCount never reaches
                                // m_ImageCount and EvaluateEnd is not called for that batch.
                                if (code == 0)
                                {
                                    // Example: with 3 images, the thread whose increment returns 3
                                    // is the last successful one and finishes the rating.
                                    if (Interlocked.Increment(ref m_SendCount) == m_ImageCount)
                                    {
                                        EvaluateEnd();
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            EndThtread();
                            throw;
                        }
                    }));

                    m_ThreadList.Add(thread);
                    thread.Start();
                    thread.IsBackground = true;
                }
            }
            else
            {
                EvaluateEnd();
            }
        }

        /// <summary>
        /// Runs on an upload thread when images were sent, and on the reply's thread otherwise.
        /// </summary>
        private void EvaluateEnd()
        {
            BraneTor.PromptingUser.Instance.ShowImageLine("感谢您的评价", 3f);
            m_CurtWindow.CloseWindow();
        }

        private List<Thread> m_ThreadList = new List<Thread>();

        /// <summary>
        /// Aborts every tracked upload thread, which can include the thread calling it, and then
        /// forgets them.
        /// </summary>
        public void EndThtread()
        {
            if (m_ThreadList == null || m_ThreadList.Count == 0)
                return;
            for (int i = 0; i < m_ThreadList.Count; i++)
            {
                m_ThreadList[i].Abort();
            }
            m_ThreadList.Clear();
        }

        /// <summary>
        /// Posts one image as the bugPic file part together with type addFeedBackBugsPic, aid 1,
        /// filetype zip and the stored feedId. Returns the response body, or an empty string when
        /// PostForm returned null.
        /// </summary>
        private string SendImage(byte[] arrImage)
        {
            String url = ChangeToServerUrl.GetUrlForEvaluate();

            string ReqStr = string.Empty;
            Dictionary<string, object> info = new Dictionary<string, object>();
            // No file name or content type is given, so the part uses the key bugPic as its
            // filename and application/octet-stream as its type.
            FileParameter fp = new FileParameter(arrImage);

            info.Add("type", "addFeedBackBugsPic");
            info.Add("aid", 1);
            info.Add("filetype", "zip");
            info.Add("feedId", m_SecondPostNeedKey.ToString());
            info.Add("bugPic", fp);

            HttpWebResponse webResponse = MultipartFormDataPost(url, "Someone", info);
            if (webResponse != null)
            {
                StreamReader sr = new StreamReader(webResponse.GetResponseStream());
                ReqStr = sr.ReadToEnd();
                webResponse.Close();
            }
            return ReqStr;
        }

        private HttpWebResponse MultipartFormDataPost(string postUrl, string userAgent, Dictionary<string, object> postParameters)
        {
            // Ten dashes followed by a new GUID in N format (32 hex digits) make a boundary that
            // is unlikely to appear inside the image bytes.
            string formDataBoundary = string.Format("----------{0:N}", Guid.NewGuid());
            string contentType = "multipart/form-data; boundary=" + formDataBoundary;

            // The whole body is built before the request, so its exact length is known for
            // ContentLength.
            byte[] formData = GetMultipartFormData(postParameters, formDataBoundary);

            return PostForm(postUrl, userAgent, contentType, formData);
        }

        /// <summary>
        /// 提交数据内容
        /// </summary>
        /// <param name="postUrl">发送的地址</param>
        /// <param name="userAgent">发送者的名称(常规写法 随便写)</param>
        /// <param name="contentType">请求的类型(常规写法)</param>
        /// <param name="formData">请求的数据</param>
        /// <returns>返回HttpWebResponse的res</returns>
        private HttpWebResponse PostForm(string postUrl, string userAgent, string contentType, byte[] formData)
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(postUrl) as HttpWebRequest;

                if (request == null)
                {
                    throw new NullReferenceException("request is not a http request");
                }

                request.Method = "POST";
                request.ContentType = contentType;
                request.UserAgent = userAgent;
                request.CookieContainer = new CookieContainer();
                // HttpWebRequest needs ContentLength set before GetRequestStream, and it must
                // equal the bytes written.
                request.ContentLength = formData.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(formData, 0, formData.Length);
                    requestStream.Close();
                }

                return request.GetResponse() as HttpWebResponse;
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into null, including an error HTTP status that
                // makes GetResponse throw a WebException; SendImage maps that null to an empty
                // string.
                LogHelper.Log(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Headers, separators and the footer are written as UTF-8; file bytes are written
        /// unchanged.
        /// </summary>
        private readonly Encoding encoding = Encoding.UTF8;
        /// <summary>
        /// Builds the whole multipart body in memory. Each part is a --boundary line, a
        /// Content-Disposition header and a blank line, followed by the value text or the raw file
        /// bytes. Parts are joined by CRLF, and the body ends with --boundary-- and a CRLF. Example
        /// with keys type and bugPic:
        /// "--B\r\n...name=\"type\"\r\n\r\naddFeedBackBugsPic\r\n--B\r\n...filename=\"bugPic\"...\r\n\r\n&lt;bytes&gt;\r\n--B--\r\n".
        /// </summary>
        private byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary)
        {
            Stream formDataStream = new System.IO.MemoryStream();
            bool needsCLRF = false;

            foreach (var param in postParameters)
            {
                // Add a CRLF to allow multiple parameters to be added.
                // Skip it on the first parameter, add it to subsequent parameters.
                if (needsCLRF)
                    formDataStream.Write(encoding.GetBytes("\r\n"), 0, encoding.GetByteCount("\r\n"));

                needsCLRF = true;

                if (param.Value is FileParameter)
                {
                    FileParameter fileToUpload = (FileParameter)param.Value;

                    // Add just the first part of this param, since we will write the file data directly to the Stream
                    string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n",
                        boundary,
                        param.Key,
                        fileToUpload.FileName ?? param.Key,
                        fileToUpload.ContentType ?? "application/octet-stream");

                    formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));

                    // Write the file data directly to the Stream, rather than serializing it to a string.
                    formDataStream.Write(fileToUpload.File, 0, fileToUpload.File.Length);
                }
                else
                {
                    // Non-file values are written through string.Format, so the integer aid 1
                    // becomes the text "1".
                    string postData = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                        boundary,
                        param.Key,
                        param.Value);
                    formDataStream.Write(encoding.GetBytes(postData), 0, encoding.GetByteCount(postData));
                }
            }

            // Add the end of the request.  Start with a newline
            string footer = "\r\n--" + boundary + "--\r\n";
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

            // Dump the Stream into a byte[]
            formDataStream.Position = 0;
            byte[] formData = new byte[formDataStream.Length];
            formDataStream.Read(formData, 0, formData.Length);
            formDataStream.Close();

            return formData;
        }

        /// <summary>
        /// 文件描述
        /// </summary>
        public class FileParameter
        {
            public byte[] File { get; set; }
            public string FileName { get; set; }
            public string ContentType { get; set; }
            /// <summary>
            /// The shorter constructors leave FileName and ContentType null, which
            /// GetMultipartFormData replaces with the key and application/octet-stream.
            /// </summary>
            public FileParameter(byte[] file) : this(file, null) { }
            public FileParameter(byte[] file, string filename) : this(file, filename, null) { }
            public FileParameter(byte[] file, string filename, string contenttype)
            {
                File = file;
                FileName = filename;
                ContentType = contenttype;
            }
        }
    }
}
