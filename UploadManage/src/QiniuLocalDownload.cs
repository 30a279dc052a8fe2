/*
 * Looks up an object's stat record by key and prints its hash, MIME type, size and file type. It
 * then prints the public link built from the configured domain and the key.
 */
using System;
using Qiniu.Http;
using Qiniu.Util;
using Qiniu.RS;
using Qiniu.Storage;

namespace UploadManage
{
    class QiniuLocalDownload
    {
        public void QiniuDownload(string sFileKey)
        {
            QiniuEnv qiniuEnv = new QiniuEnv();

            Config config = new Config();
            config.Zone = Zone.ZONE_CN_North;

            Mac mac = new Mac(qiniuEnv.AccessKey, qiniuEnv.SecretKey);
            BucketManager bucketManager = new BucketManager(mac, config);
            // The stat call doubles as an existence check before any link is printed.
            StatResult stat = bucketManager.Stat(qiniuEnv.Bucket, sFileKey);

            // Any non-200 stat ends the method, so no link is printed.
            if (stat.Code != (int)HttpCode.OK)
            {
                Console.WriteLine("stat error: " + stat.ToString());
                return;
            }
            Console.WriteLine(stat.Result.Hash);
            Console.WriteLine(stat.Result.MimeType);
            Console.WriteLine(stat.Result.Fsize);
            Console.WriteLine(stat.Result.MimeType);
            Console.WriteLine(stat.Result.FileType);

            string domain = qiniuEnv.Domain;
            // Joins the domain and key into a plain link with no token attached.
            string pubUrl = DownloadManager.CreatePublishUrl(domain, sFileKey);
            Console.WriteLine(pubUrl);
        }
    }
}
