/*
 * Keeps analytics messages that could not be sent and posts them later through AnalyticsPost. On
 * construction it reads the saved file, posts each comma-separated entry and deletes the file.
 * While offline, WriteMsg adds a message to an in-memory list and rewrites the file with the whole
 * list; SendCurMsg later posts each listed message and clears both the list and the file.
 */
using BraneTor;
using System.Collections.Generic;
using System.IO;

public class GAMsgNotReachable
{
	public bool isHaveCurMsg { get; private set; }

	private string m_PathDirectory = "";
	private string m_FileName = "GAMsg.txt";
	private List<string> m_CurMsgList;
	private List<string> m_LocalMsgList;
	private string m_PostUrl;

	public GAMsgNotReachable(string url)
	{
		m_LocalMsgList = new List<string>();
		m_CurMsgList = new List<string>();
		m_PathDirectory = EnvironmentPath.persistentDataPath + "/GA/";
		m_PostUrl = url;
		ReadLocalMsg();
		SendLocalMsg();
	}

	/// <summary>
	/// 在连接不可达之前保存
	/// </summary>
	/// <param name="sMsg"></param>
	public void WriteMsg(string sMsg)
	{
		if (string.IsNullOrEmpty(sMsg))
			return;

		isHaveCurMsg = true;

		string msg = "";

		// The file is rebuilt from the whole list on every call, so writing "a" and then "b"
		// leaves it holding "a,b".
		m_CurMsgList.Add(sMsg);
		int length = m_CurMsgList.Count;
		for (int i = 0; i < length; i++)
		{
			msg += m_CurMsgList[i];

			if (i != length - 1)
			{
				msg += ",";
			}
		}
		//保存新的到本地
		if (!string.IsNullOrEmpty(msg))
		{
			WriteToLocal(msg);
		}

		LogHelper.Log("写入");
	}

	/// <summary>
	/// 发送此中途中的信息
	/// </summary>
	public void SendCurMsg()
	{
		if (!isHaveCurMsg)
			return;

		// Current messages are sent one post each. For example, "a" and "b" become two posts.
		string strPre = "";
		for (int i = 0; i < m_CurMsgList.Count; i++)
		{
			strPre = m_CurMsgList[i];
			if (!string.IsNullOrEmpty(strPre))
			{
				SendMsg(strPre);
			}
		}

		// ClearData also empties the loaded list and deletes the file, so saved entries are not
		// sent again on the next start.
		ClearData();

		LogHelper.Log("中途断网，续连后发送");
	}

	/// <summary>
	/// 初始化 发送本地数据
	/// </summary>
	private void SendLocalMsg()
	{
		if (m_LocalMsgList.Count == 0)
			return;

		for (int i = 0; i < m_LocalMsgList.Count; i++)
		{
			SendMsg(m_LocalMsgList[i]);
		}

		if (m_LocalMsgList.Count != 0)
		{
			ClearData();

			LogHelper.Log("初始，发送本地数据完成");
		}

	}

	/// <summary>
	/// 读取
	/// </summary>
	private void ReadLocalMsg()
	{
		string msg = FileHelper.ReadText(m_PathDirectory + m_FileName);
		if (!string.IsNullOrEmpty(msg))
		{
			// Entries are split on commas, matching the way WriteMsg joins them.
			string[] strArr = msg.Split(',');
			m_LocalMsgList.AddRange(strArr);
		}
	}

	/// <summary>
	/// 本地存储
	/// </summary>
	/// <param name="sData"></param>
	private void WriteToLocal(string sData)
	{
		string fullPath = m_PathDirectory + m_FileName;
		//判断path是否存在
		if (FileHelper.FileExists(fullPath))
		{
			File.Delete(fullPath);
		}

		//判断文件夹目录
		if (!Directory.Exists(m_PathDirectory))
		{
			Directory.CreateDirectory(m_PathDirectory);
		}

		StreamWriter str = File.CreateText(fullPath);
		str.WriteLine(sData);
		str.Close();
	}

	private void ClearData()
	{
		m_CurMsgList.Clear();
		m_LocalMsgList.Clear();
		string fullPath = m_PathDirectory + m_FileName;
		if (FileHelper.FileExists(fullPath))
		{
			File.Delete(fullPath);
		}
	}

	private void SendMsg(string sMsg)
	{
		new AnalyticsPost(m_PostUrl, sMsg);
	}

}
