/*
 * A confirmation dialog for deleting a combined courseware, centred on the main window. InitData
 * must hand it the bean before the user confirms. Confirming asks the server to delete the bean
 * and removes it locally only after the server reports success. On failure a prompt is shown
 * instead.
 */
using System;
using System.Windows;
using MagicTeacher.CombinedWare;

namespace MagicTeacher.Views.CombinedWare
{
	public partial class DeleteCombinedCoursewareHintWindow : Window
	{
		private CombinedWareBean m_CombinedWareBean;

		public DeleteCombinedCoursewareHintWindow()
		{
			this.InitializeComponent();
			base.ShowInTaskbar = false;
			base.Owner = MainWindow.instance;
			base.WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}

		public void InitData(CombinedWareBean oCombinedWareBean)
		{
			this.m_CombinedWareBean = oCombinedWareBean;
		}

		private void CloseBtn_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		private void CancleDeleteBtn_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		private void SureDeleteBtn_Click(object sender, RoutedEventArgs e)
		{
			CombinedWareBean oBean = this.m_CombinedWareBean;
			CombinedWareRemoverToServer oToServer = new CombinedWareRemoverToServer();
			// The success callback is posted to the window's dispatcher before the local
			// combination list changes.
			oToServer.OnSuccess += () => this.Dispatcher.BeginInvoke((Action)(() => CoursewareCombination.GetInstance("", null).DeleteCombinedWareBean(oBean)));
			oToServer.OnFailed += () => BraneTor.PromptingUser.Instance.ShowImageLine("删除失败，请稍后重试！", 3);
			oToServer.DeleteCombinedWareToServer(oBean);
			// The dialog closes as soon as the request starts; the callbacks capture oBean, so
			// they still work after it closes.
			base.Close();
		}
	}
}
