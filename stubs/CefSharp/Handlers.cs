// Stand-in for the CefSharp library (embedded Chromium browser). The Chromium renderer is not
// served here: these are the handler interfaces the project's classes implement, with exactly the
// members those classes define, and the types in their signatures.
namespace CefSharp
{
    /// <summary>
    /// IFrame has no members in this stub, unlike CefSharp's frame, which exposes its URL and can
    /// run scripts.
    /// </summary>
    public interface IFrame { }

    public interface IRequest { }

    public interface IResponse { }

    public interface IRequestCallback { }

    public interface IAuthCallback { }

    public interface ISslInfo { }

    public interface IResponseFilter { }

    public interface IDownloadHandler { }

    public interface IContextMenuParams { }

    public interface IRunContextMenuCallback { }

    /// <summary>
    /// The menu model here has only Clear, unlike CefSharp's, which can also add, remove and count
    /// menu items.
    /// </summary>
    public interface IMenuModel
    {
        bool Clear();
    }

    public enum CefReturnValue
    {
        Cancel,
        Continue,
        ContinueAsync
    }

    public enum CefErrorCode
    {
        None = 0,
        Failed = -2,
        Aborted = -3,
        CertInvalid = -207
    }

    public enum CefTerminationStatus
    {
        AbnormalTermination,
        ProcessWasKilled,
        ProcessCrashed
    }

    public enum WindowOpenDisposition
    {
        Unknown,
        CurrentTab,
        SingletonTab,
        NewForegroundTab,
        NewBackgroundTab,
        NewPopup,
        NewWindow
    }

    public enum UrlRequestStatus
    {
        Unknown,
        Success,
        IoPending,
        Canceled,
        Failed
    }

    public enum CefMenuCommand
    {
        NotFound = -1,
        Back = 100,
        Forward = 101,
        Reload = 102
    }

    /// <summary>
    /// These flags leave out values that CefSharp's enum defines, such as CapsLockOn (1), so only
    /// these four names can be used.
    /// </summary>
    public enum CefEventFlags
    {
        None = 0,
        ShiftDown = 2,
        ControlDown = 4,
        AltDown = 8
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);

        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);

        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);

        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IRequestHandler
    {
        bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);

        IResponseFilter GetResourceResponseFilter(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response);

        bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect);

        CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);

        bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback);

        bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture);

        void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath);

        bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url);

        bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback);

        void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status);

        void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser);

        void OnResourceLoadComplete(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength);

        void OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, ref string newUrl);

        bool OnResourceResponse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response);
    }
}
