/*
 * Asks for confirmation before removing a chosen material from the combination. InitData stores
 * the material. Confirming deletes it through the CoursewareCombination singleton, passing true,
 * but only if a material was stored. Every button closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.CombinedWare
{
	public partial class HadChooseMaterialDeleteWindow : Window
	{
		private MagicTeacher.CombinedWare.LessonMaterial m_LessonMaterial;
		public HadChooseMaterialDeleteWindow()
		{
			this.InitializeComponent();
			base.ShowInTaskbar = false;
			base.Owner = MainWindow.instance;
			base.WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}
		public void InitData(MagicTeacher.CombinedWare.LessonMaterial oLessonMaterial)
		{
			this.m_LessonMaterial = oLessonMaterial;
		}
		private void CloseBtn_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}
		private void SureDeleteBtn_Click(object sender, RoutedEventArgs e)
		{
			if (this.m_LessonMaterial != null)
			{
				CoursewareCombination.GetInstance("", null).DeleteLessonMatialList(this.m_LessonMaterial, true);
			}
			base.Close();
		}
		private void CancleDeleteBtn_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}
	}
}
