/*
 * Fetches the book list from the server, downloads each book's JSON and hands it to BookMessage,
 * then raises OnBookMsgWaitingRes. Start either loads the saved files in local mode, or posts a
 * request through ClientToServer with this object as the IClientPost receiver. ClientPostResult
 * then saves book.json, rebuilds the version list and starts one download per book. DoDownloadEnd
 * counts completions, and at the last one it adds every book whose text arrived and sets
 * isDownFinsh. A reply that is empty text or not JSON opens a retry dialog instead.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;
using BraneTor;
using Download;
using LitJson;
using MagicTeacher;
using MagicTeacher.Models;

#endregion

namespace BraneTor
{
	/**
     * 获得课件类
     **/
	public class GetCoursewareToServer : IClientPost
	{
		public delegate void BookMsgWaiting();

		private BookMsgWaiting m_BookMsgWaiting;
		/// <summary>
		/// Sent as versionCode only when ChangeToServerUrl.isTestVerson is false.
		/// </summary>
		public readonly string coursewareVersion = "1.0";

		/// <summary>
		/// Set once every download of a run has reported back; no method here resets it.
		/// </summary>
		public bool isDownFinsh { get; private set; }

		private string m_BookDerPath = "";

		private int m_DownBookNum;
		private DownloadManager m_DownloadManager;
		private int m_BookCount;
		private string m_Url;
		private static GetCoursewareToServer s_Instance;

		public static GetCoursewareToServer Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new GetCoursewareToServer();
				}
				return s_Instance;
			}
		}

		/// <summary>
		/// Add and remove work without a lock. The combined delegate is stored only if the field
		/// still holds the value that was read; otherwise the loop retries with the newer value.
		/// </summary>
		public event BookMsgWaiting OnBookMsgWaitingRes
		{
			add
			{
				BookMsgWaiting bookMsgWaiting = m_BookMsgWaiting;
				BookMsgWaiting bookMsgWaiting2;
				do
				{
					bookMsgWaiting2 = bookMsgWaiting;
					var value2 = (BookMsgWaiting)Delegate.Combine(bookMsgWaiting2, value);
                    bookMsgWaiting = Interlocked.CompareExchange<BookMsgWaiting>(ref m_BookMsgWaiting, value2, bookMsgWaiting2);
				}
				while (bookMsgWaiting != bookMsgWaiting2);
			}
			remove
			{
				BookMsgWaiting bookMsgWaiting = m_BookMsgWaiting;
				BookMsgWaiting bookMsgWaiting2;
				do
				{
					bookMsgWaiting2 = bookMsgWaiting;
					var value2 = (BookMsgWaiting)Delegate.Remove(bookMsgWaiting2, value);
                    bookMsgWaiting = Interlocked.CompareExchange<BookMsgWaiting>(ref m_BookMsgWaiting, value2, bookMsgWaiting2);
				}
				while (bookMsgWaiting != bookMsgWaiting2);
			}
		}

		public CoursewareDetailsToServer coursewareDetailsToServer { get; private set; }

		private GetCoursewareToServer()
		{
			coursewareDetailsToServer = new CoursewareDetailsToServer();
		}

		public void Start()
		{
			// Local mode skips the network and raises the event right after the saved files are
			// read.
			if (StartNetworkingSorting.Instance.isLocalMode)
			{
				BookMessage.Instance.LoadLocalBookMsg();
				if (m_BookMsgWaiting != null)
				{
					m_BookMsgWaiting();
				}

				PromptingUser.Instance.Close();

				return;
			}

			m_BookDerPath = BookMessage.Instance.GetBookDirectoryPath();
			m_DownloadManager = new DownloadManager();

			// isTestVerson must be set before CheckForServer reads it.
			ChangeToServerUrl.SetIsTestVerson();
			m_Url = ChangeToServerUrl.GetUrlForPPT();
			OpenGetPPT();
		}

		public void OpenGetPPT()
		{
			CheckForServer(-1);
		}

		public void ClientPostResult(string sRes)
		{
			LogHelper.Log("Courseware---ClientPostResult--" + sRes);

			if (!string.IsNullOrEmpty(sRes))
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

				//先读取到数据 再去下载
				if (jd == null)
				{
					GetPPTLost();
					return;
				}

				ReadVerisonMsg(jd);
			}
			else
			{
				GetPPTLost();
			}
		}

		/// <summary>
		/// Holds one result per started download, keyed by book id; DoDownloadEnd reads all of them
		/// once the count is reached.
		/// </summary>
		private List<DownloadTextResult> m_DownloadTextResults = new List<DownloadTextResult>();

		private void GetPPTLost()
		{
			MainWindow.instance.ShowGetPPTLost(OnClickPPTLost);
			PromptingUser.Instance.Close();
		}

		private void OnClickPPTLost(string sBtn)
		{
			// Only a button whose text contains PPT sends the request again; other buttons do
			// nothing here.
			if (sBtn.Contains("PPT"))
			{
				OpenGetPPT();
			}
		}

		private void ReadVerisonMsg(JsonData jd)
		{
			// An empty array stops here: no download starts and the event is not raised.
			if (jd.Count > 0)
			{
				m_BookCount = jd.Count;

				// Saving book.json first lets LoadLocalBookMsg rebuild the list later without the
				// server.
				FileHelper.WriteJson("bookFile", jd.ToJson(), "book.json");

				//读取到信息 开始下载
				if (BookMessage.Instance.AddBookVerInfo(jd) == m_BookCount)
				{
					DownBookAllMsg();
				}
			}
		}

		private void DownBookAllMsg()
		{
			m_DownBookNum = 0;
			m_BookCount = BookMessage.Instance.bookVerInfoList.Count;
			for (int i = m_BookCount, j = 0; j < i; j++)
			{
				var oBookInfo = BookMessage.Instance.bookVerInfoList[j];
				var url = oBookInfo.mUrl;
				var fileName = FileHelper.FileNameFromUrl(url);
				LogHelper.Log("开始下载" + fileName);
				var oDownloadTextResult = new DownloadTextResult();
				oDownloadTextResult.key = oBookInfo.mBookID;
				// Each book's text is saved to bookFile/<id>.json and also kept in its result
				// object.
				m_DownloadManager.StartHttpGetString(url, m_BookDerPath + oBookInfo.mBookID + ".json", oDownloadTextResult, DoDownloadEnd);
				m_DownloadTextResults.Add(oDownloadTextResult);

				if (j == 0)
				{
					PromptingUser.Instance.ShowImageCirle("加载中", 3f);
				}
			}
		}

		private void DoDownloadEnd(string sMsg)
		{
			// The lock keeps the increment and the check together when callbacks overlap. With 3
			// books, for example, only the third callback parses the results and raises the event.
			lock (this)
			{
				m_DownBookNum++;
				LogHelper.Log("m_DownBookNum:" + m_DownBookNum);
				if (m_DownBookNum == m_BookCount)
				{
					PromptingUser.Instance.Close();
					LogHelper.Log("wanle" + m_DownBookNum);
					LogHelper.Log(m_DownloadTextResults[0].value);
					for (var i = 0; i < m_DownloadTextResults.Count; i++)
					{
						// A failed book file has no text and is skipped.
						var jd = m_DownloadTextResults[i].value == null ? null : JsonMapper.ToObject(m_DownloadTextResults[i].value);
						if (jd != null)
						{
							BookMessage.Instance.AddBookMessage(jd, m_DownloadTextResults[i].key);
						}
					}

					isDownFinsh = true;
					if (m_BookMsgWaiting != null)
					{
						m_BookMsgWaiting();
					}
				}
			}
		}

		private void CheckForServer(int maxid)
		{
			// The argument is overwritten, so the query always carries maxid=-1.
			maxid = -1;
			var sb = new System.Text.StringBuilder();
			sb.Append("maxid=");
			sb.Append(maxid);
			sb.Append("&userId=");
			sb.Append(UserMsgToServer.Instance.userInfo.appUserID);

			if (!ChangeToServerUrl.isTestVerson)
			{
				sb.Append("&versionCode=");
				sb.Append(coursewareVersion);
			}

			LogHelper.Log("请求书");

			ClientToServer.Instance.SendMsgOld(m_Url, sb.ToString(), this);
			PromptingUser.Instance.ShowImageCirle("加载中", 3f);
		}

		/// <summary>
		/// Stores the id as a JSON object with a maxid member in the file m.n and caches it in
		/// m_MaxID.
		/// </summary>
		private void SetMaxID(string sMaxID)
		{
			var jd = new JsonData();
			jd["maxid"] = sMaxID;
			m_MaxID = sMaxID;
			FileHelper.WriteText(GetMaxIDFilePath(), jd.ToJson());
		}

		private string GetMaxIDFilePath()
		{
			return BookMessage.Instance.GetBookDirectoryPath() + "m.n";
		}

		private string m_MaxID = string.Empty;

		private string LoadMaxID()
		{
			// Only the first call with an empty cache reads m.n; later calls return the cached
			// value.
			if (string.IsNullOrEmpty(m_MaxID))
			{
				var sJson = FileHelper.ReadText(GetMaxIDFilePath());
				var jd = JsonMapper.ToObject(sJson);
				m_MaxID = jd["maxid"].ToString();
			}

			return m_MaxID;
		}
	}
}
