/*
 * Singleton that builds Google Analytics measurement-protocol strings for events, screen views and
 * timings, and sends each one through AnalyticsPost on its own background thread. Every string
 * starts from m_Url, which carries the protocol version, the tracking id and the device identifier
 * as client id. Event labels get the publisher type in front and an internal or external user tag
 * from GetUserType at the end. Batched calls go to GoogleAnalyticsBatches; LogEventBatch sends the
 * same event both batched and as a single hit.
 */
using BraneTor;
using System;
using System.Linq;
using System.Text;

public class GoogleAnalytics
{
	private const string m_TorravioGAID = "YOUR_GA_ID";

	

	private string m_Url = string.Empty;

	private string m_MsgEvent;

	private string m_Version;

	private string m_ide;

	GoogleAnalyticsBatches m_GaB;

	private static GoogleAnalytics s_Instance;

	/// <summary>
	/// Created on first access.
	/// </summary>
	public static GoogleAnalytics Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = new GoogleAnalytics();
			}
			return s_Instance;
		}
	}

	private GoogleAnalytics()
	{
		// The device identifier is appended directly after cid= as the client id.
		m_Url = "http://www.google-analytics.com/collect?v=1&tid=YOUR_GA_TRACKING_ID&cid=";

		m_Url += ApplicationInfo.deviceUniqueIdentifier;


		m_MsgEvent = m_Url + "&t=event";

		PublisherTypeEnum publisherTypeEnum = ChangeToServerUrl.PublisherType;
		string value = publisherTypeEnum.ToString();
		// Sent as the app version in screen views; a publisher type named X and version 1.0 give
		// "X-PC-1.0".
		m_Version = value + "-PC-" + ApplicationInfo.version;

		m_ide = ApplicationInfo.identifier;

		m_GaB = GoogleAnalyticsBatches.Instance;
	}

	public void OnClickLogin()
	{
		PublisherTypeEnum publisherTypeEnum = ChangeToServerUrl.PublisherType;
		string value = publisherTypeEnum.ToString();
		string userType = GetUserType();
		// el joins the publisher type, a fixed label and the user tag; ev is a fixed 100.
		string sParam = m_MsgEvent + "&ec=login&ea=click&el=" + value + "PC_登录注册-按钮点击-登录页-登录" + userType + "&ev=100";

		HttpPost(sParam);
	}

	public void OnClickRegister()
	{
		PublisherTypeEnum publisherTypeEnum = ChangeToServerUrl.PublisherType;
		string value = publisherTypeEnum.ToString();
		string userType = GetUserType();
		string sParam = m_MsgEvent + "&ec=Register&ea=click&el=" + value + "PC_登录注册-按钮点击-注册页-注册" + userType + "&ev=100";
		HttpPost(sParam);
	}

	#region LogEventBatch
	public void LogEventBatch(string sEventLabel)
	{
		PublisherTypeEnum publisherTypeEnum = ChangeToServerUrl.PublisherType;
		string value = publisherTypeEnum.ToString();
		string userType = GetUserType();
		string eventLabel = value + sEventLabel + userType;

		// The same label goes to the batch sender with value 1 and, through LogEvent, out as an
		// immediate hit.
		m_GaB.LogEventBatch(EventCategory.常规事件.ToString(), "click", eventLabel, 1L);
		LogEvent(EventCategory.常规事件, eventLabel, 1);
	}

	private void LogEvent(EventCategory eventCategory, string eventLabel, int value = 1)
	{
		string value2 = eventCategory.ToString();
		LogEvent(value2, "click", eventLabel, value);
	}

	/// <summary>
	/// Appends ec, ea, el and ev to the event URL; the action written is always click, whatever
	/// eventAction holds.
	/// </summary>
	private void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(m_MsgEvent);
		stringBuilder.Append("&ec=");
		stringBuilder.Append(eventCategory);
		stringBuilder.Append("&ea=click");
		stringBuilder.Append("&el=");
		stringBuilder.Append(eventLabel);
		stringBuilder.Append("&ev=");
		stringBuilder.Append(value);
		HttpPost(stringBuilder.ToString());
	}
	#endregion

	#region EnterScreen
	/// <summary>
	/// Stored by EnterScreen, so LeaveScreen can report how long that panel was shown.
	/// </summary>
	private DateTime mEnterPageTime;

	private bool mEnterScreen;

	private PanelType mHadEnterPanelType;

	private string mHadEnterPanelName;

	private string mHadEnterPanelSupplimentalDes;

	public void EnterScreen(PanelType panelType, string panelName, string supplimentalDescription)
	{
		mEnterPageTime = DateTime.Now;
		mEnterScreen = true;
		string value = panelType.ToString();
		mHadEnterPanelType = panelType;
		mHadEnterPanelName = panelName;
		mHadEnterPanelSupplimentalDes = supplimentalDescription;
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(m_Url);
		stringBuilder.Append("&t=screenview");
		stringBuilder.Append("&an=mgpc");
		stringBuilder.Append("&av=");
		stringBuilder.Append(m_Version);
		stringBuilder.Append("&aid=");
		stringBuilder.Append(m_ide);
		// cd is the panel type name, the panel name and the description joined with no separator.
		stringBuilder.Append("&cd=");
		stringBuilder.Append(value);
		stringBuilder.Append(panelName);
		stringBuilder.Append(supplimentalDescription);
		HttpPost(stringBuilder.ToString());
	}

	private void LeaveScreen()
	{
		if (mEnterScreen)
		{
			// Whole seconds since EnterScreen; the cast truncates, so 9.8 s is sent as 9.
			long timingInterval = (long)(DateTime.Now - mEnterPageTime).TotalSeconds;
			string value = mHadEnterPanelType.ToString();
			LogTiming(value, timingInterval, mHadEnterPanelName, "离开");
			mEnterScreen = false;
		}
	}

	/// <summary>
	/// Measures from the last EnterScreen time but labels the timing with the panel passed here.
	/// </summary>
	private void LeaveScreen(PanelType panelType, string panelName, string supplimentalDescription)
	{
		long timingInterval = (long)(DateTime.Now - mEnterPageTime).TotalSeconds;
		string value = panelType.ToString();
		LogTiming(value, timingInterval, panelName, supplimentalDescription);
		mEnterScreen = false;
	}
	#endregion

	#region EnterScreenBatch

	public void EnterScreenBatch(PanelType panelType, string panelName, string supplimentalDescription)
	{
		m_GaB.EnterScreenBatch(panelType, panelName, supplimentalDescription);
	}

	public void LeaveAndEnterScreenBatch(PanelType panelType, string panelName, string supplimentalDescription)
	{
		// Closes the current batched screen before opening the next one; the user tag is appended
		// to the description.
		LeaveScreenBatch();
		string userType = GetUserType();
		EnterScreenBatch(panelType, panelName, supplimentalDescription + userType);
	}

	public void LeaveScreenBatch()
	{
		m_GaB.LeaveScreenBatch();
	}
	#endregion

	/// <summary>
	/// Timing hit: utc is the category, utv the name, utt the interval and utl the label.
	/// </summary>
	private void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(m_Url);
		stringBuilder.Append("&t=timing");
		stringBuilder.Append("&utc=");
		stringBuilder.Append(timingCategory);
		stringBuilder.Append("&utv=");
		stringBuilder.Append(timingName);
		stringBuilder.Append("&utt=");
		stringBuilder.Append(timingInterval);
		stringBuilder.Append("&utl=");
		stringBuilder.Append(timingLabel);
		HttpPost(stringBuilder.ToString());
	}

	/// <summary>
	/// Every hit is POSTed as the body to m_Url, with a new background thread per call.
	/// </summary>
	private void HttpPost(string sParamData)
	{
		new AnalyticsPost(m_Url, sParamData);
	}

	/// <summary>
	/// 获取用户类型
	/// </summary>
	/// <returns>内部用户（超级用户）  外部用户</returns>
	private string GetUserType()
	{
		// Defaults to external when no local user info is loaded; it is internal only when
		// app_user_is_internal equals 1.
		bool bIsInternalUser = false;
		if (LocalUserInfoController.Instance != null && LocalUserInfoController.Instance.localUserInfo != null)
		{
			UserInfo userInfo = LocalUserInfoController.Instance.localUserInfo;
			bIsInternalUser = userInfo.app_user_is_internal == 1;
		}
		string sValue = bIsInternalUser ? "内部用户" : "外部用户";
		return " --" + sValue;
	}
}
