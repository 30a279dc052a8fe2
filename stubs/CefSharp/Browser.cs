// Stand-in for the CefSharp library (embedded Chromium browser). The Chromium renderer is not
// served here: these are the browser, host and key-event types the project uses, with no engine
// behind them.
using System;

namespace CefSharp
{
    public enum KeyEventType
    {
        RawKeyDown,
        KeyDown,
        KeyUp,
        Char
    }

    public struct KeyEvent
    {
        public KeyEventType Type;
        public int WindowsKeyCode;
    }

    public interface IBrowserHost
    {
        void SendKeyEvent(KeyEvent keyEvent);

        void SendKeyEvent(int message, int wParam, int lParam);
    }

    public interface IBrowser
    {
        IBrowserHost GetHost();

        void CloseBrowser(bool forceClose);
    }

    public interface IWebBrowser : IDisposable
    {
        event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        string Address { get; }

        bool IsBrowserInitialized { get; }

        IContextMenuHandler MenuHandler { get; set; }

        void Load(string url);

        void RegisterJsObject(string name, object objectToBind, bool camelCaseJavascriptNames = true);
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(string url, int httpStatusCode)
        {
            Url = url;
            HttpStatusCode = httpStatusCode;
        }

        public string Url { get; private set; }

        public int HttpStatusCode { get; private set; }
    }
}
