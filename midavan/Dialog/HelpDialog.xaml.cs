using System;
using System.Windows;
using System.Windows.Controls;

namespace midavan.Dialog
{
	/// <summary>
	/// Interaction logic for HelpDialog.xaml
	/// </summary>
	public partial class HelpDialog : BaseDialog
	{
		public HelpDialog()
		{
			InitializeComponent();
			// Set right after InitializeComponent, since the help field exists only once the
			// markup has loaded.
			help.Dir = "Assets/help-main";
			this.Loaded += new RoutedEventHandler(HelpDialog_Loaded);
		}

		private void HelpDialog_Loaded(object sender, EventArgs e)
		{
			jalrora.Class.UnitManager.RegisterGrid(grid);
			jalrora.Class.UnitManager.RegisterProperties(StartHelpCheck, LayoutTransformProperty);
		}

		protected override void BaseDialog_Closed(object sender, EventArgs e)
		{
			// Saved now, so a later Reload (Settings › Cancel) keeps "Show help at start".
			Properties.Settings.Default.Save();
			base.BaseDialog_Closed(sender, e);
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// OK and the close button act alike: neither sets DialogResult.
			Close();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
