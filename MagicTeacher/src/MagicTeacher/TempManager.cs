/*
 * Collects pairs of temporary and final file paths in one shared, lazily created instance and
 * moves them all on request, in the order they were added.
 */
using System.Collections.Generic;

namespace MagicTeacher
{
    class TempManager
    {
        List<TempFileInfo> m_TempFileInfoList = new List<TempFileInfo>();

        static TempManager s_Instance;

        public static TempManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new TempManager();
                }
                return s_Instance;
            }
        }
        public void AddTempleInfo(string sTempPath, string sDownloadPath)
        {
            TempFileInfo oInfo = new TempFileInfo(sTempPath, sDownloadPath);
            m_TempFileInfoList.Add(oInfo);
        }

        public void MoveAllTemp()
        {
            if (m_TempFileInfoList == null || m_TempFileInfoList.Count == 0)
            {
                return;
            }

            // Entries stay in the list after moving, so a repeat call runs MoveTemp again for
            // each, which skips any whose temporary file is gone.
            foreach (TempFileInfo oInfo in m_TempFileInfoList)
            {
                oInfo.MoveTemp();
            }
        }

    }
}
