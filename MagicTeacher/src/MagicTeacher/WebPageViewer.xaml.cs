/*
 * Hosts a CefSharp Chromium browser inside a WPF control and loads a given URL into it. The
 * constructor initializes CEF once per process with the settings from InitSetting. It then builds
 * the browser, forwards typed text to it as character key events, exposes a .NET object to page
 * scripts and inserts the browser into the layout. View hides the browser behind a loading mask
 * and starts a navigation, and the FrameLoadEnd handler swaps them back on the UI thread.
 * ClosePage closes and disposes the browser, and SydatorWebMenuHandler empties every context menu
 * before it is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CefSharp.Wpf;
using CefSharp;



namespace MagicTeacher
{
    /// <summary>
    /// Context-menu handler given to the browser; by clearing the menu model it leaves no items, so
    /// right-clicking in a page shows no menu entries.
    /// </summary>
    public class SydatorWebMenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();
        }

        /// <summary>
        /// Returning false lets CEF run its default action for a command; with the menu cleared
        /// there is no command to choose.
        /// </summary>
        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
            
        }

       /// <summary>
       /// Returning false lets CEF display the menu itself rather than through a custom runner.
       /// </summary>
       public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false;
        }
    }


	/// <summary>
	/// WebPageViewer.xaml 的交互逻辑
	/// </summary>
	public partial class WebPageViewer : UserControl, IRequestHandler
	{
        /// <summary>
        /// Windows message code for character input, passed as the key event type so CEF treats
        /// each sent value as a typed character.
        /// </summary>
        private const int WM_CHAR = 0x0102;

        /// <summary>
        /// The single browser owned by this viewer, created in the constructor and disposed by
        /// ClosePage; View and the load handler assume it exists.
        /// </summary>
        private ChromiumWebBrowser m_View;
        /// <summary>
        /// 采用cef控件，加载指定URL
        /// </summary>
        /// <param name="sUrl"></param>
        public WebPageViewer(string sUrl)
        {
            InitializeComponent();

            // CEF can be initialized only once per process, so only the first viewer applies
            // InitSetting and later viewers reuse those settings.
            if (!Cef.IsInitialized)
            {
                //第一次初始化Web浏览器
                CefSettings oSettings = new CefSettings();
                InitSetting(oSettings);
                CefSharp.Cef.Initialize(oSettings);
            }
            
            m_View = new ChromiumWebBrowser();
            m_View.BrowserSettings.Plugins = CefState.Enabled;
            m_View.BrowserSettings.WebSecurity = CefState.Enabled;
            m_View.MenuHandler = new SydatorWebMenuHandler();
              // 设置输入法可用
            m_View.PreviewTextInput += (obj, args) =>
            {
                // Text from the keyboard or IME is sent to the browser host one character at a
                // time; e.g. typing two Chinese characters sends two events, each carrying that
                // character's UTF-16 code.
                string str = args.Text;
                for (int i = 0; i < str.Length; i++)
                {
                    m_View.GetBrowser().GetHost().SendKeyEvent(WM_CHAR, (int) str[i], 0);
                }
                // Marking the event handled stops WPF from routing the same text further, so the
                // page receives it only through the events sent above.
                args.Handled = true;
            };
            m_View.Address = sUrl;
            m_View.Background = Brushes.White;
            // Exposes a CallbackObjectForJs instance to page scripts under the name JsAgentObj, so
            // its public methods can be called from JavaScript.
            m_View.RegisterJsObject("JsAgentObj", new CallbackObjectForJs());
            // This handler ends the loading state, both for the first address and for each later
            // call to View.
            m_View.FrameLoadEnd += View_LoadCompleted;
            // Inserted at index 0, so any later children of gMain are drawn above the browser.
            this.gMain.Children.Insert(0, m_View);
		}

        /// <summary>
        /// Removes an existing entry with the given key, so the following Add does not fail on a
        /// duplicate key.
        /// </summary>
        private void CheckOneArg(CefSharp.CefSettings oSettings, string sArgName)
        {
            if (oSettings.CefCommandLineArgs.ContainsKey(sArgName))
                oSettings.CefCommandLineArgs.Remove(sArgName);
        }

        /// <summary>
        /// Fills the settings passed to Cef.Initialize: cache path, Chinese locale, GPU use
        /// switched off, system Flash and media streams switched on, plus the Pepper Flash version
        /// and plug-in path.
        /// </summary>
        private void InitSetting(CefSharp.CefSettings oSettings)
        {
            oSettings.CachePath = BraneTor.EnvironmentPath.getWebCookiePath;
            oSettings.Locale = "zh-Cn";//支持中文
            CheckOneArg(oSettings, "disable-gpu");
            oSettings.CefCommandLineArgs.Add("disable-gpu", "1");
            CheckOneArg(oSettings, "disable-gpu-compositing");
            oSettings.CefCommandLineArgs.Add("disable-gpu-compositing", "1");
            CheckOneArg(oSettings, "disable-gpu-vsync");
            oSettings.CefCommandLineArgs.Add("disable-gpu-vsync", "1");
            CheckOneArg(oSettings, "enable-system-flash");
            oSettings.CefCommandLineArgs.Add("enable-system-flash", "1");
            CheckOneArg(oSettings, "enable-media-stream");
            oSettings.CefCommandLineArgs.Add("enable-media-stream", "1");
            CheckOneArg(oSettings, "ppapi-flash-version");
            oSettings.CefCommandLineArgs.Add("ppapi-flash-version", "20.0.0.306");
            CheckOneArg(oSettings, "ppapi-flash-path");
            // The plug-in path is built from the application run path, so the DLL is looked up
            // under thirdlib\PepperFlash beside the program.
            oSettings.CefCommandLineArgs.Add("ppapi-flash-path", BraneTor.EnvironmentPath.getRunPath + @"\thirdlib\PepperFlash\pepflashplayer.dll");
        }

        /// <summary>
        /// FrameLoadEnd is raised off the UI thread and once for each loaded frame, so the
        /// visibility change is queued to the dispatcher and the first frame that finishes removes
        /// the mask.
        /// </summary>
        private void View_LoadCompleted(object sender, FrameLoadEndEventArgs url)
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                maskLoading.Visibility = Visibility.Collapsed;
                m_View.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// 要求窗口关闭，并释放掉内容
        /// </summary>
        public void ClosePage()
        {
            // When there is no view or no underlying browser yet, nothing is closed or disposed.
            if(m_View != null && m_View.GetBrowser() != null)
            {
                // Passing true forces the close without letting the page cancel it; the control is
                // disposed only after that.
                m_View.GetBrowser().CloseBrowser(true);
                m_View.Dispose();
            }
        }

        /// <summary>
        /// Loads a new URL into the existing browser, hiding it behind the loading mask until
        /// View_LoadCompleted shows it again; if the browser has not finished initializing, the
        /// call is ignored.
        /// </summary>
        public void View(string url)
        {
            if (m_View.IsBrowserInitialized == true)
            {
                this.m_View.Visibility = Visibility.Hidden;
                maskLoading.Visibility = Visibility.Visible;
                m_View.Load(url);
            }
        }
            
        /// <summary>
        /// Returning false declines to supply credentials.
        /// </summary>
        public Boolean GetAuthCredentials(IWebBrowser browser, Boolean isProxy, string host, int port, string realm, string scheme, ref string username, ref string password)
        {
            return false;
        }

        public bool GetDownloadHandler(IWebBrowser browser, String mimeType, string fileName, long contentLength, ref IDownloadHandler handler)
        {
            return true;
        }
        public void OnResourceResponse(IWebBrowser browser, string url, int status, string statusText, string mimeType, System.Net.WebHeaderCollection headers)
        {

        }

        #region  接口不实现
        public bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            return false;
        }

        public IResponseFilter GetResourceResponseFilter(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return null;
        }

        public bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect)
        {
            return false;
        }

        public CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            // Returning Cancel tells CEF to cancel the resource request whenever this object
            // handles requests.
            return CefReturnValue.Cancel;
        }

        public bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            return false;
        }

        public bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return false;
        }

        public void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath)
        {
            
        }

        public bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url)
        {
            return false;
        }

        public bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
        {
            return false;
        }

        public void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status)
        {
            
        }

        public void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser)
        {
            
        }

        public void OnResourceLoadComplete(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
            
        }

        public void OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, ref string newUrl)
        {
            
        }

        public bool OnResourceResponse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return false;
        }

       
        #endregion


    }

    /// <summary>
    /// Object exposed to page scripts as JsAgentObj; a page that calls showMessage gets a modal
    /// message box with the given text.
    /// </summary>
    public class CallbackObjectForJs
    {
        public void showMessage(string msg)
        {
            MessageBox.Show(msg);
        }
    }
}
