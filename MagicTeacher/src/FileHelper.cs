/*
 * Static file-system helpers: path wrappers, text, JSON and byte writing, moving and deleting
 * files and folders, finding the newest file, checking whether a file is locked, loading WPF
 * images and opening a URL. The writers serialise on a named mutex per path: GetMutex turns the
 * path into a mutex name and caches one Mutex per name, with s_SingleMutex guarding the cache.
 * WriteText encodes with Encoding.Default and passes the bytes to WriteFile, and ReadText decodes
 * with the same encoding. WriteJson with a folder argument writes under
 * EnvironmentPath.persistentDataPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;

public class FileHelper
{
    //1024byte＝1Kbyte
    public const long OneKilobytes = 1024;

    public static string FileNameFromUrl(string url)
    {
        return Path.GetFileName(url);
    }

	public static string FileNameWithoutEx(string sPath)
	{
		return Path.GetFileNameWithoutExtension(sPath);
	}

    public static bool FileExists(string path)
    {
        return File.Exists(path);
    }

    /// <summary>
    /// 返回文件夹值，如果最后返还的文件夹字符，最后不带"/"和"\"
    /// c:\\s\ 返回的是“C:\s”
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string GetDirectoryName(string path)
    {
        return Path.GetDirectoryName(path);
    }

    public static long GetFileLength(string sPath)
    {
        // Null or empty paths give 0; for a path that names no file, FileInfo.Length throws
        // FileNotFoundException to the caller.
        long l = 0;
        if (!string.IsNullOrEmpty(sPath))
        {
            FileInfo fileInfo = new FileInfo(sPath);
            l = fileInfo.Length;
        }
        return l; 
    }

    public static string CreateFileNameByTime(string sPrefix="mt")  // sPrefix:mt magic teacher
    {
        // The result is the prefix followed by 14 digits (date, then time to the second), so two
        // calls within the same second return the same name.
        string sFileName = sPrefix + DateTime.Now.ToString("yyyyMMdd") + DateTime.Now.ToString("HHmmss");

        return sFileName;
    }

    /// <summary>
    /// 创建文件夹
    /// </summary>
    /// <param name="sDirectoryPath">文件夹路径</param>
    public static void CreatDirectory(string sDirectoryPath)
    {
        if (!Directory.Exists(sDirectoryPath))
            Directory.CreateDirectory(sDirectoryPath);
    }

    #region 基础文件操作

    /// <summary>
    /// One Mutex per sanitised path name, added on first use and kept in the dictionary.
    /// </summary>
    static Dictionary<string, Mutex> s_MutexDict = new Dictionary<string, Mutex>();
    static Mutex s_SingleMutex = new Mutex();

    static Mutex GetMutex(string sFileName)
    {
        s_SingleMutex.WaitOne();
        try
        {
            // Mutex names treat backslash specially, so separators are replaced:
            // "C:\x/useRecord.r" becomes "C:_x-useRecord.r". Two spellings of one file, differing
            // in case or separator, map to different mutexes.
            string s1 = sFileName.Replace(Path.DirectorySeparatorChar, '_');
            s1 = s1.Replace(Path.AltDirectorySeparatorChar, '-');


            if (s_MutexDict.ContainsKey(s1))
                return s_MutexDict[s1];
            else
            {
                Mutex mu = new Mutex(false, s1);
                s_MutexDict.Add(s1, mu);
                return mu;
            }
        }
        finally
        {
            s_SingleMutex.ReleaseMutex();
        }
    }

    public static void WriteText(string sPath, string sMsg)
    {
        Mutex mu = GetMutex(sPath);
        // WriteFile asks GetMutex for the same path, gets the same cached Mutex and waits on it
        // again. A Mutex can be re-acquired by the thread that owns it, so this does not block,
        // and each wait is matched by its own release.
        mu.WaitOne();
        try
        {
            byte[] b = System.Text.Encoding.Default.GetBytes(sMsg);
            WriteFile(sPath, b);
        }
        finally
        {
            mu.ReleaseMutex();
        }
    }

    /// <summary>
    /// 移动文件
    /// </summary>
    /// <param name="sStartPath">文件开始的地方</param>
    /// <param name="sEndPath">文件的末端</param>
    /// <returns></returns>
    public static bool MoveFileTo(string sStartPath, string sEndPath)
    {
        bool b = false;
        // Returns false when the source is missing or when creating the folder or moving throws;
        // for example, File.Move throws if the destination already exists.
        if (FileHelper.FileExists(sStartPath))
        {
            try
            {
                string s = Path.GetDirectoryName(sEndPath);
                if (!Directory.Exists(s))
                    Directory.CreateDirectory(s);
                File.Move(sStartPath, sEndPath);
                b = true;
            }
            catch
            {
                b = false;
            }
        }
        else
        {
            b = false;
        }
        return b;
    }

    /// <summary>
    /// 读取文件
    /// </summary>
    /// <param name="s_Path">文件地址</param>
    /// <returns></returns>
    public static string ReadText(string s_Path)
    {
        // A missing file is logged and returns "", so callers cannot tell it apart from an empty
        // file.
        if (File.Exists(s_Path))
        {
            return File.ReadAllText(s_Path, System.Text.Encoding.Default);
        }
        else
        {
            LogHelper.LogWarning("ReadText:没有这个文件");
            return "";
        }
    }

    /// <summary>
    /// 写入Json文件.
    /// </summary>
    /// <param name="sFolder">存储文件夹.</param>
    /// <param name="sContent">文件内容.</param>
    /// <param name="sFileName">文件名.</param>
    public static void WriteJson(string sFolder, string sContent, string sFileName)
    {
        char c = Path.DirectorySeparatorChar;
        // Example: folder "Courseware" and name "a.json" give "<root>\Courseware\a.json".
        string sPath = BraneTor.EnvironmentPath.persistentDataPath + c + sFolder + c + sFileName;

        Mutex mu = GetMutex(sPath);
        mu.WaitOne();
        try
        {
            // Any existing file is deleted and then recreated; WriteLine adds a line break after
            // the content.
            if (FileExists(sPath))
                File.Delete(sPath);

            if (!Directory.Exists(BraneTor.EnvironmentPath.persistentDataPath + c + sFolder))
            {
                Directory.CreateDirectory(BraneTor.EnvironmentPath.persistentDataPath + c + sFolder);
            }

            StreamWriter sw = File.CreateText(sPath);
            sw.WriteLine(sContent);
            sw.Close();
            sw.Dispose();
        }
        finally
        {
            mu.ReleaseMutex();
        }
    }

    public static void WriteJson(string sPath, string sJson)
    {
        Mutex mu = GetMutex(sPath);
        mu.WaitOne();
        try
        {
            if (FileExists(sPath))
                File.Delete(sPath);

            string sDir = Path.GetDirectoryName(sPath);
            if (!Directory.Exists(sDir))
            {
                Directory.CreateDirectory(sDir);
            }

            StreamWriter sw = File.CreateText(sPath);
            sw.WriteLine(sJson);
            sw.Close();
            sw.Dispose();
        }
        finally
        {
            mu.ReleaseMutex();
        }
    }

    public static void WriteFile(string sWritePath,byte[] arrBytes)
    {
        // A null or empty path returns without writing; a null array throws at Length before the
        // old file is touched.
        if( string.IsNullOrEmpty(sWritePath)) return;

        Mutex mu = GetMutex(sWritePath);
        mu.WaitOne();
        try
        {
            int len = arrBytes.Length;
            FileInfo fileInfo = new FileInfo(sWritePath);
            if (fileInfo.Exists)
            {
                // The old file is removed first, and the directory is created if missing, before
                // Create opens a new empty file for the bytes.
                fileInfo.Delete();
            }
            if (!Directory.Exists(Path.GetDirectoryName(sWritePath)))
                Directory.CreateDirectory(Path.GetDirectoryName(sWritePath));

            FileStream outStream = fileInfo.Create();
            outStream.Write(arrBytes, 0, len);
            outStream.Close();
            outStream.Dispose();
        }
        finally
        {
            mu.ReleaseMutex();
        }
    }

    public static void DeleteFile(string sPath)
    {
        if (FileExists(sPath))
            File.Delete(sPath);
    }

    /// <summary>
    /// Unlike DeleteFile, any exception is logged and swallowed.
    /// </summary>
    public static void DeleFileSafely(string sPath)
    {
        try
        {
            if (FileExists(sPath))
                File.Delete(sPath);
        }
        catch (System.Exception exception)
        {
            LogHelper.Log(exception.Message.ToString());
        }
    }

    public static bool DeleteDir(string sPath)
    {
        try
        {
            // Empties the folder but keeps the folder itself. It returns true when the folder does
            // not exist, and false after an exception, which can leave the folder partly emptied.
            sPath = sPath.Trim().ToString();
            if (Directory.Exists(sPath))
            {
                string[] dirs = Directory.GetDirectories(sPath);
                string[] files = Directory.GetFiles(sPath);
                foreach (string file in files)
                {
                    File.Delete(file);
                }
                foreach (string dir in dirs)
                {
                    Directory.Delete(dir, true);
                }
            }
            return true;
        }
        catch (System.Exception exception)
        {
            LogHelper.Log(exception.Message.ToString());
            return false;
        }
    }

    public static void DeleteSpecificFiles(string sPath, string sPrefix, string sPostfix)
    {
        try
        {
            sPath = sPath.Trim().ToString();
            if (Directory.Exists(sPath))
            {
                // Only top-level files are checked, and a file must match both the prefix and the
                // suffix; empty strings match every name.
                string[] files = Directory.GetFiles(sPath);
                foreach (string file in files)
                {
                    string sFileName = Path.GetFileName(file);
                    if (sFileName.StartsWith(sPrefix) && sFileName.EndsWith(sPostfix))
                    { DeleFileSafely(file); }
                }
            }
        }
        catch (System.Exception exception)
        {
            LogHelper.Log(exception.Message.ToString());
        }
    }

    public static int LastCreattime(string[] arrPath)
    {
        // Returns the index of the file with the latest creation time. An array of one or zero
        // elements gives 0, and ties keep the earlier index because the comparison is strict.
        if (arrPath.Length <= 1)
        {
            return 0;
        }
        else
        {
            int m = 0;
            for (int i = 1; i < arrPath.Length; i++)
            {
                FileInfo fInfoM = new FileInfo(arrPath[m]);
                DateTime dateM = fInfoM.CreationTime;//创建时间
                FileInfo fInfoI = new FileInfo(arrPath[i]);
                DateTime dateI = fInfoI.CreationTime;
                if (dateM < dateI)
                {
                    m = i;
                }
            }
            return m;
        }
    }

    /// <summary>
    /// 判断是否有对应的文件夹
    /// </summary>
    /// <param name="sDir">Direction的路径</param>
    /// <returns></returns>
    public static bool IsHaveDirectory(string sDir)
    {
        DirectoryInfo TheFolder = new DirectoryInfo(sDir);
        return TheFolder.Exists;
    }

    /// <summary>
    /// 判断文件是否被打开
    /// </summary>
    /// <param name="sFileName">文件名</param>
    /// <returns></returns>
    public static bool FileIsUsed(string sFileName)
    {
        bool result = false;

        if (!System.IO.File.Exists(sFileName))
        {
            result = false;
        }
        else
        {
            System.IO.FileStream fileStream = null;
            try
            {
                // Opening with FileShare.None fails while any other handle is open. Any exception,
                // access denial included, counts as "in use", and a missing file counts as not in
                // use.
                fileStream = System.IO.File.Open(sFileName, System.IO.FileMode.Open,
                                                    System.IO.FileAccess.ReadWrite,
                                                    System.IO.FileShare.None);
                result = false;
            }
            catch (System.IO.IOException ex)
            {
                LogHelper.Log(ex.Message.ToString());
                result = true;
            }
            catch (System.Exception ex)
            {
                LogHelper.Log(ex.Message.ToString());
                result = true;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// 从web直接读取图片
    /// </summary>
    public static BitmapFrame LoadImageFromUri(string sUri)
    {
        BitmapFrame img=null;
        try
        {
             // Any failure to create or load the image gives null.
             img = BitmapFrame.Create(new Uri(sUri));
        }
        catch
        {
             img = null;
        }
        return img;
    }

    public static BitmapImage LoadImageFromFile(string sFile)
    {
        BitmapImage img = new BitmapImage();
        try
        {
            img.BeginInit();
            // The Uri is relative, so an absolute path makes the Uri constructor throw and the
            // method returns null.
            img.UriSource = new Uri(sFile, UriKind.Relative);
            img.EndInit();
        }
        catch
        {
            img = null;
        }
        return img;
    }
    #endregion

    /// <summary>
    /// 打开网页
    /// </summary>
    /// <param name="sURL"></param>
    /// <returns></returns>
    public static bool OpenWebBrowserSafely(string sURL)
    {
        bool b = true;
        try
        {
            // The shell opens the URL with its associated program; on failure the same URL is
            // passed to IEXPLORE.EXE. The result is true if either start succeeds.
            System.Diagnostics.Process.Start(sURL);
        }
        catch (Exception exception)
        {
            LogHelper.Log(exception.Message);
            b = false;
        }

        if (!b)
        {
            try
            {
                b = true;
                System.Diagnostics.Process.Start("IEXPLORE.EXE", sURL);
            }
            catch (Exception exception)
            {
                LogHelper.Log(exception.Message);
                b = false;
            }
        }
        
        return b;
    }
}
