/*
 * Bridges calls from page script to the desktop client. openWebpage opens a server-relative path
 * in the default browser. transferMsg posts the user's id, name, picture and school to the server,
 * and the reply comes back through IClientPost.ClientPostResult. That reply is parsed, the stored
 * UserInfo is handed to UserMsgToServer, a login post is started, and GetUserInfoResForAldaDex
 * reads VIP and book-binding details and saves the raw reply locally. The m_IsSending flag links
 * these steps so only one request runs at a time; parse failures, non-matching replies and the
 * login or user-info failure events clear it.
 */
using LitJson;
using MagicTeacher;
using MagicTeacher.Models.Utils.Beans;
using BraneTor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

/// <summary>
/// JS回调类
/// </summary>
public class AgentForJS : IClientPost
{
	public void openWebpage(string sURL)
	{
		var url = "";
		// A null or empty path opens nothing and logs nothing.
		if (!string.IsNullOrEmpty(sURL))
		{
			// Joins the path to AldaDexLoginHeadURL with exactly one slash: "a/b" and "/a/b" both
			// become base + "/a/b".
			if (sURL.StartsWith("/"))
			{
				url = ChangeToServerUrl.AldaDexLoginHeadURL + sURL;
			}
			else
			{
				url = ChangeToServerUrl.AldaDexLoginHeadURL + "/" + sURL;
			}
			try
			{
				Uri uri;
				Uri baseUri;
				// The URL is opened only when it is absolute http or https and its host matches
				// the host of AldaDexLoginHeadURL, compared case-insensitively; a joined result
				// with another scheme or host, or a base that does not parse, only logs the
				// message.
				if (Uri.TryCreate(url, UriKind.Absolute, out uri)
					&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
					&& Uri.TryCreate(ChangeToServerUrl.AldaDexLoginHeadURL, UriKind.Absolute, out baseUri)
					&& string.Equals(uri.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase))
				{
					// Passes the URL to the shell, which opens it with the system's default
					// handler; any exception from the launch falls to the catch below and is only
					// logged.
					Process.Start(uri.AbsoluteUri);
				}
				else
				{
					LogHelper.Log("Url有问题");
				}
			}
			catch
			{
				LogHelper.Log("Url有问题");
			}
		}
	}
	/// <summary>
	/// Set while a getUserInfo request is outstanding, so overlapping calls from the page are
	/// dropped instead of sending a second request.
	/// </summary>
	private bool m_IsSending = false;
	public void transferMsg(string sUserID, string userName, string headPicStr, string schoolId)
	{
		// With no server connection the call is ignored and no flag changes.
		if (StartNetworkingSorting.Instance.IsConnectServer())
		{

			// The failure handlers are subscribed on the first connected call only, so repeated
			// calls don't stack duplicate handlers on the same events.
			if (!Init)
			{
				UserMsgToServer.Instance.userInfoToServer.OnGetUserInfoFailed += DoGetUserInfoFailed;
				UserMsgToServer.Instance.userLogonToServer.OnLoginFailedEvent += DoGetUserInfoFailed;
				Init = true;
			}
			if (m_IsSending)
			{
				return;
			}
			m_IsSending = true;

			if (string.IsNullOrEmpty(headPicStr))
				headPicStr = "";

			if (string.IsNullOrEmpty(userName))
				userName = "";

			// Kept for ClientPostResult, which hands it to UserMsgToServer once the reply parses.
			o_UserInfo = new UserInfo(null, headPicStr, null, sUserID, "123456", "", null);

			JsonData jdSend = new JsonData();
			jdSend["type"] = "getUserInfo";
			jdSend["userId"] = sUserID;
			jdSend["schoolId"] = schoolId;    //学校ID   2019.4.16
			jdSend["userHeadUrl"] = headPicStr;
			jdSend["userName"] = userName;

			var postString = jdSend.ToJson().ToString();
			var url = ChangeToServerUrl.GetNewUrl() + "wx/getUserInfo";
			// Passing this makes the server reply arrive in IClientPost.ClientPostResult.
			ClientToServer.Instance.SendMsg(url, postString, this);
		}
	}

