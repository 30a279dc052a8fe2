/*
 * Confirms a finished publish with a countdown, then returns to the combination list. A one-second
 * DispatcherTimer ticks from 3 down to 0 and updates the hint text each time. Reaching 0, or
 * clicking either button, runs DealClick. DealClick refreshes the combination panel, clears the
 * library view's edit progress, shows a re-audit prompt when showAuditMsg is set, and closes the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BraneTor;

namespace MagicTeacher.Views.CombinedWare
{
	public partial class EditCombinationCoursewarePublishSucessfulWindow : Window
	{
        /// <summary>
        /// Read only in DealClick, so it must be set before the countdown ends or a button is
        /// clicked.
        /// </summary>
        public bool showAuditMsg { get; set; }
		private int m_TimeTotalLength = 3;
		private DispatcherTimer readDataTimer;
        public EditCombinationCoursewarePublishSucessfulWindow()
		{
			this.InitializeComponent();
			base.ShowInTaskbar = false;
			base.Owner = MainWindow.instance;
			base.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			this.Init();
		}
		private void Init()
		{
			this.m_TimeTotalLength = 3;
			this.readDataTimer = new DispatcherTimer();
			this.readDataTimer.Tick += new EventHandler(this.UpdateTimeHintText);
			this.readDataTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
			this.readDataTimer.Start();
		}
		public void UpdateTimeHintText(object sender, EventArgs e)
		{
			// Starting from 3, the text shows 2, 1, then 0 on successive ticks, and the tick that
			// reaches 0 closes the window.
			this.m_TimeTotalLength--;
			this.HintText.Text = string.Format("{0}秒后进入智汇备课列表，可查看并使用", this.m_TimeTotalLength);
			if (this.m_TimeTotalLength == 0)
			{
				this.DealClick();
			}
		}
		private void CloseBtn_Click(object sender, RoutedEventArgs e)
		{
			this.DealClick();
		}
		private void KnowBtn_Click(object sender, RoutedEventArgs e)
		{
			this.DealClick();
		}
		private void DealClick()
		{
			CoursewareCombination.GetInstance("", null).UpdateCombinationPanel(true, true);
			MaterialLibraryView.GetInstance().UpdateEditProgress(false);
			// Detaches the tick handler so later ticks no longer decrement the counter or call
			// DealClick again.
			this.readDataTimer.Tick -= new EventHandler(this.UpdateTimeHintText);
			if (showAuditMsg)
			{
                PromptingUser.Instance.ShowImageLine("课件编辑成功，需要重新审核哦~", 3.0f);
			}
			base.Close();
		}
	}
}
