/*
 * Starts, messages, hides and stops a separate player process that connects back through
 * DirecterServer. SendMsgToUnity stores the courseware and the combined flag and then either sends
 * the JSON built by CreatMsg over the existing connection or, when no client is connected, kills
 * the first running process with the player's name, writes the same JSON to a cmsg.n file in the
 * courseware cache directory and starts the executable from the Unity folder beside the
 * application. The executable and process name both depend on ChangeToServerUrl.PublisherType.
 * Creating the singleton subscribes to DirecterServer and so also starts that server; the other
 * methods send fixed command strings, kill the player or capture part of the screen.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Drawing;


using LitJson;
using System.Net.Sockets;
using MagicTeacher.Src.Utils.UIHelper;

namespace BraneTor
{
    internal class DirectorToCoursewarePlayer
    {
        Process m_MGPCPlayer;
        CoursewareBean m_CurCoursewareBean;
        bool m_IsCombined;
        /// <summary>
        /// Process name without ".exe", used both for the launch path and for finding the running
        /// player; any PublisherType other than the four listed yields an empty string.
        /// </summary>
        string playerName
        {
            get
            {
                string _playerName = "";
                switch (ChangeToServerUrl.PublisherType)
                {
                    case PublisherTypeEnum.TORRAVIO:
                        _playerName = "mgpcplayer";
                        break;
                    case PublisherTypeEnum.PEP:
                        _playerName = "mgpcplayerPEP";
                        break;
                    case PublisherTypeEnum.AldaDexTORRAVIO:
                        _playerName = "mgpcplayerCE";
                        break;
                    case PublisherTypeEnum.AldaDexPEP:
                        _playerName = "mgpcplayerPEPCE";
                        break;
                }
                return _playerName;
            }
        }

        #region GetSetMethod
        static DirectorToCoursewarePlayer s_Instance;
        public static DirectorToCoursewarePlayer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new DirectorToCoursewarePlayer();
                }
                return s_Instance;
            }
        }
        #endregion
        /// <summary>
        /// Subscribing here is what first touches DirecterServer.Instance, so creating this
        /// singleton also starts the listening server.
        /// </summary>
        DirectorToCoursewarePlayer()
        {
            DirecterServer.Instance.OnCoursewarePlayerMsg += Instance_OnCoursewarePlayerMsg;
        }
        #region About Open

        public void HideCoursewarePlayer()
        {
            if (m_MGPCPlayer != null && !m_MGPCPlayer.HasExited)
            {
                // The player's main window handle is passed to WindowHelper as an int, and only
                // while the process is still running.
                WindowHelper.HideProgram((int)m_MGPCPlayer.MainWindowHandle);
            }
        }

        /// <summary>
        /// Runs on a DirecterServer receive thread, not on the UI thread.
        /// </summary>
        private void Instance_OnCoursewarePlayerMsg(string sMsg)
        {
            if (sMsg.Equals("UnityMin"))
            {
                if(m_IsCombined)
                {
                }
            }
        }
        private void StartMGPC()
        {
             Process  _Process = Process.GetCurrentProcess();
            string sApplicationPath = Process.GetCurrentProcess().MainModule.FileName;
            // The executable is expected at playerName + ".exe" inside a Unity subfolder of the
            // running application's directory.
            string _strApplicationPath = FileHelper.GetDirectoryName(sApplicationPath) + @"\Unity\" + playerName + ".exe";
            m_MGPCPlayer = Get();
            if (m_MGPCPlayer != null)
            {
                if (!m_MGPCPlayer.HasExited)
                {
                    m_MGPCPlayer.Kill();
                }
                m_MGPCPlayer = null;
                // This waits on the current process rather than the killed player, so it acts as a
                // pause of up to 100 ms before relaunching.
                _Process.WaitForExit(100);
            }
            // With no client connected, the first message goes to disk instead of the socket; it
            // is written even when the executable is missing, and CreatMsg gives null when no
            // courseware is set.
            SaveFirstMsg();
            if (FileHelper.FileExists(_strApplicationPath))
            {
                // The block above always leaves m_MGPCPlayer null at this point, so a new Process
                // object is configured and started.
                if (m_MGPCPlayer == null)
                {
                    m_MGPCPlayer = new Process();
                    m_MGPCPlayer.StartInfo.FileName = _strApplicationPath;
                    //Unity4.2不支持Net4.0之前的版本，在此处会报错。C35[故不然unity调用参考UnityHelper类]
                    m_MGPCPlayer.StartInfo.UseShellExecute = false;
                    DoRunPlayerSafely();
                }
                else if (m_MGPCPlayer.HasExited)
                {
                    DoRunPlayerSafely();
                }
                m_MGPCPlayer.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            }
        }

        /// <summary>
        /// When starting fails, the user is told to check Windows permissions and the error is
        /// logged, while the unstarted Process object stays assigned.
        /// </summary>
        private void DoRunPlayerSafely()
        {
            try
            {
                if (m_MGPCPlayer != null)
                {
                    m_MGPCPlayer.Start();
                }
            }
            catch (Exception ex)
            {
                PromptingUser.Instance.ShowImageLine("播放器错误，请检查Windows用户权限", 3.0f);
                LogHelper.Log(ex.Message);
            }
        }

        #endregion


        #region ScreenSnapshot
        /// <summary>
        /// 截取屏幕指定区域并保存为背景图
        /// </summary>
        /// <returns></returns>
        public Bitmap GetScreenSnapshot(System.Drawing.Rectangle rc)
        {
            try
            {
                // The bitmap takes rc's size, and the screen pixels at rc's top-left corner are
                // copied to its origin.
                Bitmap bmp = new Bitmap(rc.Width, rc.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.CopyFromScreen(rc.X, rc.Y, 0, 0, rc.Size, CopyPixelOperation.SourceCopy);
                }
                // The capture is saved as CombinedBackground.jpg under persistentDataPath; any
                // failure, including the save, makes the method return null.
                bmp.Save(EnvironmentPath.persistentDataPath + @"\CombinedBackground.jpg");
                return bmp;
            }
            catch (Exception)
            {
            }
            return null;
        }
        #endregion

        #region SendSocketMsg

        private void SaveFirstMsg()
        {
            string sTempCoursePath = CoursewareCache.GetCoursewareCacheDirectory();
            // The file name is appended with no separator, so this relies on the cache directory
            // string already ending with one.
            string sPath = sTempCoursePath + @"cmsg.n";
            LogHelper.Log(sPath);
            FileHelper.WriteText(sPath, CreatMsg());
        }

        /// <summary>
        /// Both realID and sceneName carry the bean's sceneName, isCombined is the text "True" or
        /// "False", and curProt holds the server's listening port as a string.
        /// </summary>
        private string CreatMsg()
        {
            if (m_CurCoursewareBean == null) { return null; }
            JsonData _Data = new JsonData();
            _Data["type"] = "unity";
            _Data["realID"] = m_CurCoursewareBean.sceneName;
            _Data["sceneName"] = m_CurCoursewareBean.sceneName;
            _Data["cName"] = m_CurCoursewareBean.name;
            _Data["sWidth"] = GetScreenWidth();
            _Data["url"] = m_CurCoursewareBean.url;
            _Data["isCombined"] = m_IsCombined.ToString();
            _Data["isCollected"] = PlayCourseware.Instance.GetIsCollection();
            _Data["curProt"] = DirecterServer.Instance.curPort.ToString();
            return _Data.ToJson();
        }
        int m_ScreenWidth;
        /// <summary>
        /// The primary screen width in WPF device-independent units is truncated and cached, with 0
        /// meaning not read yet; for example 1536.0 becomes 1536.
        /// </summary>
        private int GetScreenWidth()
        {
            if (m_ScreenWidth == 0)
            {
                double d = SystemParameters.PrimaryScreenWidth;
                m_ScreenWidth = (int)d;
            }
            return m_ScreenWidth;
        }
        /// <summary>
        /// The bean and the flag are stored first, because both the socket message and the file
        /// written by StartMGPC are built from these fields.
        /// </summary>
        public void SendMsgToUnity(CoursewareBean oCoursewareBean, bool bIsCombined = false)
        {
            m_CurCoursewareBean = oCoursewareBean;
            m_IsCombined = bIsCombined;
            if (DirecterServer.Instance.isConnect == false)
            {
                StartMGPC();
            }
            else
            {
                DirecterServer.Instance.SendMessage(CreatMsg());
            }
        }
        public void CoursewareCollection(string sCousrewareID)
        {
        }
        /// <summary>
        /// These commands are plain strings that DirecterServer drops while no client is connected.
        /// </summary>
        public void CloseUnity()
        {
            DirecterServer.Instance.SendMessage("closeSocket");
        }
        public void UnityToMin()
        {
            DirecterServer.Instance.SendMessage("unityToMin");
        }
        public void UnityToMax()
        {
            DirecterServer.Instance.SendMessage("unityToMax");
        }
        /// <summary>
        /// With no client connected, the Process object already held is killed and any error is
        /// swallowed; otherwise the player is found by name and killed. "closeSocket" is not sent
        /// on either path.
        /// </summary>
        public void Close()
        {
            if (DirecterServer.Instance.isConnect == false)
            {
                if (m_MGPCPlayer != null)
                {
                    try
                    {
                        m_MGPCPlayer.Kill();
                        LogHelper.Log("mgpcplayer.Kill");
                    }
                    catch { }
                }
                return;
            }

            m_MGPCPlayer = Get();
            if (m_MGPCPlayer != null)
            {
                if (!m_MGPCPlayer.HasExited)
                {
                    m_MGPCPlayer.Kill();
                }
                m_MGPCPlayer = null;
            }
        }

        private bool IsRun()
        {
            return Get() != null;
        }

        /// <summary>
        /// Returns the first process whose name equals playerName, or null when none is running.
        /// </summary>
        private Process Get()
        {
            Process[] _Processes = Process.GetProcesses();
            foreach (Process pr in _Processes)
            {
                if (pr.ProcessName.Equals(playerName)) { return pr; }
            }
            return null;
        }
        #endregion
    }
}
