/*
 * Supplies the account settings each helper reads: key pair, bucket, public domain and a local
 * path. Every instance gets the same constructor values, and private setters make them read-only
 * outside.
 */
namespace UploadManage
{
    class QiniuEnv
    {
        public string AccessKey
        {
            get; private set;
        }

        public string SecretKey
        {
            get; private set;
        }

        public string Bucket
        {
            get; private set;
        }

        public string Domain
        {
            get; private set;
        }

        public string LocalFile
        {
            get; private set;
        }

        public QiniuEnv()
        {
            AccessKey = "YOUR_ACCESS_KEY";
            SecretKey = "YOUR_SECRET_KEY";
            Bucket = "example-bucket";
            Domain = "res.example";
            LocalFile = "";
        }
    }
}
