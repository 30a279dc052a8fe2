/*
 * Uploads one local file with the resumable uploader and returns its http link, or an empty string
 * when the result is not 200. The object key is the caller's prefix, a timestamp folder to the
 * second, and the file name. The token is scoped to exactly that key. Uploader progress is passed
 * on through OnUploadProgress. On success with bIsCover set, the old object is removed through
 * Uploader.DeleteFile.
 */
using System;
using Qiniu.Storage;
using Qiniu.Http;
using Qiniu.Util;
using System.IO;
using Qiniu.RS.URL;

namespace UploadManage
{
    class QiniuUpload
    {
        public event UploadProgressHandlerEx OnUploadProgress;
        
        public string ResumableUpLoadingTest(string sUpLoadFile, QiniuEnv oQiniuParam, string oUserPrefix, Config oConfig, bool bIsCover, string sOldUrl)
        {
            string FilePath = sUpLoadFile;
            Stream stream = File.OpenRead(FilePath);

            //生成文件名
            string sFileName = Path.GetFileName(sUpLoadFile);
            // Two uploads of the same file name with the same prefix in the same second get the
            // same key.
            string key = oUserPrefix + DateTime.Now.ToString("yyyyMMddHHmmss") + "/" + sFileName;

            PutPolicy putPolicy = CreatePolicy(oQiniuParam);
            // Narrowing the scope from bucket to bucket:key ties the token to this one object.
            putPolicy.Scope = oQiniuParam.Bucket + ":" + key;

            Mac mac = new Mac(oQiniuParam.AccessKey, oQiniuParam.SecretKey);
            string token = Auth.CreateUploadToken(mac, putPolicy.ToJsonString());

            PutExtra extraPut = new PutExtra();
            extraPut.ResumeRecordFile = ResumeHelper.GetDefaultRecordKey(FilePath, key);
            // This assignment replaces the line above, so resume state goes to a relative path
            // named after the file, such as clip.mp4.progress.
            extraPut.ResumeRecordFile = sFileName + ".progress";
            extraPut.ProgressHandler += DoOnProgress;

            ResumableUploader oUploader = new ResumableUploader(oConfig);
            HttpResult result = oUploader.UploadStream(stream, key, token, extraPut);

            Console.WriteLine("resume upload: " + result.ToString());

            string sFileURL = "";
            if (result.Code == (int)HttpCode.OK)
            {
                sFileURL = "http://" + oQiniuParam.Domain + "/" + key;
                Console.WriteLine(sFileURL);

                if (bIsCover)
                {
                    // sOldUrl has already been cut to a key by UploadFile. GetKeyFromUrl leaves a
                    // key with no link prefix unchanged.
                    Uploader.DeleteFile(sOldUrl);
                }
                return sFileURL;
            }
            return sFileURL;
        }

        private void DoOnProgress(long nUploadedBytes, long nTotalBytes)
        {
            // The check is needed because UploadFile subscribes only when a handler was supplied.
            if (OnUploadProgress != null)
            {
                OnUploadProgress(nUploadedBytes, nTotalBytes);
            }
        }
       
        private PutPolicy CreatePolicy(QiniuEnv oQiniuParam)
        {
            PutPolicy putPolicy = new PutPolicy();
            putPolicy.Scope = oQiniuParam.Bucket;
            // The token expires 3600 seconds after creation.
            putPolicy.SetExpires(3600);
            putPolicy.DeleteAfterDays = 0;
            return putPolicy;
        }
    }
}
