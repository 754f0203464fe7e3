// Stand-in for the Ookii.Dialogs.Wpf package, which no registry here serves. It holds only the
// members the programs call, and each dialog hands on to WPF's own Microsoft.Win32 dialog.
using System;

namespace Ookii.Dialogs.Wpf
{
	public class VistaOpenFileDialog
	{
		public string Title { get; set; }
		public string InitialDirectory { get; set; }
		public string FileName { get; set; }
		public string DefaultExt { get; set; }
		public string Filter { get; set; }
		public bool RestoreDirectory { get; set; }

		public bool? ShowDialog()
		{
			var dlg = new Microsoft.Win32.OpenFileDialog
			{
				Title = Title,
				InitialDirectory = InitialDirectory,
				FileName = FileName,
				DefaultExt = DefaultExt,
				Filter = Filter,
				RestoreDirectory = RestoreDirectory
			};
			bool? result = dlg.ShowDialog();
			FileName = dlg.FileName;
			return result;
		}
	}

	public class VistaFolderBrowserDialog
	{
		public Environment.SpecialFolder RootFolder { get; set; }
		public string SelectedPath { get; set; }

		public bool? ShowDialog()
		{
			var dlg = new Microsoft.Win32.OpenFolderDialog
			{
				RootDirectory = Environment.GetFolderPath(RootFolder),
				InitialDirectory = SelectedPath
			};
			bool? result = dlg.ShowDialog();
			SelectedPath = dlg.FolderName;
			return result;
		}
	}
}
