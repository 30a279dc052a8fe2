/*
 * Collects Google Analytics hits and local session-time records for the app. Screen views,
 * screen-leave timings and click events are appended as newline-separated query strings to one
 * shared StringBuilder, and m_SumNum counts them. SendMsg posts the whole buffer to the batch
 * endpoint when the count equals BatchNum and resets the count, so the next hit starts a fresh
 * buffer. Click events also record long idle gaps. On app exit, QuitSave hands any unsent hits to
 * GAMsgNotReachable and writes the gaps plus a login-to-exit session as JSON to a local file,
 * which DealSessionDataPrepareSend later reads, checks and posts to a user-behavior server.
 */
using BraneTor;
using MagicTeacher;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class GoogleAnalyticsBatches : IClientPost
{
	private const string m_Url = "http://www.google-analytics.com/batch?";

	private const string m_TorravioGAID = "XXXXXXXXX";

	/// <summary>
	/// Created on the first read of Instance; the constructor is also public, and each instance it
	/// builds subscribes its own QuitSave to the app exit event.
	/// </summary>
	private static GoogleAnalyticsBatches s_Instance;

	/// <summary>
	/// Prefix shared by every hit line; the constructor rebuilds it with the device identifier
	/// appended as the client id.
	/// </summary>
	private string m_Head = "v=1&tid=UA-XXXXXXXXX-1&cid=";

	/// <summary>
	/// Hits per posted batch, kept in 0..18 by SetBatchNum; SendMsg tests for equality, so the
	/// count has to land on this value exactly.
	/// </summary>
	private int BatchNum = 12;

	/// <summary>
	/// Region and school codes copied into both the saved session JSON and the posted payload; they
	/// stay empty unless set from outside.
	/// </summary>
	public string prn_CodeStr = "";

	public string city_CodeStr = "";

	public string area_CodeStr = "";

	public string school_CodeStr = "";

	private string m_Version;

	private string m_ide;

	/// <summary>
	/// Pending hit lines; once the count is back to 0, the next hit replaces this builder, dropping
	/// text that was already posted.
	/// </summary>
	private StringBuilder m_SbMsg;

	private int m_SumNum;

	/// <summary>
	/// State of the open screen, set by EnterScreen and read by LeaveScreenBatch to build its
	/// timing hit.
	/// </summary>
	private DateTime mEnterPageTime;

	private bool mEnterScreen;

	private PanelType mHadEnterPanelType;

	private string mHadEnterPanelName;

	private string mHadEnterPanelSupplimentalDes;

	private GAMsgNotReachable m_GAMsgNotReachable;

	/// <summary>
	/// Idle gap in seconds (30 minutes); a longer gap between two click events is stored as its own
	/// session entry.
	/// </summary>
	private readonly int m_CheckSessionLength = 1800;

	/// <summary>
	/// Gap entries gathered during the run; DealSessionDataCollectionEnd adds the login-to-exit
	/// entry and saves the whole list.
	/// </summary>
	private List<SessionDataClass> m_AllSessionDataList = new List<SessionDataClass>();

	private string m_PathDirectory = "";

	private string m_FileName = "DIYGACollectionMsg.txt";

	private DateTime m_LoginTime;

	private DateTime m_ExitTime;

	private DateTime m_LastClickTime;

	private DateTime m_CurrentClickTime;

	public static GoogleAnalyticsBatches Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = new GoogleAnalyticsBatches();
			}
			return s_Instance;
		}
	}

	/// <summary>
	/// Builds the fixed hit fields once and hooks QuitSave to app exit. The last click time starts
	/// at login, so the first click measures its gap from startup.
	/// </summary>
	public GoogleAnalyticsBatches()
	{
		m_Head = "v=1&tid=UA-XXXXXXXXX-1&cid=" + ApplicationInfo.deviceUniqueIdentifier;
		m_Version = ChangeToServerUrl.PublisherType.ToString() + "-PC-" + ApplicationInfo.version;
		m_ide = ApplicationInfo.identifier;
		m_GAMsgNotReachable = new GAMsgNotReachable("http://www.google-analytics.com/batch?");
		MagicTeacher.App.instence.OnAppOnExit += QuitSave;
		m_PathDirectory = EnvironmentPath.persistentDataPath + "/DIYGACollection/";
		m_LoginTime = DateTime.Now;
		m_LastClickTime = m_LoginTime;
	}

	/// <summary>
	/// Clamps to 0..18, e.g. 25 becomes 18 and -3 becomes 0. The counter is at least 1 when SendMsg
	/// checks it, so with 0 no batch is posted by count.
	/// </summary>
	public void SetBatchNum(int Num)
	{
		if (Num < 0)
		{
			Num = 0;
		}
		if (Num > 18)
		{
			Num = 18;
		}
		BatchNum = Num;
	}

	/// <summary>
	/// Does nothing while a screen is already open, so a second enter without a leave adds no hit.
	/// The first hit of a batch gets a new buffer before EnterScreen appends to it.
	/// </summary>
	public void EnterScreenBatch(PanelType panelType, string panelName, string supplimentalDescription)
	{
		if (!mEnterScreen)
		{
			mEnterScreen = true;
			if (m_SumNum == 0)
			{
				m_SbMsg = new StringBuilder(3000);
			}
			EnterScreen(panelType, panelName, supplimentalDescription);
			m_SumNum++;
			SendMsg();
		}
	}

	/// <summary>
	/// Acts only after an enter. Time on screen is truncated to whole seconds (95.8 s gives 95) and
	/// sent as a timing hit under the entered panel's type and name.
	/// </summary>
	public void LeaveScreenBatch()
	{
		if (mEnterScreen)
		{
			if (m_SumNum == 0)
			{
				m_SbMsg = new StringBuilder(3000);
			}
			long totalSeconds = (long)(DateTime.Now - mEnterPageTime).TotalSeconds;
			string timingCategory = mHadEnterPanelType.ToString();
			LogTiming(timingCategory, totalSeconds, mHadEnterPanelName, "离开");
			mEnterScreen = false;
			m_SumNum++;
			SendMsg();
		}
	}

	/// <summary>
	/// Deletes any existing file before writing, so only the latest save survives; the directory is
	/// created first when missing.
	/// </summary>
	private void WriteToLocal(string sData)
	{
		string text = m_PathDirectory + m_FileName;
		LogHelper.LogError("下载的路径是  =" + text);
		if (FileHelper.FileExists(text))
		{
			File.Delete(text);
		}
		if (!Directory.Exists(m_PathDirectory))
		{
			Directory.CreateDirectory(m_PathDirectory);
		}
		StreamWriter streamWriter = File.CreateText(text);
		streamWriter.WriteLine(sData);
		streamWriter.Close();
	}

	/// <summary>
	/// Sends nothing when the read text is null or empty, does not parse to an object, or fails
	/// JudgeDataIsValid. The region codes come from the current fields, not from the file. Each
	/// entry goes under sessionData keyed by its index as a string ("0", "1", ...). Times are
	/// written as year/month/day hour:minute:second without zero padding, so a single-digit minute
	/// stays one digit. The reply returns through ClientPostResult.
	/// </summary>
	public void DealSessionDataPrepareSend()
	{
		string text = FileHelper.ReadText(m_PathDirectory + m_FileName);
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		SessionDataRootClass sessionDataRootClass = JsonConvert.DeserializeObject<SessionDataRootClass>(text);
		if (sessionDataRootClass == null || !JudgeDataIsValid(sessionDataRootClass))
		{
			return;
		}
		string text2 = ChangeToServerUrl.GetServerUrl() + "/api/UsingInfo/add";
		if (ChangeToServerUrl.isTorravioPublisher)
		{
			text2 = "http://userbehavior.example:83/api/userBehavior/torravio/add";
		}
		else
		{
			text2 = "http://userbehavior.example:83/api/userBehavior/pep/add";
		}
		LitJson.JsonData jsonData = new LitJson.JsonData();
		jsonData["type"] = "addUserBehavior";
		jsonData["userId"] = sessionDataRootClass.userId;
		jsonData["clientId"] = sessionDataRootClass.clientId;
		jsonData["deviceId"] = sessionDataRootClass.deviceId;
		jsonData["pressId"] = sessionDataRootClass.pressId;
		jsonData["versionId"] = sessionDataRootClass.versionId;
		jsonData["userIsBind"] = sessionDataRootClass.userIsBind;
		jsonData["prnCode"] = prn_CodeStr;
		jsonData["cityCode"] = city_CodeStr;
		jsonData["disCode"] = area_CodeStr;
		jsonData["schoolCode"] = school_CodeStr;
		jsonData["sessionData"] = new LitJson.JsonData();
		List<SessionDataClass> sessionDataList = sessionDataRootClass.sessionDataList;
		for (int i = 0; i < sessionDataList.Count; i++)
		{
			string text3 = i.ToString();
			jsonData["sessionData"][text3] = new LitJson.JsonData();
			DateTime beginTime = sessionDataList[i].beginTime;
			string text4 = beginTime.Year + "/" + beginTime.Month + "/" + beginTime.Day + " " + beginTime.Hour + ":" + beginTime.Minute + ":" + beginTime.Second;
			jsonData["sessionData"][text3]["beginTime"] = text4;
			DateTime endTime = sessionDataList[i].endTime;
			string text5 = endTime.Year + "/" + endTime.Month + "/" + endTime.Day + " " + endTime.Hour + ":" + endTime.Minute + ":" + endTime.Second;
			jsonData["sessionData"][text3]["endTime"] = text5;
			string text6 = sessionDataList[i].totalSecond.ToString();
			jsonData["sessionData"][text3]["duration"] = text6;
			DateTime date = sessionDataList[i].date;
			string text7 = date.Year + "/" + date.Month + "/" + date.Day + " " + date.Hour + ":" + date.Minute + ":" + date.Second;
			jsonData["sessionData"][text3]["date"] = text7;
		}
		string sMsg = jsonData.ToJson().ToString();
		ClientToServer.Instance.SendMsg(text2, sMsg, this, null);
	}

	/// <summary>
	/// Returns false at the first failed check: an empty userId, or any entry whose begin, end or
	/// date year is 1 or less (the DateTime default), or whose totalSecond is 1 or less. An empty
	/// list with a userId passes.
	/// </summary>
	private bool JudgeDataIsValid(SessionDataRootClass oSessionDataRootClass)
	{
		bool result = false;
		new LitJson.JsonData();
		string text = oSessionDataRootClass.userId;
		if (string.IsNullOrEmpty(text))
		{
			return result;
		}
		List<SessionDataClass> sessionDataList = oSessionDataRootClass.sessionDataList;
		for (int i = 0; i < sessionDataList.Count; i++)
		{
			DateTime beginTime = sessionDataList[i].beginTime;
			if (beginTime.Year <= 1)
			{
				return result;
			}
			if (beginTime.Month < 1)
			{
				return result;
			}
			if (beginTime.Day < 1)
			{
				return result;
			}
			DateTime endTime = sessionDataList[i].endTime;
			if (endTime.Year <= 1)
			{
				return result;
			}
			if (endTime.Month < 1)
			{
				return result;
			}
			if (endTime.Day < 1)
			{
				return result;
			}
			if (sessionDataList[i].totalSecond <= 1)
			{
				return result;
			}
			sessionDataList[i].totalSecond.ToString();
			DateTime date = sessionDataList[i].date;
			if (date.Year <= 1)
			{
				return result;
			}
			if (date.Month < 1)
			{
				return result;
			}
			if (date.Day < 1)
			{
				return result;
			}
		}
		result = true;
		return result;
	}

	/// <summary>
	/// Rounds to whole seconds with Convert.ToInt32 and caps at 7200. A login at 9:00 and an exit
	/// at 12:30 gives 12600, which is reported as 7200. A negative span, e.g. after a clock change,
	/// is not capped.
	/// </summary>
	private int CalcSpanSeconds(DateTime oBeginTime, DateTime oEndTime)
	{
		TimeSpan timeSpan = oEndTime - oBeginTime;
		return Math.Min(Convert.ToInt32(timeSpan.TotalSeconds), 7200);
	}

	/// <summary>
	/// Runs after each click event. Last click 10:00 and this click 10:45 gives 2700, which is
	/// above 1800, so an entry is stored. A 20-minute gap gives 1200 and no entry. The last click
	/// time moves forward either way.
	/// </summary>
	private void DealSessionDataCollection()
	{
		m_CurrentClickTime = DateTime.Now;
		int num = CalcSpanSeconds(m_LastClickTime, m_CurrentClickTime);
		if (num > m_CheckSessionLength)
		{
			SessionDataClass sessionDataClass = new SessionDataClass();
			sessionDataClass.beginTime = m_LastClickTime;
			sessionDataClass.endTime = m_CurrentClickTime;
			sessionDataClass.totalSecond = num;
			sessionDataClass.date = DateTime.Today;
			m_AllSessionDataList.Add(sessionDataClass);
		}
		m_LastClickTime = m_CurrentClickTime;
	}

	/// <summary>
	/// Adds one entry from login to exit, also capped at 7200 seconds. It then stores the user,
	/// device, codes and the whole list as JSON through WriteToLocal, skipping the write if
	/// serialization gives an empty string.
	/// </summary>
	private void DealSessionDataCollectionEnd()
	{
		m_ExitTime = DateTime.Now;
		int num = CalcSpanSeconds(m_LoginTime, m_ExitTime);
		SessionDataClass sessionDataClass = new SessionDataClass();
		sessionDataClass.beginTime = m_LoginTime;
		sessionDataClass.endTime = m_ExitTime;
		sessionDataClass.totalSecond = num;
		sessionDataClass.date = DateTime.Today;
		m_AllSessionDataList.Add(sessionDataClass);
		SessionDataRootClass sessionDataRootClass = new SessionDataRootClass();
		UserInfo localUserInfo = LocalUserInfoController.Instance.localUserInfo;
		sessionDataRootClass.type = "addUserBehavior";
		sessionDataRootClass.phoneNum = localUserInfo.phoneNum;
		sessionDataRootClass.prnCode = prn_CodeStr;
		sessionDataRootClass.cityCode = city_CodeStr;
		sessionDataRootClass.areaCode = area_CodeStr;
		sessionDataRootClass.schoolCode = school_CodeStr;
		sessionDataRootClass.userId = localUserInfo.appUserID;
		// clientId and versionId are fixed at "2".
		sessionDataRootClass.clientId = "2";
		sessionDataRootClass.deviceId = localUserInfo.deviceID;
		// pressId is "1" for the Torravio publisher and "2" for any other. userIsBind below is "2"
		// when bound and "1" when not.
		sessionDataRootClass.pressId = ((!ChangeToServerUrl.isTorravioPublisher) ? "2" : "1");
		sessionDataRootClass.versionId = "2";
		sessionDataRootClass.userIsBind = (localUserInfo.hasBinding ? "2" : "1");
		sessionDataRootClass.sessionDataList = m_AllSessionDataList;
		string text = JsonConvert.SerializeObject(sessionDataRootClass);
		if (!string.IsNullOrEmpty(text))
		{
			WriteToLocal(text);
		}
	}

	/// <summary>
	/// Receives the reply to the session-data post; nothing is done with it.
	/// </summary>
	void IClientPost.ClientPostResult(string sRes)
	{
	}

	/// <summary>
	/// The action field is always "click". Every line here, even the first in a buffer, starts with
	/// a newline. Idle-gap tracking is updated after the batch check.
	/// </summary>
	public void LogEventBatch(string eventCategory, string eventAction, string eventLabel, long value)
	{
		if (m_SumNum == 0)
		{
			m_SbMsg = new StringBuilder(6000);
		}
		m_SbMsg.Append("\n");
		m_SbMsg.Append(m_Head);
		m_SbMsg.Append("&t=event");
		m_SbMsg.Append("&ec=");
		m_SbMsg.Append(eventCategory);
		m_SbMsg.Append("&ea=click");
		m_SbMsg.Append("&el=");
		m_SbMsg.Append(eventLabel);
		m_SbMsg.Append("&ev=");
		m_SbMsg.Append(value.ToString());
		m_SumNum++;
		SendMsg();
		DealSessionDataCollection();
	}

	/// <summary>
	/// Stores the open screen's time and identity for LeaveScreenBatch, then appends a screenview
	/// hit. The cd value joins the converted panel type, panel name and description with no
	/// separator, and a newline comes first only when hits are already pending.
	/// </summary>
	private void EnterScreen(PanelType panelType, string panelName, string supplimentalDescription)
	{
		mEnterPageTime = DateTime.Now;
		mEnterScreen = true;
		string text = PanelTypeConversionGAStr.Conversion(panelType);
		mHadEnterPanelType = panelType;
		mHadEnterPanelName = panelName;
		mHadEnterPanelSupplimentalDes = supplimentalDescription;
		if (m_SumNum != 0)
		{
			m_SbMsg.Append("\n");
		}
		m_SbMsg.Append(m_Head);
		m_SbMsg.Append("&t=screenview");
		m_SbMsg.Append("&an=mgpc");
		m_SbMsg.Append("&av=");
		m_SbMsg.Append(m_Version);
		m_SbMsg.Append("&aid=");
		m_SbMsg.Append(m_ide);
		m_SbMsg.Append("&cd=");
		m_SbMsg.Append(text);
		m_SbMsg.Append(panelName);
		m_SbMsg.Append(supplimentalDescription);
	}

	/// <summary>
	/// Fields are utc category, utv name, utt interval in seconds and utl label. m_SbMsg must
	/// already exist when this is called.
	/// </summary>
	private void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
	{
		m_SbMsg.Append("\n");
		m_SbMsg.Append(m_Head);
		m_SbMsg.Append("&t=timing");
		m_SbMsg.Append("&utc=");
		m_SbMsg.Append(timingCategory);
		m_SbMsg.Append("&utv=");
		m_SbMsg.Append(timingName);
		m_SbMsg.Append("&utt=");
		m_SbMsg.Append(timingInterval);
		m_SbMsg.Append("&utl=");
		m_SbMsg.Append(timingLabel);
	}

	/// <summary>
	/// Posts and resets the count only on an exact match; the buffer is replaced later, when the
	/// next hit sees a zero count.
	/// </summary>
	private void SendMsg()
	{
		if (m_SumNum == BatchNum)
		{
			HttpPost("http://www.google-analytics.com/batch?", m_SbMsg.ToString());
			m_SumNum = 0;
		}
	}

	/// <summary>
	/// Pending hits go to GAMsgNotReachable only when there are some and a buffer exists; session
	/// data is saved on every call.
	/// </summary>
	public void QuitSave()
	{
		if (m_SumNum != 0 && m_SbMsg != null)
		{
			m_GAMsgNotReachable.WriteMsg(m_SbMsg.ToString());
		}
		DealSessionDataCollectionEnd();
	}

	/// <summary>
	/// Keeps no reference to the AnalyticsPost; the post relies on its constructor alone.
	/// </summary>
	private void HttpPost(string sUrl, string sParamData)
	{
		new AnalyticsPost(sUrl, sParamData);
	}
}
