/*
 * Code-behind for a test window that only loads its XAML.
 */
using System.Windows;

namespace MagicTeacher.Test.TestWindow
{
	public partial class TestWindow : Window
	{
		public TestWindow()
		{
			InitializeComponent();
		}
	}
}
