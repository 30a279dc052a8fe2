/*
 * Singleton front end for WPF downloads. DownloadImage passes image loads to WPFSetImageHelper,
 * which handles the local cache. DownloadFile fetches a data file through DownloadManager while
 * the main window ignores input and a shared progress window shows the percentage. The completion
 * handler restores input and closes the window, and any caller handler subscribed next to it also
 * runs. DownloadImageCtr downloads an image and loads it from disk on any end message.
 */
using Download;
using MagicTeacher;
using MagicTeacher.Views.Widgets;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

public class WPFDowloadManager
{
	/// <summary>
	/// Loads the image after every end message, success or not; a failed decode is caught and the
	/// image keeps its old source.
	/// </summary>
	private class DownloadImageCtr
	{
		private UserControl m_UserControl;

		private string m_Url;

		private Image m_Image;

		private string m_DownloadPath;

		private DownloadManager m_DownloadManager;

		public DownloadImageCtr(UserControl oUserControl, string sUrl, Image oImage, string sDownloadPath)
		{
			this.m_UserControl = oUserControl;
			this.m_Url = sUrl;
			this.m_Image = oImage;
			this.m_DownloadPath = sDownloadPath;
			this.m_DownloadManager = new DownloadManager();
			this.m_DownloadManager.OnDownloadEnd += this.m_DownloadManager_OnDownloadEnd;
			this.m_DownloadManager.StartHttpGET(this.m_Url, this.m_DownloadPath, DownloadType.Img);
		}

		private void m_DownloadManager_OnDownloadEnd(string sMsg)
		{
			this.m_UserControl.Dispatcher.BeginInvoke((System.Action)delegate
			{
				System.Uri uri = new System.Uri(this.m_DownloadPath, System.UriKind.Absolute);
				bool bSuccess = true;
				try
				{
					BitmapImage bitmapImage = new BitmapImage();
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
						// The test bitmap above only checks that the file decodes; a second
						// BitmapImage from the same URI is what gets assigned.
						this.m_Image.Source = new BitmapImage(uri);
					}
				}
			});
		}
	}

	private static WPFDowloadManager s_Instance;

	private RotateProgressWindow m_ProgressWindow;

	/// <summary>
	/// Progress text format; a progress of 0.37 becomes "(37%)" in DoOnFileProgressChanged.
	/// </summary>
	private string m_DownloadFileInfo = "({0}%)";

	private WPFDowloadManager()
	{
	}

	public static WPFDowloadManager GetInstance()
	{
		if (s_Instance == null)
		{
			s_Instance = new WPFDowloadManager();
		}
		return s_Instance;
	}

	public void DownloadImage(UserControl oUserControl, string sUrl, Image oImage, string sDownloadPath)
	{
		if (string.IsNullOrEmpty(sUrl))
		{
			return;
		}
		string sFileName = FileHelper.FileNameFromUrl(sUrl);
		// The cache path is the given directory plus the file name taken from the URL.
		string sFullPath = sDownloadPath + "/" + sFileName;
		new WPFSetImageHelper(oUserControl, sUrl, oImage, sFullPath);
	}

	public void DownloadFile(string sURL, string sFilePath, Download.DownloadEnd oCompletedHandler = null, bool bHideProgressWindow = false)
	{
		if (string.IsNullOrEmpty(sFilePath))
		{
			return;
		}
		// Main window input stays off until DoOnFileCompleted runs; with bHideProgressWindow the
		// window is not shown, but input is still blocked.
		MainWindow.instance.SetHitTestVisible(false);
		DownloadManager downloadManager = new DownloadManager();
		downloadManager.OnDownloadProgressChanged += this.DoOnFileProgressChanged;
		downloadManager.OnDownloadEnd += this.DoOnFileCompleted;
		downloadManager.OnDownloadEnd += oCompletedHandler;
		if (!bHideProgressWindow)
		{
			// One progress window is shared: it is created on first use and set back to null on
			// completion.
			if (this.m_ProgressWindow == null)
			{
				this.m_ProgressWindow = new RotateProgressWindow();
				this.m_ProgressWindow.Owner = MainWindow.instance;
				this.m_ProgressWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
			}
			this.m_ProgressWindow.BeginRotation();
			this.m_ProgressWindow.UpdateInfo(string.Format(this.m_DownloadFileInfo, 0));
			this.m_ProgressWindow.Show();
		}
		// Started last, so the end handlers and the progress window they close are in place.
		downloadManager.StartHttpGET(sURL, sFilePath, Download.DownloadType.DataFile);
	}

	private void DoOnFileProgressChanged(float dProgress)
	{
		if (this.m_ProgressWindow != null)
		{
			// The cast truncates, so 0.999 shows as 99.
			int progressValue = (int)(dProgress * 100f);
			this.m_ProgressWindow.UpdateInfo(string.Format(this.m_DownloadFileInfo, progressValue));
		}
	}

	private void DoOnFileCompleted(string sMsg)
	{
        MainWindow.instance.SetHitTestVisible(true);
		if (this.m_ProgressWindow != null)
		{
			this.m_ProgressWindow.CloseEx();
			this.m_ProgressWindow = null;
		}
    }
}
