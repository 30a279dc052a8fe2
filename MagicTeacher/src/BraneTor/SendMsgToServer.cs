/*
 * Performs one HTTP POST per instance on a new background thread and returns the reply text to an
 * IClientPost. The constructor stores the URL, body, content type, receiver and optional error
 * callback, then starts the thread. HttpPost sends the body, reads the whole reply, and then calls
 * the receiver, if one was given, even after a failure, in which case it passes an empty string.
 * Errors are logged and either shown to the user or passed to the error callback.
 */
using System.Threading;
using System.Net;
using System.IO;

namespace BraneTor
{
    #region SendMsgToServer
    class SendMsgToServer
    {
        HttpPostType m_HttpPostType;
        string m_Url;
        string m_Msg;
        string m_Result;
        IClientPost m_IClientPost;
        HttpPostError m_HttpPostError;
        ServerReturnResult m_ServerReturnResult;
        public SendMsgToServer(string sUrl, string sMsg, IClientPost oPostResult, ServerReturnResult oServerReturnResult)
            : this(sUrl, sMsg, HttpPostType.JSON, oPostResult)
        {
            this.m_ServerReturnResult = oServerReturnResult;
        }
        public SendMsgToServer(string sUrl, string sMsg, HttpPostType oHttpPostType, IClientPost oPostResult, HttpPostError oHttpPostError = null)
        {
            m_Url = sUrl;
            m_Msg = sMsg;
            m_HttpPostType = oHttpPostType;
            m_IClientPost = oPostResult;
            m_HttpPostError = oHttpPostError;

            // The caller does not wait; the callbacks run on this thread, not on the thread that
            // created the object.
            Thread thread = new Thread(HttpPost);
            thread.IsBackground = true;
            thread.Start();
        }

        void HttpPost()
        {
            m_Result = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_Url);
                //添加超时时间
                request.Timeout = 10000;
                request.Method = "POST";
                if (m_HttpPostType == HttpPostType.TEXT)
                    request.ContentType = "application/x-www-form-urlencoded;charset=gb2312";
                if (m_HttpPostType == HttpPostType.JSON)
                    request.ContentType = "application/json";
                // The length is the UTF-8 byte count, which matches what the StreamWriter below
                // writes with its default UTF-8 encoding.
                request.ContentLength = System.Text.Encoding.UTF8.GetByteCount(m_Msg);
                using (Stream requestStream = request.GetRequestStream())
                {
                    using (StreamWriter writer = new StreamWriter(requestStream))
                    {
                        writer.Write(m_Msg);
                    }
                }

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(responseStream))
                    {
                        m_Result = reader.ReadToEnd();
                        if (m_ServerReturnResult != null)
                        {
                            m_ServerReturnResult.value = m_Result;
                        }
                    }
                }
            }
            catch (System.Exception oE)
            {
                ConnectServerError(oE.Message);
            }
            // Runs after both success and failure, so receivers must handle an empty string.
            if (m_IClientPost != null)
                m_IClientPost.ClientPostResult(m_Result);
        }

        void ConnectServerError(string sMsg)
        {
            LogHelper.Log(sMsg);
            // The user sees a prompt only when a network connection is reported and no error
            // callback was given; when a callback is given, it gets the message instead.
            if (CheckInternet.NetworkIsConnected(true) && m_HttpPostError==null)
                PromptingUser.Instance.ShowImageLine("服务器连接错误，请稍后重试", 3);
            if (m_HttpPostError!=null)
                m_HttpPostError(sMsg);
        }
    }
    #endregion
}
