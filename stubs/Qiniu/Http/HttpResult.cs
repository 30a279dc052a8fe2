// Stand-in for the Qiniu cloud storage SDK, which is not served here: a small working replacement
// that keeps the "bucket" in a local folder (setting QINIU_LOCAL_ROOT, default <temp>/QiniuLocal),
// with the types and members UploadManage uses.

namespace Qiniu.Http
{
    public enum HttpCode
    {
        OK = 200,
        BAD_REQUEST = 400,
        AUTHENTICATION_FAILED = 401,
        FILE_NOT_EXIST = 612,
        FILE_EXISTS = 614
    }

    public class HttpResult
    {
        public HttpResult(int code, string text)
        {
            Code = code;
            Text = text;
        }

        public int Code { get; private set; }

        /// <summary>
        /// The reply body: a JSON object, or the error text.
        /// </summary>
        public string Text { get; private set; }

        public override string ToString()
        {
            return "code: " + Code + ", text: " + Text;
        }
    }
}
