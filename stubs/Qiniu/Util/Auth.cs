// Stand-in for the Qiniu cloud storage SDK, which is not served here: a small working replacement
// that keeps the "bucket" in a local folder (setting QINIU_LOCAL_ROOT, default <temp>/QiniuLocal),
// with the types and members UploadManage uses.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Qiniu.Util
{
    public class Mac
    {
        public Mac(string accessKey, string secretKey)
        {
            AccessKey = accessKey;
            SecretKey = secretKey;
        }

        public string AccessKey { get; private set; }

        public string SecretKey { get; private set; }

        /// <summary>
        /// URL-safe Base64 of the HMAC-SHA1 of sData under the secret key.
        /// </summary>
        internal string Sign(string sData)
        {
            using (HMACSHA1 oHmac = new HMACSHA1(Encoding.UTF8.GetBytes(SecretKey)))
            {
                return Base64.UrlSafeEncode(oHmac.ComputeHash(Encoding.UTF8.GetBytes(sData)));
            }
        }
    }

    public class Auth
    {
        /// <summary>
        /// "AccessKey:Sign:EncodedPolicy", the SDK's upload token form.
        /// </summary>
        public static string CreateUploadToken(Mac mac, string putPolicy)
        {
            string sEncodedPolicy = Base64.UrlSafeEncode(Encoding.UTF8.GetBytes(putPolicy));
            return mac.AccessKey + ":" + mac.Sign(sEncodedPolicy) + ":" + sEncodedPolicy;
        }
    }

    internal static class Base64
    {
        public static string UrlSafeEncode(byte[] oData)
        {
            return Convert.ToBase64String(oData).Replace('+', '-').Replace('/', '_');
        }

        public static byte[] UrlSafeDecode(string sText)
        {
            return Convert.FromBase64String(sText.Replace('-', '+').Replace('_', '/'));
        }
    }
}
