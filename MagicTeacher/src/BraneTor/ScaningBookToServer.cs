/*
 * Sends a scanned image to the server as a multipart form POST on a background thread, then turns
 * the reply's id into a book name and page string. It looks these up in BookMessage and opens
 * courseware through the ScanningBook. A reply of -1 or an empty reply counts as a miss: misses
 * one to four schedule another scan after the WaitSecondHelper wait, and the fifth shows no
 * courseware and stops. When the book is known but the page has no local courseware, it posts a
 * referral request through ClientToServer, and the answer comes back in ClientPostResult.
 * m_LostSum, m_Stop and m_Thread are shared by the upload thread, the timer callback and Stop.
 */
using System;
using System.Net;
using System.Collections.Generic;
using MagicTeacher;
using LitJson;
using System.Text;
using System.IO;

namespace BraneTor
{
    internal class ScaningBookToServer : IClientPost
    {
        public ScaningBookToServer(ScanningBook oScanningBook)
        {
            m_WaitSecondHelper = new WaitSecondHelper(null);
            m_ScanningBook = oScanningBook;
        }

        /// <summary>
        /// The image is kept in m_Image for ThreadUp to read, so a second call made before the new
        /// thread reads it replaces the bytes. The thread is a background thread, so it does not
        /// keep the process alive.
        /// </summary>
        public void UploadImage(byte[] arrImage)
        {
            this.m_Image = arrImage;
            m_Thread = new System.Threading.Thread(ThreadUp);
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        private void ThreadUp()
        {
            // SendImage gives an empty string when the POST fails, and that falls into the miss
            // branch below.
            string sResult = this.SendImage(m_Image);
            if (!string.IsNullOrEmpty(sResult))
            {
                JsonData jd = JsonMapper.ToObject(sResult);
                ReadJson(jd);
            }
            else if (LostSum())
            {
                m_WaitSecondHelper.StartWaitTimer(2, WaitTimeEnd);
            }
        }

        /// <summary>
        /// Counts one miss and returns whether to keep retrying. Misses 1 to 4 return true. The
        /// fifth makes m_LostSum 5, shows no courseware and calls Stop, which resets the count to
        /// 0, and then returns false.
        /// </summary>
        bool LostSum()
        {
            bool isCirle = true;
            m_LostSum++;
            LogHelper.Log("dsfaf:" + m_LostSum);
            if (m_LostSum >= 5)
            {
                m_ScanningBook.ShowNoCourseware();
                isCirle = false;
                Stop();
            }
            return isCirle;
        }

        public void Stop()
        {
            // Clearing the count lets a later run get five fresh tries. Setting m_Stop makes any
            // pending WaitTimeEnd return without rescanning.
            m_LostSum = 0;
            m_Stop = true;

            if (m_Thread != null)
            {
                m_Thread.Abort();
            }
        }

        /// <summary>
        /// Begins a scan cycle: after the wait, WaitTimeEnd asks the ScanningBook to scan, and the
        /// resulting image is expected back through UploadImage.
        /// </summary>
        public void StartUpload()
        {
            StartThread();
        }
        private void StartThread()
        {
            m_WaitSecondHelper.StartWaitTimer(2, WaitTimeEnd);
        }

        private void WaitTimeEnd()
        {
            // m_Stop is private and only Stop sets it to true, so once Stop has run, every later
            // timer callback on this instance returns here.
            if (m_Stop)
            {
                return;
            }
            m_Stop = false;
            m_ScanningBook.StartScan();
        }

        void ReadJson(JsonData jd)
        {
            LogHelper.Log(jd["id"].ToString());

            string id = jd["id"].ToString();
            // An id of "-1" means the image was not matched. It is handled like an empty reply:
            // the miss is counted and, while retries remain, the wait is restarted.
            if (jd["id"].ToString().Equals("-1"))
            {
                if (LostSum())
                {
                    m_WaitSecondHelper.StartWaitTimer(2, WaitTimeEnd);
                }
                return;
            }

            // A matched id is read by position: character 2 is the book type digit, character 3
            // the book code, and everything from index 4 is the page string. For example "0x21015"
            // gives type 2, code "1" and pages "015". Ids that are neither "-1" nor contain "0x"
            // do nothing, with no retry and no stop.
            if (jd["id"].ToString().Contains("0x"))
            {
                // A match clears the miss count, so the five-miss limit counts only consecutive
                // failures.
                m_LostSum = 0;
                string sPages = id.Remove(0, 4);
                string sBookCode = id[3].ToString();
                int sBookType = int.Parse(id[2].ToString());
                string sTempBookName = "torravio-sx-"+sBookType+"-"+sBookCode;
                GetCoursewareMsg(sTempBookName, sPages);
            }
        }
        /// <summary>
        ///  根据 图像得信息 出现相应 得课件信息
        /// </summary>
        /// <param name="sBookName"></param>
        /// <param name="sPages"></param>
        void GetCoursewareMsg(string sBookName, string sPages)
        {
            LogHelper.Log(sBookName + "--" + sPages);
            BookInfo oBookInfo = BookMessage.Instance.GetBookInfo(sBookName);
             // An unknown book shows no courseware and returns before Stop, leaving m_Stop
             // unchanged.
             if (oBookInfo == null)
             {
                 LogHelper.Log("meiy zhebenshu" );
                 m_ScanningBook.ShowNoCourseware();
                 return;
             }
          List<CoursewareBean> listCoursewareInfo = oBookInfo.GetCoureswareInfos(sPages);
            // A null or empty page list falls back to asking the server for related courseware. In
            // both branches Stop then ends the scan loop, and the referral answer arrives later
            // through ClientPostResult.
            if (listCoursewareInfo == null || listCoursewareInfo.Count == 0)
            {
                LogHelper.Log("zheli" );
                RequestReferralCourseware(sBookName, sPages);
            }
            else
            {
                m_ScanningBook.CreatCourseware(1, oBookInfo, listCoursewareInfo);
            }
            Stop();
            return;
        }

        private void RequestReferralCourseware(string sBookName, string sPages)
        {
            JsonData jd = new JsonData();
            jd["type"] = "scan";
            jd["data"] = new JsonData();
            jd["data"]["bookCode"] = sBookName;
            jd["data"]["page"] = sPages;
            // The body is a single form field,
            // scan={"type":"scan","data":{"bookCode":...,"page":...}}.
            string sMsg = "scan=" + jd.ToJson();
            SendRePost(sMsg);
        }

        void SendRePost(string sMsg)
        {
            // Passing this as the IClientPost routes the server's answer to ClientPostResult.
            ClientToServer.Instance.SendMsgOld(ChangeToServerUrl.GetUrlForScanning(), sMsg, this, null);
        }

        public void ClientPostResult(string sRes)
        {

            // An empty answer is ignored, and no no-courseware prompt is shown.
            if (!string.IsNullOrEmpty(sRes))
            {
                ReadRequestRes(sRes);
            }
        }

        void ReadRequestRes(string sMsg)
        {
            JsonData jd = null;
            try
            {
                jd = JsonMapper.ToObject(sMsg);
            }
            catch (Exception)
            {
                jd = null;
            }

            // Text that cannot be parsed as JSON shows no courseware instead of throwing.
            if (jd == null)
            {
                m_ScanningBook.ShowNoCourseware();
                return;
            }
            // For a scanRes answer, each entry in data.result is a courseware id whose first three
            // characters are the book code. _sBookName is overwritten on each pass, so the last
            // entry decides the name; for example "123045" gives the prefix plus "123". With zero
            // entries the name stays "" and the array is empty.
            if (jd["type"].ToString().Equals("scanRes"))
            {
                int larg = jd["data"]["result"].Count;
                string[] _sCoursewares = new string[larg];
                string _sBookName = "";

                for (int i = 0; i < larg; i++)
                {
                    string str = jd["data"]["result"][i].ToString();
                    _sBookName="torravio-sx-"+ str.Substring(0, 3);
                    _sCoursewares[i] = str;
                }
                m_ScanningBook.CreatCourseware2(_sBookName, _sCoursewares);
                return;
            }
            // Any other answer type shows no courseware.
            m_ScanningBook.ShowNoCourseware();
        }

        /// <summary>
        /// Builds the form op=search, aid=1, filetype=zip, with the image under imgpath. It returns
        /// the whole response body, or an empty string when PostForm returned null.
        /// </summary>
        private string SendImage(byte[] arrImage)
        {
            string sUrl = ChangeToServerUrl.GetUrlForUploadTexData();
            string sResult = string.Empty;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("op", "search");
            parameters.Add("aid", 1);
            parameters.Add("filetype", "zip");
            // No file name or content type is given, so the part header uses the key "imgpath" as
            // its filename and application/octet-stream as its type.
            FileParameter oFileParameter = new FileParameter(arrImage);
            parameters.Add("imgpath", oFileParameter);
            string sPostUrl = sUrl;
            string sUserAgent = "Someone";
            HttpWebResponse webResponse = MultipartFormDataPost(sPostUrl, sUserAgent, parameters);

            if (webResponse != null)
            {
                StreamReader oStreamReader = new StreamReader(webResponse.GetResponseStream());
                sResult = oStreamReader.ReadToEnd();
                webResponse.Close();
            }
            return sResult;

        }

        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="postUrl"></param>
        /// <param name="userAgent"></param>
        /// <param name="postParameters"></param>
        /// <returns></returns>
        private HttpWebResponse MultipartFormDataPost(string postUrl, string userAgent, Dictionary<string, object> postParameters)
        {
            // The boundary is ten dashes plus a GUID in N format (32 hex digits, no hyphens),
            // which makes it unlikely to appear in the image bytes. Delimiter lines in the body
            // add two more leading dashes.
            string formDataBoundary = String.Format("----------{0:N}", Guid.NewGuid());
            string contentType = "multipart/form-data; boundary=" + formDataBoundary;
            byte[] formData = GetMultipartFormData(postParameters, formDataBoundary);

            return PostForm(postUrl, userAgent, contentType, formData);
        }

        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="postUrl"></param>
        /// <param name="userAgent"></param>
        /// <param name="contentType"></param>
        /// <param name="formData"></param>
        /// <returns></returns>
        private HttpWebResponse PostForm(string postUrl, string userAgent, string contentType, byte[] formData)
        {
            try
            {

                HttpWebRequest request = WebRequest.Create(postUrl) as HttpWebRequest;

                if (request == null)
                {
                    // WebRequest.Create returns a non-HTTP request for other URL schemes. This
                    // throw is caught below, so the caller gets null.
                    throw new NullReferenceException("request is not a http request");
                }
                // Set up the request properties.
                request.Method = "POST";
                request.ContentType = contentType;
                request.UserAgent = userAgent;
                // A new, empty cookie container is used for each upload, so no cookies carry over
                // between uploads.
                request.CookieContainer = new CookieContainer();
                // ContentLength has to be set before GetRequestStream is called, because the body
                // length is fixed once the stream is opened.
                request.ContentLength = formData.Length;

                // Send the form data to the request.
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(formData, 0, formData.Length);
                    requestStream.Close();
                }
                // GetResponse throws WebException for error status codes, so those also end in the
                // catch below and return null.
                return request.GetResponse() as HttpWebResponse;
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex.Message);
                return null;
            }
        }

