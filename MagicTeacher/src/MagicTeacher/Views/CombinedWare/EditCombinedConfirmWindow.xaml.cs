using System.Windows;

namespace MagicTeacher.Views.CombinedWare
{
	/// <summary>
	/// ShowDialog gives true to save the edit, false to cancel it.
	/// </summary>
	public partial class EditCombinedConfirmWindow : Window
	{
		public EditCombinedConfirmWindow()
		{
			this.InitializeComponent();
			base.ShowInTaskbar = false;
			base.Owner = MainWindow.instance;
			base.WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}

		private void CloseBtn_Click(object sender, RoutedEventArgs e)
		{
			base.DialogResult = false;
		}

		private void SureBtn_Click(object sender, RoutedEventArgs e)
		{
			base.DialogResult = true;
		}
	}
}
