/*
 * Pairs a temporary file with its final path and, when the temporary file exists, moves it there,
 * deleting any file already at the destination first because File.Move does not overwrite.
 */
using System.IO;

namespace MagicTeacher
{
    class TempFileInfo
    {
        public string tempPath { get; private set; }
        public string downloadPath { get; private set; }

        public TempFileInfo(string sTempPath, string sDownloadPath)
        {
            tempPath = sTempPath;
            downloadPath = sDownloadPath;
        }

        public void MoveTemp()
        {
            if (FileHelper.FileExists(tempPath))
            {
                FileHelper.DeleteFile(downloadPath);
                File.Move(tempPath, downloadPath);
            }
        }
    }
}
