/*
 * A single floating window stays on top while the main window is away. ShowFloating stores one
 * callback and shows the window, and HideFloating clears the callback and hides it. A double-click
 * hides the window, runs the callback once, closes the paint menu, restores the tool state and
 * brings back the player's open window or the main window. Closing is cancelled and turned into
 * hiding, so the one instance can be reused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MagicTeacher.CombinedWare;
using MagicTeacher.Views.Other.Tools;
using MagicTeacher.Src.Business.Other.Tools;

namespace MagicTeacher.Views.Other.FloatingWindow
{
    /// <summary>
    /// FloatingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FloatingWindow : Window
    {
        public delegate void ToMainWindow();

        private static FloatingWindow m_Instance;

        /// <summary>
        /// Created lazily on first access and then reused.
        /// </summary>
        public static FloatingWindow instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new FloatingWindow();
                }
                return FloatingWindow.m_Instance;
            }
        }

        public event ToMainWindow OnToMainWindow;

        public FloatingWindow()
        {
            InitializeComponent();
            this.ResizeMode = ResizeMode.NoResize;
            // Places the window 200 units in from the right edge and 500 units above the bottom of
            // the primary screen.
            this.Top = SystemParameters.PrimaryScreenHeight - 500;
            this.Left = SystemParameters.PrimaryScreenWidth - 200;
            this.ShowInTaskbar = false;
            tbTitle.Visibility = Visibility.Visible;
            tbReturn.Visibility = Visibility.Hidden;
        }

        public void ShowFloating(ToMainWindow oEvent)
        {
            // Clearing first ensures that only the latest callback is kept.
            OnToMainWindow = null;

            OnToMainWindow += oEvent;
            this.Topmost = true;
            // The show is posted to the dispatcher, after the title bar's message and user centers
            // are closed.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainWindow.instance.titleBar.CloseMessageCenterUserCenter();
                this.Show();
            }), new object[0]);
        }

        public void HideFloating()
        {
            OnToMainWindow = null;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Topmost = false;
                this.Hide();
            }), new object[0]);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the singleton usable for later ShowFloating calls.
            e.Cancel = true;
            this.Hide();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
            this.ShowInTaskbar = false;
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.Hide();
            this.Topmost = false;
            // The callback runs at most once per show because it is cleared right after it runs.
            if (OnToMainWindow != null)
            {
                OnToMainWindow();
                OnToMainWindow = null;
            }
            //隐藏画笔菜单
            if (PaintMenu.instance.Topmost == true)
            {
                PaintMenu.instance.CloseMenu();
                PaintMenu.instance.HideMenu();
            }

            //切换到正常模式
            ToolDispatcher.instance.ResumeInitStates();
            // A window opened by the player takes focus in preference to the main window.
            if (CombinedwarePlayer.Instance.curOpenWindow != null)
            {
                CombinedwarePlayer.Instance.curOpenWindow.Activate();
            }
            else
            {
                MainWindow.instance.Show();
                MainWindow.instance.Activate();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            tbReturn.Visibility = Visibility.Visible;
            tbTitle.Visibility = Visibility.Hidden;   
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            tbTitle.Visibility = Visibility.Visible;
            tbReturn.Visibility = Visibility.Hidden ;
        }


    }
}