        /// <summary>
        ///  上传
        /// </summary>
        /// <param name="postParameters"></param>
        /// <param name="boundary"></param>
        /// <returns></returns>
        private byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary)
        {
            Stream formDataStream = new System.IO.MemoryStream();
            bool needsCLRF = false;

            // Parts are written in the dictionary's enumeration order. Each part opens with "--"
            // plus the boundary, and a CRLF goes only between parts.
            foreach (var param in postParameters)
            {
                // Add a CRLF to allow multiple parameters to be added.
                // Skip it on the first parameter, add it to subsequent parameters.
                if (needsCLRF)
                    formDataStream.Write(encoding.GetBytes("\r\n"), 0, encoding.GetByteCount("\r\n"));

                needsCLRF = true;

                // A file part gets its own header with filename and content type, followed by the
                // raw bytes written unchanged.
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
                    // Other values are turned into text by string.Format, so the int 1 for aid is
                    // sent as "1".
                    string postData = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                        boundary,
                        param.Key,
                        param.Value);
                    formDataStream.Write(encoding.GetBytes(postData), 0, encoding.GetByteCount(postData));
                }
            }

            // Add the end of the request.  Start with a newline
            string footer = "\r\n--" + boundary + "--\r\n";
            // The closing delimiter "--boundary--" marks the end of the body for the server.
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

            // Dump the Stream into a byte[]
            formDataStream.Position = 0;
            byte[] formData = new byte[formDataStream.Length];
            formDataStream.Read(formData, 0, formData.Length);
            formDataStream.Close();

            return formData;
        }

        private WaitSecondHelper m_WaitSecondHelper;
        private ScanningBook m_ScanningBook;
        private byte[] m_Image;
        /// <summary>
        /// UTF-8 is used for every header and text field.
        /// </summary>
        private readonly Encoding encoding = Encoding.UTF8;
        /// <summary>
        /// Counts consecutive misses since the last match or Stop. LostSum compares it against 5.
        /// </summary>
        private int m_LostSum = 0;
        private bool m_Stop = false;
        private System.Threading.Thread m_Thread;
        /// <summary>
        /// Carries the file bytes plus an optional file name and content type. GetMultipartFormData
        /// replaces a null name with the field key and a null type with application/octet-stream.
        /// </summary>
        public class FileParameter
        {
            public byte[] File { get; set; }

            public string FileName { get; set; }

            public string ContentType { get; set; }

            public FileParameter(byte[] file) : this(file, null)
            {
            }

            public FileParameter(byte[] file, string filename) : this(file, filename, null)
            {
            }

            public FileParameter(byte[] file, string filename, string contenttype)
            {
                File = file;
                FileName = filename;
                ContentType = contenttype;
            }
        }
    }
}
