/*
 * Downloads one image file through DownloadManager and shows it in a WPF Image once the download
 * reports success. It works with two marker files: on success it writes the end marker, and on
 * failure it deletes the start marker so a later load starts a fresh download. Stop cancels the
 * manager's threads only while the download has not ended.
 */
using Download;
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MagicTeacher
{
	internal class HttpGetImage
	{
        public delegate void HttpGetImageEnd(string sMsg);

		private UserControl m_UserControl;

		private string m_Url;

		private Image m_Image;

		private string m_DownloadPath;

		private string m_StartPath;

		private string m_EndPath;

		private DownloadManager m_DownloadManager;

		private bool m_End;

		public HttpGetImage(UserControl oUserControl, string sUrl, Image oImage, string sDownloadPath, string sStartPath, string sEndPath)
		{
			this.m_UserControl = oUserControl;
			this.m_Url = sUrl;
			this.m_Image = oImage;
			this.m_DownloadPath = sDownloadPath;
			this.m_StartPath = sStartPath;
			this.m_EndPath = sEndPath;
			this.m_DownloadManager = new DownloadManager();
			this.m_DownloadManager.OnDownloadEnd += m_DownloadManager_OnDownloadEnd;
			this.m_DownloadManager.StartHttpGET(this.m_Url, this.m_DownloadPath, DownloadType.Img);
		}

		private void m_DownloadManager_OnDownloadEnd(string sMsg)
		{
			LogHelper.Log(sMsg);
			// DownloadManager passes the HttpConnectState name, so only "Success" counts as a
			// finished download.
			if (sMsg.Equals("Success"))
			{
				FileHelper.WriteText(this.m_EndPath, "End");
				SetImage();
			}
			else
			{
				LogHelper.Log(this.m_Url);
				FileHelper.DeleteFile(this.m_StartPath);
			}
			this.m_End = true;
		}

		public void Stop()
		{
			if (!this.m_End && this.m_DownloadManager != null)
			{
				this.m_DownloadManager.StopAllThread();
			}
		}

		private void SetImage()
		{
			// The bitmap is built on the control's dispatcher because WPF objects must be used on
			// their UI thread. A file that fails to decode leaves the image unchanged.
			this.m_UserControl.Dispatcher.BeginInvoke((Action)delegate
			{
				System.Uri uri = new System.Uri(this.m_DownloadPath, System.UriKind.Absolute);
				bool bSuccess = true;
				BitmapImage bitmapImage = new BitmapImage();
				try
				{
					bitmapImage.BeginInit();
					bitmapImage.UriSource = new System.Uri(this.m_DownloadPath, System.UriKind.Absolute);
					bitmapImage.EndInit();
				}
				catch
				{
					bSuccess = false;
				}
				finally
				{
					if (bSuccess)
					{
						this.m_Image.Source = bitmapImage;
					}
				}
			});
		}
	}
}
