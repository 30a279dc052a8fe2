// Stand-in for the CefSharp library (embedded Chromium browser). The Chromium renderer is not
// served here, so this assembly only keeps the settings and state the project uses; it renders
// nothing. Build against the real CefSharp to show web pages.
using System.Collections.Generic;

namespace CefSharp
{
    /// <summary>
    /// Process-wide engine state: Initialize succeeds once, until Shutdown.
    /// </summary>
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            if (IsInitialized)
            {
                return false;
            }
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    public class CefSettings
    {
        public CefSettings()
        {
            CefCommandLineArgs = new Dictionary<string, string>();
        }

        public string CachePath { get; set; }

        public string Locale { get; set; }

        public IDictionary<string, string> CefCommandLineArgs { get; private set; }
    }

    public enum CefState
    {
        Default,
        Enabled,
        Disabled
    }

    public class BrowserSettings
    {
        public CefState Plugins { get; set; }

        public CefState WebSecurity { get; set; }
    }
}
