// Stand-in for CefSharp.Wpf (the WPF control of the embedded Chromium browser). The Chromium
// renderer is not served here, so this control keeps its address, settings, handlers and bound
// script objects, raises FrameLoadEnd for each address it is given once it is in a window, and
// draws nothing.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly Dictionary<string, object> m_JsObjects = new Dictionary<string, object>();
        private ChromiumBrowser m_Browser;
        private string m_Address;

        public ChromiumWebBrowser()
        {
            BrowserSettings = new BrowserSettings();
            Loaded += OnLoaded;
        }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public BrowserSettings BrowserSettings { get; private set; }

        public IContextMenuHandler MenuHandler { get; set; }

        public bool IsBrowserInitialized
        {
            get { return m_Browser != null; }
        }

        /// <summary>
        /// Setting the address after the browser is initialized loads it.
        /// </summary>
        public string Address
        {
            get { return m_Address; }
            set
            {
                m_Address = value;
                if (IsBrowserInitialized)
                {
                    Navigate();
                }
            }
        }

        public IBrowser GetBrowser()
        {
            return m_Browser;
        }

        public void Load(string url)
        {
            Address = url;
        }

        public void RegisterJsObject(string name, object objectToBind, bool camelCaseJavascriptNames = true)
        {
            m_JsObjects.Add(name, objectToBind);
        }

        public void Dispose()
        {
            Loaded -= OnLoaded;
            if (m_Browser != null)
            {
                m_Browser.CloseBrowser(true);
            }
        }

        /// <summary>
        /// The browser is created when the control first enters a window, as the real one is.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (m_Browser == null)
            {
                m_Browser = new ChromiumBrowser();
                if (!string.IsNullOrEmpty(m_Address))
                {
                    Navigate();
                }
            }
        }

        private void Navigate()
        {
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(m_Address, 0));
        }
    }

    /// <summary>
    /// Browser and host of a ChromiumWebBrowser: with no page behind them, key events and
    /// closing do nothing.
    /// </summary>
    internal class ChromiumBrowser : IBrowser, IBrowserHost
    {
        public IBrowserHost GetHost()
        {
            return this;
        }

        public void CloseBrowser(bool forceClose)
        {
        }

        public void SendKeyEvent(KeyEvent keyEvent)
        {
        }

        public void SendKeyEvent(int message, int wParam, int lParam)
        {
        }
    }
}
