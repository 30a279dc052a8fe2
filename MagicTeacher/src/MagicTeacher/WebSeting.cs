/*
 * Two settings for the embedded WebBrowser control. SetSilent turns script error dialogs on or off
 * for one control through its underlying COM browser. SetWebBrowserFeatures writes a per-user
 * registry value that picks the IE version the process's browsers render with.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Controls;
using Microsoft.Win32;

namespace MagicTeacher
{
    /// <summary>
    /// 内嵌IE浏览器设置
    /// </summary>
    public static class WebSeting
    {
        /// <summary>
        /// 屏蔽脚本错误弹窗
        /// </summary>
        public static void SetSilent(WebBrowser browser, bool silent)
        {
            // The COM browser lives in a private field of WebBrowser, reached through reflection;
            // if the field is missing or still null, the call does nothing.
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
                return;
            object objComWebBrowser = fiComWebBrowser.GetValue(browser);
            if (objComWebBrowser == null)
                return;
            // Silent is set by late binding on the COM object, because the field's type is not
            // referenced here.
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { silent });
        }

        /// <summary>
        /// 让本程序的WebBrowser按指定的IE版本渲染
        /// </summary>
        public static void SetWebBrowserFeatures(int ieVersion)
        {
            string appName = Process.GetCurrentProcess().ProcessName + ".exe";
            // The version is scaled by 1000 and 1 is added, so 11 gives 11001.
            int value = ieVersion * 1000 + 1;
            // The key is under the current user, so no machine-wide write is needed; the value
            // name is the executable file name, so it applies to this program only.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
            {
                key.SetValue(appName, value, RegistryValueKind.DWord);
            }
        }
    }
}
