using System.Windows;
using BraneTor;

namespace MagicTeacher
{
    /// <summary>
    /// The program's start: shows the login window; MainWindow follows after a login.
    /// </summary>
    public partial class App : Application
    {
        public delegate void AppOnExit();

        public static App instence { get; private set; }

        /// <summary>
        /// Raised once when the program ends, whichever way it ends.
        /// </summary>
        public event AppOnExit OnAppOnExit;

        private bool m_HasExited;

        public App()
        {
            instence = this;
            DispatcherUnhandledException += (s, e) =>
            {
                e.Handled = true;
                new Views.Other.Prompt.ExceptionDialog(e.Exception).ShowDialog();
            };
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new LoginWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            RaiseExit();
            if (CefSharp.Cef.IsInitialized)
                CefSharp.Cef.Shutdown();
            base.OnExit(e);
        }

        private void RaiseExit()
        {
            if (m_HasExited)
                return;
            m_HasExited = true;
            UserBehaviourDataCtr.Instence.QuitSave();
            if (OnAppOnExit != null)
                OnAppOnExit();
        }

        /// <summary>
        /// Ends the program.
        /// </summary>
        public void AppQuit()
        {
            RaiseExit();
            Shutdown();
        }

        /// <summary>
        /// Logs the user out and starts the program again at the login window.
        /// </summary>
        public void UserQuit()
        {
            StartNetworkingSorting.Instance.UserQuitPost();
            AppQuit();
            StartExeHelper.StartNextExe("UserQuit");
        }
    }
}
