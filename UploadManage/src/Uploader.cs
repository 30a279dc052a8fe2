/*
 * Public entry point for uploads. It accepts a file only if its extension is listed and it is at
 * most 200 MB. It then uploads it through QiniuUpload with the shared config and account settings.
 * The outcome goes into a dictionary: key 1 holds the link and key 2 a rejection message. An
 * optional callback also gets the link, and exceptions from the upload are logged and rethrown.
 * When replacing a file, the old link is first cut to its object key. DeleteFile maps a link back
 * to a key for QiniuDelete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qiniu.Storage;
using Qiniu.Util;
using System.IO;

namespace UploadManage
{
    public delegate void UploadProgressHandlerEx(long nUploadedBytes, long nTotalBytes);
    public delegate void GetUploadResUrl(string sUrl);

    public class Uploader
    {
        /// <summary>
        /// Path.GetExtension keeps the dot, and Contains compares exactly, so photo.JPG is
        /// rejected.
        /// </summary>
        static List<string> m_ExtList = new List<string>() { ".avi", ".wmv", ".mp4", ".ppt", ".pptx", ".jpg", ".png", ".pdf" };
        static QiniuEnv s_QiniuParam = new QiniuEnv();
        static QiniuConfigs s_QiniuConfig = new QiniuConfigs();

        public static bool IsCanUpload(string sUploadFile)
        {
            bool bCanUpload = false;

            //检测资源的合法性
            //必须小于200M
            FileInfo oFileInfo = new FileInfo(sUploadFile);
            // A missing file makes Length throw instead of returning false.
            long lSize = oFileInfo.Length;

            // 1024*1024*200 = 209,715,200 bytes, and a file of exactly that size still passes.
            if (lSize <= 1024 * 1024 * 200) //200M
            {
                string sExt = Path.GetExtension(sUploadFile);
                if (m_ExtList.Contains(sExt))
                {
                    bCanUpload = true;
                }
            }
            return bCanUpload;
        }

        public static Dictionary<int, string> UploadFile(string sUploadFile, string sUserPrefix, bool bIsCover = false, string sOldURL = "",GetUploadResUrl oOnUploadRes = null, UploadProgressHandlerEx oUploadInfo = null)
        {
            Dictionary<int, string> oRetDict = new Dictionary<int, string>();

            //获取配置信息
            Qiniu.Storage.Config oConfig = s_QiniuConfig.GetConfig();

			int nPos;
			string sDelFileName;
            if (!string.IsNullOrEmpty(sOldURL))
            {
                if (bIsCover)
                {
                    nPos = sOldURL.IndexOf('/', 7);
                    sDelFileName = sOldURL.Substring(nPos+1);
                    sOldURL = sDelFileName;
                    Console.WriteLine("删除文件的名字是 " + sDelFileName);
                }
            }

            bool bCanUpload = IsCanUpload(sUploadFile);
            if (!bCanUpload)
            {
                string sErrorMsg = "上传的资源有问题，请重新上传";
                // Key 2 marks a rejected file, and the upload is not attempted.
                oRetDict[2] = sErrorMsg;
                return oRetDict;
                
            }

            // 上传资源
            try
            {
                QiniuUpload oUploader = new QiniuUpload();
                if (oUploadInfo != null)
                {
                    // Each call builds a new QiniuUpload, so handlers never pile up across
                    // uploads.
                    oUploader.OnUploadProgress += oUploadInfo;
                }
                string sFileUrl = oUploader.ResumableUpLoadingTest(sUploadFile, s_QiniuParam, sUserPrefix, oConfig, bIsCover, sOldURL);
                if (oOnUploadRes != null)
                {
                    oOnUploadRes(sFileUrl);
                }
                Console.WriteLine("下载链接：" + sFileUrl);
                // Key 1 is set even when the upload returned an empty link.
                oRetDict[1] = sFileUrl;
                return oRetDict;
            }
            catch (Exception oException)
            {
                Console.WriteLine(oException.Message);
                throw oException;
            }
        }

        private static string GetKeyFromUrl(string sFileUrl)
        {
            string sKey = sFileUrl;
            string sUrlPrefix = "http://" + s_QiniuParam.Domain + "/";
            // Links on another domain or scheme do not contain the prefix and are passed on
            // unchanged as the key.
            if (sKey.Contains(sUrlPrefix))
            {
                sKey = sKey.Replace(sUrlPrefix, "");
            }
            return sKey;
        }

        //根据url删除原有资源
        public static void DeleteFile(string sFileUrl)
        {
            QiniuDelete oDelete = new QiniuDelete();
            string sKey = GetKeyFromUrl(sFileUrl);
            // Only success is reported here. On failure, QiniuDelete has already printed the
            // result.
            bool bRetCode = oDelete.DeleteFile(sKey);
            if (bRetCode)
            {
                Console.WriteLine("删除原来的资源成功");
            }
        }
    }
}
