/*
 * Shows or hides the Windows taskbar, found by its Shell_TrayWnd window class, and hides any
 * window by handle through user32 calls.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace MagicTeacher.Src.Utils.UIHelper
{
	internal class WindowHelper
	{
		/// <summary>
		/// ShowWindow command values: 0 hides the window and 5 shows it in its current size and
		/// position.
		/// </summary>
		private static int SW_HIDE = 0;

		private static int SW_SHOW = 5;

		[DllImport("user32.dll", EntryPoint = "FindWindow")]
		private static extern int FindWindow(string ClassName, string WindowName);

		[DllImport("user32.dll", EntryPoint = "ShowWindow")]
		private static extern int ShowWindow(int handle, int cmdShow);

		[DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
		private static extern bool IsWindowVisible(int handle);

		/// <summary>
		/// Checks visibility first so ShowWindow is called only when the state would change;
		/// HideTaskbar does the same the other way round.
		/// </summary>
		public static void ShowTaskbar()
		{
			int num = FindWindow("Shell_TrayWnd", null);
			if (!IsWindowVisible(num))
			{
				ShowWindow(num, SW_SHOW);
			}
		}

		public static void HideTaskbar()
		{
			int num = FindWindow("Shell_TrayWnd", null);
			if (IsWindowVisible(num))
			{
				ShowWindow(num, SW_HIDE);
			}
		}

		public static void HideProgram(int handle)
		{
			ShowWindow(handle, SW_HIDE);
		}
	}
}
