/*
 * Lets pending dispatcher work run on the calling thread before returning.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace MagicTeacher.Src.Utils.UIHelper
{
	public static class DispatcherHelper
	{
		/// <summary>
		/// Pushes a nested frame and queues ExitFrames at Background priority, so waiting work of
		/// higher priority, such as rendering, runs before the frame ends. An
		/// InvalidOperationException from PushFrame is logged, and the method returns.
		/// </summary>
		public static void DoEvents()
		{
			DispatcherFrame dispatcherFrame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), dispatcherFrame);
			try
			{
				Dispatcher.PushFrame(dispatcherFrame);
			}
			catch (InvalidOperationException ex)
			{
				LogHelper.Log(ex.Message);
			}
		}

		private static object ExitFrames(object oFrame)
		{
			((DispatcherFrame)oFrame).Continue = false;
			return null;
		}
	}
}
