/*
 * Gives the UI thread a chance to process pending dispatcher work, including rendering, while a
 * long task runs on it.
 */
using System.Windows;
using System.Windows.Threading;

namespace jalrora.Class
{
	public static class Common
	{
		public const int PalCols = 2;

		public static void AllowUIToUpdate()
		{
			DispatcherFrame frame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render,
				new DispatcherOperationCallback(parameter =>
				{
					frame.Continue = false;
					return (null);
				}), null
			);
			// Returns once queued work at Render priority or higher has run.
			Dispatcher.PushFrame(frame);
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
				new System.Action(delegate { }));
		}
	}
}