	private bool Init = false;
	private UserInfo o_UserInfo;
	private void DoGetUserInfoFailed()
	{
		m_IsSending = false;
	}

	void IClientPost.ClientPostResult(string sRes)
	{
		JsonData jd = null;
		try
		{
			jd = JsonMapper.ToObject(sRes);
		}
		catch (Exception)
		{
			jd = null;
		}
		// An unparsable or empty reply releases the send flag so the page can call transferMsg
		// again.
		if (jd == null)
		{
			m_IsSending = false;
			return;
		}
		// The login runs before the reply is read: the stored UserInfo is set, the login post is
		// sent, and the VIP flag is reset to false so only a reply with wa_status of "1" turns it
		// back on.
		PromptingUser.Instance.ShowImageCirle("登录中", 3f);
		UserMsgToServer.Instance.SetUserInfo(o_UserInfo);
		UserMsgToServer.Instance.userLogonToServer.LoginInByPhonePost();
		UserMsgToServer.Instance.userInfoToServer.m_IsAldaDexLogin = true;
		UserMsgToServer.Instance.userInfoToServer.m_IsAldaDexVIP = false;
		GetUserInfoResForAldaDex(jd);
	}

	private void GetUserInfoResForAldaDex(JsonData jd)
	{
		// Only a reply with type getWXUserInfo and code "0" is processed; anything else falls
		// through to release the send flag at the end.
		if (jd["type"].ToString() == "getWXUserInfo" && jd["code"].ToString() == "0")
		{
			if (jd["data"]["result"]["app_user_id"] != null)
			{   //用户ID

			}
			if (jd["data"]["result"]["app_user_unionID"] != null)
			{   //微信unionID

			}
			string sWechatHeadPic = "";
			if (jd["data"]["result"]["app_user_headUrl"] != null)
			{   //微信头像路径
				sWechatHeadPic = jd["data"]["result"]["app_user_headUrl"].ToString();
			}
			string sWechatName = "";
			if (jd["data"]["result"]["app_user_wechatname"] != null)
			{   //微信昵称
				sWechatName = jd["data"]["result"]["app_user_wechatname"].ToString();
			}
			if (jd["data"]["result"]["app_user_name"] != null)
			{   //绑定的真实姓名

			}
			if (jd["data"]["result"]["app_user_phone"] != null)
			{   //绑定手机号码

			}
			if (jd["data"]["result"]["app_user_pass"] != null)
			{   //登陆密码

			}
			if (jd["data"]["result"]["app_user_flag"] != null)
			{   //用户状态

			}
			//比旧版微信增加了以下信息
			string sUserName = "";
			if (jd["data"]["result"]["user_info_nickname"] != null)
			{   //用户昵称
				sUserName = jd["data"]["result"]["user_info_nickname"].ToString();
			}
			if (JsonHelpTool.JsonDataContainsKey(jd["data"]["result"], "app_user_isbind"))
			{   //用户绑定标识 
			}
			// Starts as null when the nickname is empty and false otherwise; a non-empty
			// user_info_sex then overrides it: "1" gives true, any other value such as "2" or "0"
			// gives false.
			bool? isTeacher = sUserName == "" ? (bool?)null : false;
			if (jd["data"]["result"]["user_info_sex"] != null && !string.IsNullOrEmpty(jd["data"]["result"]["user_info_sex"].ToString()))
				//男 1 女 2  不选择 0
				isTeacher = jd["data"]["result"]["user_info_sex"].ToString() == "1" ? true : false;
			// Defaults to "1" when the reply has no grade value.
			string sUserGrade = "1";
			if (jd["data"]["result"]["user_info_grade"] != null)
			{   //年级

				sUserGrade = jd["data"]["result"]["user_info_grade"].ToString();
			}
			List<BindInfo> o_bindInfoList = new List<BindInfo>();

			PublisherTypeEnum nEditionID = ChangeToServerUrl.PublisherType;
			switch (nEditionID)
			{
				case PublisherTypeEnum.AldaDexTORRAVIO:
				case PublisherTypeEnum.AldaDexPEP:
					{
						// For these publisher types the binding list comes from wa_status instead
						// of bindInfo; without that key nothing is bound and VIP stays false.
						if (JsonHelpTool.JsonDataContainsKey(jd["data"]["result"], "wa_status"))
						{
							bool isVisitVip = jd["data"]["result"]["wa_status"] == null ? false : jd["data"]["result"]["wa_status"].ToString() == "1" ? true : false;
							if (JsonHelpTool.JsonDataContainsKey(jd["data"]["result"], "wx_user_headUrl"))
							{
								if (jd["data"]["result"]["wx_user_headUrl"] != null)
								{   //文轩头像地址图片
									UserMsgToServer.Instance.userInfoToServer.m_IsAldaDexHeadStr = jd["data"]["result"]["wx_user_headUrl"].ToString();
								}
								else
								{      //文轩头像地址图片
									UserMsgToServer.Instance.userInfoToServer.m_IsAldaDexHeadStr = "";
								}
							}

							// A VIP gets one BindInfo for every book in BookInfoList, each using
							// the fixed dateLimit formatted with the current culture.
							if (isVisitVip == true)
							{   //VIP访问权限设置
								UserMsgToServer.Instance.userInfoToServer.m_IsAldaDexVIP = true;
								DateTime dateLimit = new DateTime(2020, 5, 20);
								if (JsonHelpTool.JsonDataContainsKey(jd["data"]["result"], "wa_end_date"))
								{   //引用截止日期
									string sVIPEndTime = jd["data"]["result"]["wa_end_date"].ToString();
									// DateTime.Parse uses the current culture and throws
									// FormatException on text it cannot read.
									UserMsgToServer.Instance.userInfoToServer.m_VIPEndTime = DateTime.Parse(sVIPEndTime);
								}

								List<BookBean> versionsBookList = BookInfoList.GetInstance().bookList;
								for (int i = 0; i < versionsBookList.Count; i++)
								{
									string tempBookId = versionsBookList[i].bookId.ToString();
									string tempDateLimit = dateLimit.ToString();
									o_bindInfoList.Add(new BindInfo(tempBookId, tempDateLimit));
								}

							}
						}
					}
					break;
				default:
					{
						// Other publisher types build the list from the bindInfo array instead.
						o_bindInfoList = ReadBuidJson(jd);
					}
					break;
			}

			#region 文轩用户本地登录数据记录
			// The whole reply is saved unchanged as JSON for local login data.
			AldaDexLocalUserDataCtr.Instence.SaveData(jd.ToJson());
			#endregion

			// Closes the login prompt when user info is already present; otherwise it calls
			// LeaveScreenBatch.
			if (UserMsgToServer.Instance.userInfoToServer.m_GetUserInfoRes != null)
			{
				PromptingUser.Instance.Close();
			}
			else
			{
				GoogleAnalytics.Instance.LeaveScreenBatch();
			}
			// Returns without clearing m_IsSending, so after a successful reply further
			// transferMsg calls return early until a failure event fires.
			return;
		}
		m_IsSending = false;
	}

	/// <summary>
	/// 解析绑定的书本信息
	/// </summary>
	/// <param name="jd"></param>
	private List<BindInfo> ReadBuidJson(JsonData jd)
	{
		// Each bindInfo element yields one BindInfo from ac_book_code and ac_endTime, in array
		// order; a reply without bindInfo gives an empty list.
		var o_bindInfoList = new List<BindInfo>();
		if (JsonHelpTool.JsonDataContainsKey(jd["data"]["result"], "bindInfo"))
		{
			int iArrayLen = jd["data"]["result"]["bindInfo"].Count;
			for (int i = 0; i < iArrayLen; i++)
			{
				string sBookCode = jd["data"]["result"]["bindInfo"][i]["ac_book_code"].ToString();
				string sBookDeadLine = jd["data"]["result"]["bindInfo"][i]["ac_endTime"].ToString();
				o_bindInfoList.Add(new BindInfo(sBookCode, sBookDeadLine));
			}
		}
		return o_bindInfoList;
	}
}
