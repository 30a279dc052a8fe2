/*
 * Shows the login screen and picks its layout from ChangeToServerUrl.PublisherType. The two
 * AldaDex types show only the AldaDexLogin panel, while OrdinaryVersion and PEP show the tabbed
 * wdgAccountLogin and wdgWechatLogin widgets with the account tab checked. TableButton_Checked
 * switches between the two widgets by the checked button's Name, and DoOnKeyDown forwards keys
 * only to the visible account widget. The class also implements CefSharp.IRequestHandler; most
 * members keep the browser's default behaviour, but OnBeforeResourceLoad cancels every resource
 * load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Net;
using CefSharp;
using MagicTeacher.Views.Componets;
using System.Windows.Input;

namespace MagicTeacher.Views
{
    /// <summary>
    /// LoginView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginView : UserControl, CefSharp.IRequestHandler
    {
        public LoginView()
        {
            InitializeComponent();
            PublisherTypeEnum nEditionID = ChangeToServerUrl.PublisherType;
            switch (nEditionID)
            {
                case PublisherTypeEnum.AldaDexTORRAVIO:
                case PublisherTypeEnum.AldaDexPEP:
                    {
                        AldaDexLogin.Visibility = Visibility.Visible;
                        gTableContent.Visibility = Visibility.Hidden;
                        stpNormalLoginTitle.Visibility = Visibility.Hidden;
                    }
                    break;
                case PublisherTypeEnum.OrdinaryVersion:
                case PublisherTypeEnum.PEP:
                    {
                        // Checking the account tab selects it as the starting tab for these
                        // publisher types.
                        this.btnAccountLogin.IsChecked = true;
                        AldaDexLogin.Visibility = Visibility.Hidden;
                        gTableContent.Visibility = Visibility.Visible;
                        stpNormalLoginTitle.Visibility = Visibility.Visible;
                    }
                    break;
                // Any other publisher type leaves the visibility set in the XAML.
                default:
                    break;
            }

        }

        /// <summary>
        /// 无网模式信息空直接触发登录进入程序
        /// 此模式下的功能有限，暂时只能打开PPT模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNoNetLogin_Click(object sender, RoutedEventArgs e)
        {
            BraneTor.StartNetworkingSorting.Instance.LocalUserToMainWindow();
        }

        private void View_LoadCompleted(object sender, FrameLoadEndEventArgs url)
        {
        }

        private void TableButton_Checked(object sender, RoutedEventArgs e)
        {
            TableButton table = (TableButton)sender;
            // Dispatches on the button's Name as set in the XAML; a TableButton with any other
            // name changes nothing.
            switch (table.Name)
            {
                case "btnAccountLogin":
                    {
                        this.wdgAccountLogin.Visibility = Visibility.Visible;
                        this.wdgWechatLogin.Visibility = Visibility.Hidden;
                        // The hidden widget is reset and the shown one is refreshed with Update,
                        // so switching tabs restarts that widget's state.
                        this.wdgWechatLogin.Reset();

                        break;
                    }
                case "btnWechatLogin":
                    {
                        this.wdgAccountLogin.Visibility = Visibility.Hidden;
                        this.wdgWechatLogin.Visibility = Visibility.Visible;
                        this.wdgWechatLogin.Update();

                        // Only this branch records an analytics event; selecting the account tab
                        // records none.
                        GoogleAnalytics.Instance.LogEventBatch("PC2.1_登录注册-按钮点击-微信登录");

                        break;
                    }
            }
        }

        public void DoOnKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are ignored while the account widget is hidden, as on the AldaDex layout or the
            // other tab.
            if (wdgAccountLogin.Visibility == Visibility.Visible)
            {
                this.wdgAccountLogin.DoOnKeyDown(sender, e);
            }
        }

        public bool GetAuthCredentials(IWebBrowser browser, bool isProxy, string host, int port, string realm, string scheme, ref string username, ref string password)
        {
            return false;
        }

        public bool GetDownloadHandler(IWebBrowser browser, string mimeType, string fileName, long contentLength, ref IDownloadHandler handler)
        {
            return true;
        }

        public void OnResourceResponse(IWebBrowser browser, string url, int status, string statusText, string mimeType, WebHeaderCollection headers)
        {
        }

        /// <summary>
        /// Returning false cancels the authentication request instead of answering it later through
        /// callback.
        /// </summary>
        public bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            return false;
        }
        public IResponseFilter GetResourceResponseFilter(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            // Null leaves response bodies unfiltered.
            return null;
        }
        public bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect)
        {
            // False lets each navigation proceed.
            return false;
        }

        public CefSharp.CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            // Cancel stops every resource request before it is sent, so a browser using this
            // handler loads nothing.
            return CefReturnValue.Cancel;
        }
        public bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefSharp.CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            // False cancels the request on a certificate error rather than continuing it through
            // callback.
            return false;
        }
        public bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            // False lets the browser handle opening a URL in a new tab in its default way.
            return false;
        }

        public void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath)
        {

        }
        public bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url)
        {
            // False leaves URLs with unregistered protocols unexecuted.
            return false;
        }
        public bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
        {
            // False denies the storage quota request immediately.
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
            // False lets the response continue without a redirect or retry.
            return false;
        }
    }
}
