/*
 * Sends one JSON POST per instance on a background thread that the constructor starts, keeps the
 * response body in result and raises OnAnalyticsPostRes with it. An empty or null URL means no
 * thread and no request.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class AnalyticsPost
{
	public delegate void AnalyticsPostRes(string sRes);

	private string m_Url;

	private string m_ParamData;

	public string result { get; private set; }

	public event AnalyticsPostRes OnAnalyticsPostRes;

	public AnalyticsPost(string sUrl, string sMsg)
	{
		if (!string.IsNullOrEmpty(sUrl))
		{
			this.m_Url = sUrl;
			this.m_ParamData = sMsg;
			Thread thread = new Thread(HttpPost);
			thread.IsBackground = true;
			thread.Start();
		}
	}

	private void HttpPost()
	{
		// Reset first, so a failed request reports an empty string; the event below still fires
		// after an exception.
		result = string.Empty;
		try
		{
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(this.m_Url);
			httpWebRequest.Method = "POST";
			httpWebRequest.ContentType = "application/json";
			// ContentLength is the UTF-8 byte count, which matches what StreamWriter writes, since
			// its default encoding is UTF-8 without a byte order mark.
			httpWebRequest.ContentLength = Encoding.UTF8.GetByteCount(this.m_ParamData);
			using (Stream stream = httpWebRequest.GetRequestStream())
			{
				using (StreamWriter streamWriter = new StreamWriter(stream))
				{
					streamWriter.Write(this.m_ParamData);
				}
			}

			HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			using (Stream stream2 = httpWebResponse.GetResponseStream())
			{
				using (StreamReader streamReader = new StreamReader(stream2))
				{
					this.result = streamReader.ReadToEnd();
				}
			}
		}
		catch (Exception ex)
		{
			LogHelper.Log(ex.Message);
		}
		if (this.OnAnalyticsPostRes != null)
		{
			this.OnAnalyticsPostRes(result);
		}
	}
}
