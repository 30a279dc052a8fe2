// Stand-in for the Qiniu cloud storage SDK, which is not served here: a small working replacement
// that keeps the "bucket" in a local folder (setting QINIU_LOCAL_ROOT, default <temp>/QiniuLocal),
// with the types and members UploadManage uses.
using System;

namespace Qiniu.RS.URL
{
    internal static class PublicUrl
    {
        /// <summary>
        /// domain + "/" + key with the key's unsafe characters escaped.
        /// </summary>
        public static string Create(string sDomain, string sKey)
        {
            return sDomain + "/" + Uri.EscapeUriString(sKey);
        }
    }
}
