/*
 * Creating the object issues an HTTP GET for the activity status URL, and when the download ends
 * the JSON reply is parsed. A reply whose type is getActivityStatus and whose data.activityStatus
 * is "1" sets the shared user-info flag to true.
 */
using System;
using BraneTor;

public class PEPActivityResponse : IClientPost
{
    Download.DownloadManager m_DownloadManager;
    public PEPActivityResponse()
	{
        m_DownloadManager = new Download.DownloadManager();
        m_DownloadManager.OnDownloadEnd += oDownloadManager_OnDownloadEnd;
        m_DownloadManager.StartHttpGET(ChangeToServerUrl.GetPEPActivityStatusUrl());
    }
    private void oDownloadManager_OnDownloadEnd(string sMsg)
    {
        ReadJson(sMsg);
    }

    private void ReadJson(string sMsg)
    {
        if (string.IsNullOrEmpty(sMsg))
            return;

        LitJson.JsonData myResponse = LitJson.JsonMapper.ToObject(sMsg);
        if (myResponse == null)
            return;
        if (myResponse["type"].ToString().Equals("getActivityStatus"))
        {
            string s = myResponse["data"]["activityStatus"].ToString();
            // Only the string "1" sets the flag; any other status leaves it as it was and never
            // resets it to false.
            if (s.Equals("1"))
            {
                UserMsgToServer.Instance.userInfoToServer.m_IsCanHavePEPActivity = true;
            }
        }
    }
    void IClientPost.ClientPostResult(string sRes)
    {
    }
}
