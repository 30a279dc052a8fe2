/*
 * Shows a publish-success notice that counts down and closes itself; either button closes it
 * early. Closing refreshes the combination panel and puts the material library back into its
 * not-editing state before the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MagicTeacher.CombinedWare;

namespace MagicTeacher.Views.CombinedWare
{
    /// <summary>
    /// 提示课件发布成功窗口
    /// </summary>
    public partial class NewCreateCombinationCoursewarePublishSucessWindow : Window
    {
        private DispatcherTimer readDataTimer;
        private int m_TimeTotalLength = 3;

        public NewCreateCombinationCoursewarePublishSucessWindow()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            Owner = MainWindow.instance;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Init();
        }

        /// <summary>
        /// The timer ticks once per second. The first tick shows 2, then 1, then 0, and the 0 tick
        /// closes the window about three seconds after it opens.
        /// </summary>
        private void Init()
        {
            m_TimeTotalLength = 3;
            readDataTimer = new DispatcherTimer();
            readDataTimer.Tick += new EventHandler(UpdateTimeHintText);
            readDataTimer.Interval = new TimeSpan(0,0,0,1);
            readDataTimer.Start();
        }
        
        public void UpdateTimeHintText(object sender, EventArgs e)
        {
            this.m_TimeTotalLength--;
            HintText.Text = string.Format("{0}秒后进入智汇备课列表，可查看并使用哦~", this.m_TimeTotalLength);
            if(m_TimeTotalLength == 0)
            {
                DealCloseWindow();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
           DealCloseWindow();
        }

        private void KnowBtn_Click(object sender, RoutedEventArgs e)
        {
            DealCloseWindow();
        }

        /// <summary>
        /// Shared by the timer and both buttons, so every way of closing updates the combination
        /// panel and the library's edit state in the same way.
        /// </summary>
        private void DealCloseWindow()
        {
            CoursewareCombination.GetInstance("", null).UpdateCombinationPanel(true, true);
            MaterialLibraryView.GetInstance().UpdateEditProgress(false);
            // Removing a newly created handler works because delegates for the same method and
            // target compare equal, so later ticks no longer call UpdateTimeHintText.
            readDataTimer.Tick -= new EventHandler(UpdateTimeHintText);
            this.Close();
        }
    }
}
