/*
 * Checks SignatureCtrl.GetSignature, which signs a request's fields and returns JSON text with
 * expires, signature and appid added.
 */
using LitJson;
using Xunit;

namespace MagicTeacher.Tests
{
    public class NetworkCoreTests
    {
        /// <summary>
        /// Builds a JsonData from alternating keys and values, e.g. ("type", "login", "phone",
        /// ...), signs it and parses the result.
        /// </summary>
        private static JsonData Sign(params string[] arrKeyValues)
        {
            JsonData oJD = new JsonData();
            for (int i = 0; i < arrKeyValues.Length; i += 2)
                oJD[arrKeyValues[i]] = arrKeyValues[i + 1];
            return JsonMapper.ToObject(SignatureCtrl.GetSignature(ref oJD));
        }

        [Fact]
        public void Signature_DoesNotDependOnFieldOrder_ButOnEveryValue_AndKeepsTheSecretOut()
        {
            JsonData oFirst = null, oSecond = null, oOther = null;
            // expires is the current second: sign again if the clock moved between the three.
            for (int i = 0; i < 5; i++)
            {
                oFirst = Sign("type", "login", "phone", "13800000000");
                oSecond = Sign("phone", "13800000000", "type", "login");
                oOther = Sign("type", "login", "phone", "13800000001");
                // The first and third signatures can be compared only when they share an expires
                // second, so up to five tries are made.
                if ((long)oFirst["expires"] == (long)oOther["expires"])
                    break;
            }

            // The signature is 32 characters long and is the same whatever order the fields are
            // added in.
            Assert.Equal(32, ((string)oFirst["signature"]).Length);
            Assert.Equal((string)oFirst["signature"], (string)oSecond["signature"]);
            Assert.NotEqual((string)oFirst["signature"], (string)oOther["signature"]);
            Assert.False(oFirst.Contains("appsecret"));
            Assert.Equal(ChangeToServerUrl.getPublisherVersion.getAppId, (string)oFirst["appid"]);
        }
    }
}
