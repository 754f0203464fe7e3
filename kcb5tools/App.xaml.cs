/*
 * Handles exceptions the WPF dispatcher leaves unhandled: logs the full exception to the Windows
 * Application event log, shows its message, then marks it handled so the app continues.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace kcb5tools
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
            using (var eventLog = new EventLog("Application"))
			{
				eventLog.Source = "Application";
				eventLog.WriteEntry($"{e.Exception}", EventLogEntryType.Error);
			}

			MessageBox.Show(e.Exception.Message);
			e.Handled = true;
		}
	}
}
