/*
 * Looks up the region of the stored user's phone number. It passes the returned province, city,
 * area and school codes to the GoogleAnalyticsBatches singleton, then asks that singleton to
 * prepare its session data for sending. GetPhoneHomeLocation posts the request with this object as
 * the reply target, and the explicit IClientPost.ClientPostResult fills the codes when the reply
 * matches. SetAldadex applies fixed codes through the same path. SessionDataRootClass and
 * SessionDataClass are serializable holders for a statistics record and its timed sessions.
 */
using BraneTor;
using LitJson;
using System;
using System.Collections.Generic;
/// <summary>
/// 全局日志统计
/// </summary>
public class DIYAnalytics : IClientPost
{
    #region 地区

    /// <summary>
    /// 获取用户手机区域地址？参数不全
    /// </summary>
    public void GetPhoneHomeLocation()
    {
        string sPhoneURL = ChangeToServerUrl.GetUserLocation();
        JsonData oJD = new JsonData();
        oJD["type"] = "getLocationCode";
        // Phone and user id are read from the locally stored user info at call time.
        oJD["phone"] = LocalUserInfoController.Instance.localUserInfo.phoneNum;
        oJD["userId"] = LocalUserInfoController.Instance.localUserInfo.appUserID;
        // Sent as plain JSON text, without going through SignatureCtrl.
        string sData = oJD.ToJson().ToString();
        ClientToServer.Instance.SendMsg(sPhoneURL, sData, this);
    }

    #endregion 地区

    #region IClientPost 成员

    /// <summary>
    /// Implemented explicitly, so it can be reached only through the IClientPost interface.
    /// </summary>
    void IClientPost.ClientPostResult(string sRes)
    {
        //不需求返回打印，此时被授权
        if (string.IsNullOrEmpty(sRes))
        {
            return;
        }
        JsonData oJD = null;
        try
        {
            oJD = JsonMapper.ToObject(sRes);
        }
        catch (Exception err)
        {
            oJD = null;
        }

        if (oJD == null)
        {
            return;
        }

        // The code is cast to int, so this branch expects a numeric code. On a match, it reads all
        // four codes from data.
        if (oJD["type"].ToString() == "getLocationCode" &&  (int)oJD["code"] == 0)
        {
            //区域信息
            GoogleAnalyticsBatches.Instance.prn_CodeStr = oJD["data"]["prn_code"].ToString();
            GoogleAnalyticsBatches.Instance.city_CodeStr = oJD["data"]["city_code"].ToString();
            GoogleAnalyticsBatches.Instance.area_CodeStr = oJD["data"]["area_code"].ToString();
            GoogleAnalyticsBatches.Instance.school_CodeStr = oJD["data"]["school_code"].ToString();
            // Runs only after all four codes are set.
            GoogleAnalyticsBatches.Instance.DealSessionDataPrepareSend();
        }
    }

    #endregion
    /// <summary>
    /// Fixed codes fed through the same path as a successful lookup.
    /// </summary>
    private void SetAldadex()
    {
        //文选区域信息
        //文选默认设置
        GoogleAnalyticsBatches.Instance.prn_CodeStr = "10009";
        GoogleAnalyticsBatches.Instance.city_CodeStr = "0";
        GoogleAnalyticsBatches.Instance.area_CodeStr = "0";
        GoogleAnalyticsBatches.Instance.school_CodeStr = "0";
        GoogleAnalyticsBatches.Instance.DealSessionDataPrepareSend();
    }
}

/// <summary>
/// 统计项
/// </summary>
[Serializable]
public class SessionDataRootClass
{
    /// <summary>
    /// 教师手机号
    /// </summary>
    public string phoneNum;
    /// <summary>
    /// 区域省
    /// </summary>
    public string prnCode;
    /// <summary>
    /// 区域市
    /// </summary>
    public string cityCode;
    /// <summary>
    /// 区域区
    /// </summary>
    public string areaCode;
    /// <summary>
    /// 学校Code
    /// </summary>
    public string schoolCode;

    public string userId;

    public string clientId;

    public string deviceId;

    public string pressId;

    public string versionId;

    public string userIsBind;

    /// <summary>
    /// Gives every new record its request type.
    /// </summary>
    public string type = "addUserBehavior";

    /// <summary>
    /// Starts as an empty list, so entries can be appended right away.
    /// </summary>
    public List<SessionDataClass> sessionDataList = new List<SessionDataClass>();
}

[Serializable]
public class SessionDataClass
{
    /// <summary>
    /// 起始时间
    /// </summary>
    public DateTime beginTime;

    /// <summary>
    /// 结束时间
    /// </summary>
    public DateTime endTime;

    /// <summary>
    /// 总时间
    /// </summary>
    public int totalSecond;

    public DateTime date;
}
