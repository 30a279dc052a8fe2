/*
 * Keeps one shared set of slide-show players and decides which of them is on screen. At
 * construction it checks the registry for PowerPoint and WPS. PlayPPT downloads the file if needed
 * and passes it to OpenFile. OpenFile reuses a player already holding that path or makes a new
 * one, hides the previous one and shows the drawing menu and floating window. The floating
 * window's close action calls PPTClose, which hides or closes the players depending on the
 * combined flag from the last OpenFile.
 */
namespace MagicTeacher.Models.PPT
{
    using System;
    using System.Collections.Generic;
    using MagicTeacher.Src.Business.Other.Tools;
    using Download;
    using MagicTeacher.Views.Other.FloatingWindow;
    using Microsoft.Win32;
    using System.Diagnostics;
    using MagicTeacher.Views.Other.Tools;

    class PptOperator
    {
        private static PptOperator m_Instance = null;
        public PptBasePlayer lastPPT { get; private set; }
        public bool m_IsOffice = false;
        private bool m_IsWps = false;
        private List<PptBasePlayer> m_PPts = null;
        /// <summary>
        /// Written by OpenFile and read by PPTClose, both on the UI dispatcher, so they run in
        /// queue order.
        /// </summary>
        private bool m_IsCombined;

        private PptOperator()
        {
            m_PPts = new List<PptBasePlayer>();
            m_IsOffice = IsSoftwareInstalled("powerpnt.exe");
            m_IsWps = IsSoftwareInstalled("wpp.exe");
        }

        private PptBasePlayer GetNewPPT()
        {
            // IsXPLower sets the preference. When it is true, Office is tried before WPS;
            // otherwise WPS comes first. Either way, the exception is thrown only when neither was
            // found.
            if (BraneTor.ApplicationInfo.IsXPLower)
            {
                if (m_IsOffice)
                {
                    return new OfficePptPlayer();
                }
                
                else if (m_IsWps)
                {
                    return new WpsPptPlayer();
                }
                else
                {
                    throw new Exception("系统未安装PowerPoint相关软件，无法播放");
                }
            }
            else
            {
                if (m_IsWps)
                {
                    return new WpsPptPlayer();
                }
                else if (m_IsOffice)
                {
                    return new OfficePptPlayer();
                }
                else
                {
                    throw new Exception("系统未安装PowerPoint相关软件，无法播放");
                }
            }
            
        }

        private bool IsSoftwareInstalled(string sSoftwareName)
        {
            // The local-machine registry is checked first, then the current user's.
            return ExistAppPath(Registry.LocalMachine, sSoftwareName) || ExistAppPath(Registry.CurrentUser, sSoftwareName);
        }

        private bool ExistAppPath(RegistryKey oRootKey, string sAppName)
        {
            bool bExist = false;
            // Programs register their executable name as a subkey under App Paths. If the key is
            // missing, the program counts as not installed.
            RegistryKey oRegSoftList = oRootKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths");
            if (oRegSoftList != null)
            {
                string[] sArray = oRegSoftList.GetSubKeyNames();
                foreach (string sTemp in sArray)
                {
                    // The subkey name must equal the given name exactly.
                    if (sTemp.Equals(sAppName))
                    {
                        bExist = true;
                        break;
                    }
                }
                oRegSoftList.Close();
            }
            return bExist;
        }

        public static PptOperator GetInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new PptOperator();
            }
            return m_Instance;
        }

        public bool IsSupported()
        {
            return m_IsOffice || m_IsWps;
        }

        /// <summary>
        /// An existing local copy opens at once. Otherwise the file is downloaded to sLocalPath and
        /// opened from the download-end callback unless the download failed.
        /// </summary>
        public void PlayPPT(string sLocalPath, string sWebUrl, bool bIsCombined = false)
        {
            if (FileHelper.FileExists(sLocalPath))
            {
                GetInstance().OpenFile(sLocalPath, bIsCombined);
            }
            else
            {
                // The callback receives the download result. On "Error" or "NotFound" nothing is
                // opened.
                WPFDowloadManager.GetInstance().DownloadFile(sWebUrl, sLocalPath, new DownloadEnd(s => { if (!s.Equals("Error") && !s.Equals("NotFound")) GetInstance().OpenFile(sLocalPath, bIsCombined); }), false);
            }
        }

        public void OpenFile(string sFilePath, bool bIsCombined = false)
        {
            // Without either program, a prompt is shown and no player is created.
            if (!IsSupported())
            {
                MainWindow.instance.ShowOpenPPTPrompt();
                return;
            }
            PptBasePlayer oPlayer = null;
            // Players are matched by the exact path they were opened with. For a match, Show
            // reopens the file if its window is gone.
            for (int i = 0; i < m_PPts.Count; i++)
            {
                if (m_PPts[i].filePath.Equals(sFilePath))
                {
                    oPlayer = m_PPts[i];
                    break;
                }
            }
            if (oPlayer != null)
            {
                oPlayer.Show();
            }
            else
            {
                // GetNewPPT throws only when nothing is installed, which IsSupported has already
                // ruled out. The new player is added to the list only after Open and Show return.
                oPlayer = GetNewPPT();
                oPlayer.Open(sFilePath);
                oPlayer.Show();
                m_PPts.Add(oPlayer);
            }

            // Only one presentation stays visible. A different previous player is hidden, not
            // closed, so switching back to it reuses it.
            if (oPlayer != lastPPT)
            {
                if (lastPPT != null)
                {
                    lastPPT.Hide();
                }
            }
            lastPPT = oPlayer;

            MainWindow.instance.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_IsCombined = bIsCombined;
                PaintMenu.instance.ShowMenu();
                FloatingWindow.instance.ShowFloating(PPTClose);
            }));
        }

        private void PPTClose()
        {
            MainWindow.instance.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Combined playback keeps the players so they can be shown again; otherwise every
                // player is closed and the list is emptied.
                if (m_IsCombined)
                {
                    Hide();
                }
                else
                {
                    Close();
                }
            }));
        }

        public void Hide()
        {
            if (lastPPT != null)
            {
                lastPPT.Hide();
            }
        }

        public void Close()
        {
            for (int i = 0; i < m_PPts.Count; i++)
            {
                // Players whose show has ended or whose window is gone are not closed here, but
                // Clear still drops them from the list.
                if (m_PPts[i].isValid())
                {
                    LogHelper.Log("关闭PPT");
                    m_PPts[i].Close();
                }
            }
            m_PPts.Clear();
            lastPPT = null;
        }

        private void ClosePPTProcess()
        {
            if (m_IsOffice)
            {
                // When Office was detected, every process named powerpnt is killed, working from
                // the end of the array.
                Process[] oArray = Process.GetProcessesByName("powerpnt");
                for (int i = oArray.Length - 1; i >= 0; i--)
                {
                    oArray[i].Kill();
                }
            }
        }
    }
}
