// Stand-in for the Qiniu cloud storage SDK, which is not served here: a small working replacement
// that keeps the "bucket" in a local folder (setting QINIU_LOCAL_ROOT, default <temp>/QiniuLocal),
// with the types and members UploadManage uses.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Qiniu.Storage
{
    [DataContract]
    public class PutPolicy
    {
        /// <summary>
        /// "bucket" (new keys only) or "bucket:key" (that key, replacing what it holds).
        /// </summary>
        [DataMember(Name = "scope")]
        public string Scope { get; set; }

        /// <summary>
        /// Unix time in seconds after which the token expires (the local store does not check it).
        /// </summary>
        [DataMember(Name = "deadline")]
        public int Deadline { get; set; }

        [DataMember(Name = "deleteAfterDays", EmitDefaultValue = false)]
        public int? DeleteAfterDays { get; set; }

        public void SetExpires(int expireInSeconds)
        {
            Deadline = (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() + expireInSeconds);
        }

        public string ToJsonString()
        {
            using (MemoryStream oStream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(PutPolicy)).WriteObject(oStream, this);
                return Encoding.UTF8.GetString(oStream.ToArray());
            }
        }

        internal static PutPolicy FromJsonString(string sJson)
        {
            using (MemoryStream oStream = new MemoryStream(Encoding.UTF8.GetBytes(sJson)))
            {
                return (PutPolicy)new DataContractJsonSerializer(typeof(PutPolicy)).ReadObject(oStream);
            }
        }
    }
}
