/*
 * Runs a loopback TCP server on a randomly chosen free port between 8100 and 8998 and exchanges
 * ASCII text with the clients that connect to it. The lazily created singleton binds and starts
 * listening in its constructor, then one background thread accepts clients, greets each with "Win"
 * and starts a receive thread for it, while a second background thread broadcasts "heart" every
 * five seconds. Received text reaches OnCoursewarePlayerMsg subscribers only when it matches a few
 * keywords. The client list, the receive buffer and the isConnect flag are shared by all these
 * threads, and SendMessage broadcasts only while isConnect is true.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Collections.Generic;

using System.Text;

namespace BraneTor
{
    internal class DirecterServer
    {
        //单例模式
        private static DirecterServer s_Instance = null;
        /// <summary>
        /// The first access constructs the instance, which immediately picks a port, binds the
        /// socket and starts the listener and heartbeat threads.
        /// </summary>
        public static DirecterServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new DirecterServer();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// Stays null when binding fails, and in that case no listener or heartbeat thread is
        /// started.
        /// </summary>
        private static Socket serverSocket;
        /// <summary>
        /// Chosen once in StartServer; DirectorToCoursewarePlayer sends it as a string under the
        /// "curProt" key of its JSON message.
        /// </summary>
        public int curPort { get; private set; }
        /// <summary>
        /// Set true each time a client is accepted and false when any client disconnects or a
        /// receive fails; SendMessage checks it before broadcasting.
        /// </summary>
        public bool isConnect { get; private set; }
        //客户端Socket列表
        private List<Socket> m_ClientSocketList;
        //客户端接受消息Buffer
        private byte[] m_Result = new byte[1024];
        /// <summary>
        /// Holds only the most recently started receive thread; earlier ones are no longer
        /// referenced here.
        /// </summary>
        private Thread m_ReceiveThread;//负责接受客户端消息的线程

        private Thread myThread;//监听客户端连接请求的线程

        //定义委托名称
        public delegate void CoursewarePlayerMsg(string sMsg);
        //定义委托事件
        public event CoursewarePlayerMsg OnCoursewarePlayerMsg;
        /// <summary>
        /// The client list must exist before StartServer runs, because the accept thread begins
        /// adding sockets to it straight away.
        /// </summary>
        private DirecterServer()
        {
            m_ClientSocketList = new List<Socket>();
            StartServer();
        }

        /// <summary>启动服务器监听</summary>
        private void StartServer()
        {
            Random random = new Random();
            do
            {
                // Random.Next excludes its upper bound, so candidates run from 8100 to 8998, and
                // drawing repeats until no active TCP listener uses the port; if Bind still fails,
                // the catch below nulls the socket.
                curPort = random.Next(8100, 8999);
            }
            while (IsPortOccuped(curPort));
           
            IPAddress ipaddress = System.Net.IPAddress.Parse("127.0.0.1");
            try
            {
                serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                IPEndPoint localEndPoint = new IPEndPoint(ipaddress, curPort);
                serverSocket.Bind(localEndPoint);
                // Up to 10 pending connections can wait in the queue before Accept takes them.
                serverSocket.Listen(10);
                LogHelper.Log("启动监听{0}成功" + serverSocket.LocalEndPoint.ToString());
            }
            catch (Exception er)
            {
                LogHelper.Log(er.Message);
                serverSocket = null;
            }

            if (serverSocket == null)
            {
                // The user sees a three-second notice, and the method returns without starting any
                // threads.
                PromptingUser.Instance.ShowImageLine("套接字被占用，播放器启动失败",3.0f);
                return;
            }
            myThread = new Thread(ListenClientConnect);
            myThread.IsBackground = true;
            myThread.Start();
            // The heartbeat thread is a background thread as well, so neither loop keeps the
            // process alive on exit.
            Thread myThread2 = new Thread(SendHeart);
            myThread2.IsBackground = true;
            myThread2.Start();

        }

        //等待客户端的连接 并且创建与之通信用的Socket
        private void ListenClientConnect()
        {
            while (true)
            {
                // Accept blocks until a client connects, so each loop pass handles exactly one new
                // client.
                Socket clientSocket = serverSocket.Accept();
                //把连接对象添加到列表里
                m_ClientSocketList.Add(clientSocket);
                // Every new client gets the ASCII greeting "Win" before anything is received from
                // it.
                clientSocket.Send(System.Text.Encoding.ASCII.GetBytes("Win"));
                //每次有一个客户端连接进来就启动一个线程用来接受这个客户端发送的消息
                m_ReceiveThread = new Thread(ReceiveMessage);
                m_ReceiveThread.Start(clientSocket);
                isConnect = true;

            }
        }

        private void DoAsyncCallback(IAsyncResult ar)
        {

        }
        ///发送消息给客户端
        /// <param name="ms"></param>
        private void AllSendMs(string ms)
        {
            // A client whose send throws is removed and i is decremented so the socket that shifts
            // into its slot is not skipped; with [A,B,C] and B failing at i=1, the next pass sends
            // to C at index 1.
            for (int i = 0; i < m_ClientSocketList.Count; i++)
            {
                try
                {
                    byte[] sThebytes = System.Text.Encoding.ASCII.GetBytes(ms);

                    m_ClientSocketList[i].Send(sThebytes, 0, sThebytes.Length, SocketFlags.None);
                    m_ClientSocketList[i].SendBufferSize = sThebytes.Length;// 以字节为单位的发送缓冲大小  
                    LogHelper.Log("fasong:" + ms);
                }
                catch (Exception ex)//移除有异常的客户端Socket
                {
                    m_ClientSocketList.RemoveAt(i);
                    i--;
                    LogHelper.Log(ex.Message + "Error");
                }
            }
        }

        ///向客户端发送消息 接口
        /// <param name="sMsg"></param>
        public void SendMessage(string sMsg)
        {
            // Messages are dropped without notice while no client is marked connected.
            if (isConnect)
            {
                AllSendMs(sMsg);
            }
        }
        //接受客户端发送过来的消息
        private void ReceiveMessage(object clientSocket)
        {
            Socket myClientSocket = (Socket)clientSocket;
            try
            {
                while (true)
                {
                    // Receive blocks until data arrives and returns the byte count, with 0 when
                    // the peer has closed.
                    int receiveNumber = myClientSocket.Receive(m_Result);
                    LogHelper.Log("收到消息了");
                    // A zero-byte read means the peer closed. The code also treats a socket that
                    // polls readable within 100 microseconds with no data available as disconnected.
                    if (receiveNumber == 0 || (myClientSocket.Poll(100, SelectMode.SelectRead) && myClientSocket.Available == 0))
                    {
                        string str = "客户端：" + myClientSocket.RemoteEndPoint + "断开了连接！";

                        LogHelper.Log(str);
                        // One client disconnecting clears isConnect for all of them, and
                        // subscribers are told through a synthesized "Close" message.
                        isConnect = false;
                        ReadReceiveMsg("Close");
                        m_ClientSocketList.Remove(myClientSocket);

                        return;
                    }
                    else
                    {
                        // Only the bytes actually received are decoded, so leftover data from
                        // earlier reads in the shared buffer is ignored.
                        ReadReceiveMsg(Encoding.ASCII.GetString(m_Result, 0, receiveNumber));
                    }
                }
            }
            catch (Exception ex)
            {
                // After a receive error the socket is shut down and closed but stays in the list
                // until a later broadcast send on it throws and AllSendMs removes it.
                isConnect = false;
                LogHelper.LogError(ex.Message);
                try
                {
                    if (myClientSocket != null)
                    {
                        myClientSocket.Shutdown(SocketShutdown.Both);
                        myClientSocket.Close();
                    }
                }
                catch (Exception exx)
                {
                    LogHelper.LogError(exx.Message);
                }
            }
        }

        /// 处理接受到的消息
        /// <param name="sMsg"></param>
        private void ReadReceiveMsg(string sMsg)
        {
            LogHelper.Log(sMsg);
            // Only the exact text "UnityMin" or "Close", or text containing "Collection" or
            // "ToolInvoke", is passed on; anything else is just logged, and handlers run on the
            // receive thread.
            if (sMsg.Equals("UnityMin") || sMsg.Contains("Collection") || sMsg.Equals("Close") || sMsg.Contains("ToolInvoke"))
            {
                if (OnCoursewarePlayerMsg != null)
                    OnCoursewarePlayerMsg(sMsg);
            }
        }
        internal void Close()
        {
            // "closeSocket" reaches the clients only while isConnect is still true, and it is sent
            // before any socket is closed.
            SendMessage("closeSocket");
            // Client sockets are closed before the listener; any exception stops the rest of this
            // sequence and is only logged.
            try
            {
                if (serverSocket != null)
                {
                    for (int i = 0; i < m_ClientSocketList.Count; i++)
                    {
                        m_ClientSocketList[i].Close();
                    }
                    serverSocket.Shutdown(SocketShutdown.Both);
                    serverSocket.Close();
                }
                if (myThread != null || m_ReceiveThread != null)
                {
                    myThread.Interrupt();
                    myThread.Abort();
                    m_ReceiveThread.Interrupt();
                    m_ReceiveThread.Abort();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex.Message);
            }
        }
        private void SendHeart()
        {
            while (true)
            {
                // Every 5000 ms the text "heart" is sent, subject to the same isConnect check as
                // any other message.
                Thread.Sleep(5000);
                SendMessage("heart");
            }
        }

        /// <summary>
        /// 判断端口是否被占用
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        private bool IsPortOccuped(int port)
        {
            bool result = false;

            try
            {
                // Only active TCP listeners on this machine are checked, and if the query throws,
                // the port is reported as free.
                System.Net.NetworkInformation.IPGlobalProperties iproperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();

                System.Net.IPEndPoint[] ipEndPoints = iproperties.GetActiveTcpListeners();

                foreach (System.Net.IPEndPoint ipEndPoint in ipEndPoints)
                {
                    if (ipEndPoint.Port == port)
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch(Exception er)
            {
                LogHelper.Log(er.Message);
            }
            return result;
        }
    }
}
