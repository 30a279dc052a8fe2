/*
 * Shows a window over an owner window with one of three panels: a prompt line, a prompt line with
 * a close button, or a loading panel with a spinning image. Each Show method first reattaches the
 * dialog to its parent through SetWindow. It then queues UI work that shows the window, collapses
 * every panel through ClosePrompt and reveals the chosen one. SetWindow dereferences
 * m_ParentWindow, so SetParentWindow has to run before any Show method or before the window loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MagicTeacher
{
    /// <summary>
    /// PromptDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PromptDialog : Window
    {
        /// <summary>
        /// Assigned only in SetWindow; HideDialog treats null as "never set up" and does nothing.
        /// </summary>
        private PromptDialog m_ThisWindow;
        private Window m_ParentWindow;
        public PromptDialog()
        {
            InitializeComponent();
        }

        public void SetParentWindow(Window oWindow)
        {
            m_ParentWindow = oWindow;
            SetWindow();
        }

        private void SetWindow()
        {
            this.Owner = m_ParentWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // CenterOwner only applies when the window first opens, so this handler keeps the
            // dialog centred while the owner moves.
            m_ParentWindow.LocationChanged += new System.EventHandler(parent_LocationChanged);
            m_ThisWindow = this;
        }

        private void parent_LocationChanged(object sender, System.EventArgs _args)
        {
            // Centres on the owner, e.g. owner Left 100, Width 800 and dialog Width 300 give 100 +
            // (800 - 300) / 2 = 350.
            this.Left = this.Owner.Left + (this.Owner.Width - this.Width) / 2;
            this.Top = this.Owner.Top + (this.Owner.Height - this.Height) / 2;
        }

        public void ShowPromptLineStop(string sMsg)
        {
            SetWindow();
            // BeginInvoke queues the work on the UI thread, so callers on other threads can use
            // this method; it returns before the window is shown.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                m_ThisWindow.Show();
                // Collapsing every panel first leaves only the panel set visible below.
                ClosePrompt();
                btnClose.Visibility = Visibility.Visible;
                stpPromptLine.Visibility = Visibility.Visible;
                // A null or empty message keeps whatever text the panel showed last time.
                if (string.IsNullOrEmpty(sMsg) == false)
                {
                    tbPromptText.Text = sMsg;
                }
            }));
        }

        public void ShowPromptLine(string sMsg)
        {
            SetWindow();
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                m_ThisWindow.Show();
                ClosePrompt();
                stpPromptLine.Visibility = Visibility.Visible;
                if (string.IsNullOrEmpty(sMsg) == false)
                {
                    tbPromptText.Text = sMsg;
                }
            }));
        }

        public void ShowLoading(string sMsg)
        {
            SetWindow();
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                m_ThisWindow.Show();
                ClosePrompt();
                BeginRotation();
                stpPromptLoading.Visibility = Visibility.Visible;
                if (string.IsNullOrEmpty(sMsg) == false)
                {
                    tbLoadingText.Text = sMsg;
                }
            }));
        }

        /// <summary>
        /// Builds a new storyboard on each call that turns imgLoading from 0 to 360 degrees over 2
        /// seconds at speed ratio 2, which is one turn per second, repeating forever.
        /// </summary>
        void BeginRotation()
        {
            Storyboard story = new Storyboard();
            story.RepeatBehavior = RepeatBehavior.Forever;
            story.SpeedRatio = 2;
            DoubleAnimation da = new DoubleAnimation();
            da.From = 0;
            da.To = 360;
            da.Duration = new Duration(new System.TimeSpan(0, 0, 2)); ;
            RotateTransform rt = new RotateTransform();
            // A fresh RotateTransform gives the "RenderTransform.Angle" property path something to
            // animate.
            imgLoading.RenderTransform = rt;
            Storyboard.SetTarget(da, imgLoading);
            Storyboard.SetTargetProperty(da, new PropertyPath("RenderTransform.Angle"));
            story.Children.Add(da);
            story.Begin(imgLoading);
        }

        public void HideDialog()
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (m_ThisWindow == null)
                {
                    return;
                }
                ClosePrompt();
                m_ThisWindow.Hide();
            }));
        }

        private void ClosePrompt()
        {
            btnClose.Visibility = Visibility.Collapsed;
            stpPromptLine.Visibility = Visibility.Collapsed;
            stpPromptLoading.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Ends the whole application, not just this dialog.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            App.Current.Shutdown();
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetWindow();
        }
    }
}
