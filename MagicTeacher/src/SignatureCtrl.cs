/// <summary>
/// 用于签名
/// </summary>
public class SignatureCtrl
{
    private static string GetAppId()
    {
        return ChangeToServerUrl.getPublisherVersion.getAppId;
    }

    private static string GetAppSecret()
    {
        return ChangeToServerUrl.getPublisherVersion.getAppSecret;
    }

    /// <summary>
    /// 得到新的PostMsg,里面包括了signature这个签名
    /// </summary>
    /// <param name="oJD"></param>
    /// <returns></returns>
    public static string GetSignature(ref LitJson.JsonData oJD)
    {
        LogHelper.Log(GetAppId());
        oJD["appid"] = GetAppId();
        // Expires five units past the current timestamp.
        oJD["expires"] = TimeStampCtrl.GetCurSystemTimeStamp() + 5;//签名有效期（必填）时间戳（秒数），是一个正整数
        // Signed after appid and expires are added, so both are covered by the signature.
        oJD["signature"] = MakeSignature(oJD);
        return oJD.ToJson();
    }
    /// <summary>
    /// 生成签名
    /// </summary>
    /// <param name="oJD"></param>
    /// <returns></returns>
    private static string MakeSignature(LitJson.JsonData oJD)
    {
        // The JSON round trip makes a separate copy. appsecret is therefore added only to the copy
        // and never appears in the message that is sent.
        LitJson.JsonData oJD1 = LitJson.JsonMapper.ToObject(oJD.ToJson());
        oJD1["appsecret"] = GetAppSecret();
        // Orders the fields with JsonSort before hashing, then returns the 32-character lowercase
        // MD5 hex.
        string sSource = LitJson.JsonSort.SortJson(oJD1.ToJson());
        string sRes = MD5Code.MD5Encrypt32(sSource);
        return sRes;
    }
}
