/*
 * Asks for a password and closes with DialogResult true only when the typed text equals the
 * configured AppConfig password; the OK button and the Enter key both run the same check, and the
 * close button ends with DialogResult false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using jalrora.Class;

namespace midavan.Dialog
{
	/// <summary>
	/// Interaction logic for Password.xaml
	/// </summary>
	public partial class PasswordDialog : BaseDialog
	{
		public PasswordDialog()
		{
			InitializeComponent();

			this.Loaded += new RoutedEventHandler(PasswordDialog_Loaded);
		}

		private void PasswordDialog_Loaded(object sender, EventArgs e)
		{
			jalrora.Class.UnitManager.RegisterGrid(grid);
			jalrora.Class.UnitManager.RegisterProperties(PasswordText, FontSizeProperty);
		}

		private void Go()
		{
			bool valid = PasswordText.Password == AppConfig.Instance.Password;

			WrongLabel.Visibility = valid ? Visibility.Collapsed : Visibility.Visible;

			if (valid)
			{
				DialogResult = true;
				Close();
			}
			else
			{
				// On a wrong entry the box is emptied and refocused so the user can retype at once
				// while the warning stays visible.
				PasswordText.Clear();
				PasswordText.Focus();
			}
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			Go();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void PasswordText_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				Go();
			}
		}
	}
}
