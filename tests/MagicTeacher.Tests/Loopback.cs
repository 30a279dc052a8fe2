/*
 * Serves HTTP on loopback for a single test. One background thread takes requests one at a time.
 * Each request's path with query and its body are queued in Requests before the reply function
 * runs, so a test can see a request even while its reply is held back. Next takes requests in the
 * order they arrived. Dispose closes the listener, which makes the waiting GetContext throw and
 * ends the thread.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MagicTeacher.Tests
{
    /// <summary>
    /// A content server on 127.0.0.1 for one test: answers each request with reply(path, body), a null reply as 404, a path holding /chunked/ without a length, and keeps the requests.
    /// </summary>
    public sealed class Loopback : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        /// <summary>
        /// Called on the serving thread for each request. While it blocks, no other request is
        /// served.
        /// </summary>
        private readonly Func<string, string, string> m_Reply;

        /// <summary>
        /// Filled by Serve and drained by Next or by a direct TryTake. It has no size limit.
        /// </summary>
        public BlockingCollection<Tuple<string, string>> Requests { get; } = new BlockingCollection<Tuple<string, string>>();

        /// <summary>
        /// The base address, ending in "/".
        /// </summary>
        public string Url { get; }

        public Loopback(Func<string, string, string> reply)
        {
            m_Reply = reply;
            // Port 0 lets the system pick a free port. The listener is stopped at once so
            // HttpListener can bind that port.
            TcpListener oPort = new TcpListener(IPAddress.Loopback, 0);
            oPort.Start();
            int nPort = ((IPEndPoint)oPort.LocalEndpoint).Port;
            oPort.Stop();
            Url = "http://127.0.0.1:" + nPort + "/";
            m_Listener.Prefixes.Add(Url);
            m_Listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext oContext;
                // Closing the listener makes GetContext throw, and that ends the thread.
                try { oContext = m_Listener.GetContext(); }
                catch (Exception) { return; }
                string sBody = new StreamReader(oContext.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string sPath = oContext.Request.Url.PathAndQuery;
                // Recorded before the reply function runs, so a reply that blocks does not hide
                // the request.
                Requests.Add(Tuple.Create(sPath, sBody));
                string sReply = m_Reply(sPath, sBody);
                // A null reply becomes a 404 with an empty body.
                oContext.Response.StatusCode = sReply == null ? 404 : 200;
                byte[] oReply = Encoding.UTF8.GetBytes(sReply ?? "");
                oContext.Response.ContentType = "application/json";
                // Paths under /chunked/ use chunked encoding with no Content-Length; all others
                // send the exact length.
                if (sPath.Contains("/chunked/"))
                    oContext.Response.SendChunked = true;
                else
                    oContext.Response.ContentLength64 = oReply.Length;
                oContext.Response.OutputStream.Write(oReply, 0, oReply.Length);
                oContext.Response.Close();
            }
        }

        /// <summary>
        /// The next request the server got, waiting up to ten seconds.
        /// </summary>
        public Tuple<string, string> Next()
        {
            Tuple<string, string> oRequest;
            // Waits up to 10,000 ms and throws if nothing arrives, rather than returning null.
            if (!Requests.TryTake(out oRequest, 10000))
                throw new TimeoutException("no request reached the loopback server");
            return oRequest;
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}
