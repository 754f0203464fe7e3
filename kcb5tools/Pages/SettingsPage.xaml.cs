/*
 * Edits the shared settings in AppConfig.Instance: the combos write their choices straight into
 * that object, while the password is copied in only when a save succeeds. Loading fills the
 * controls from the config before setting the loaded flag, so the change events that filling
 * raises do not mark the page as changed. The save button's enabled state serves as the
 * unsaved-changes flag that CanLeave checks, and declining to save reloads the config to drop the
 * combo edits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using jalrora.Class;

namespace kcb5tools.Pages
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : BasePage
    {
        /// <summary>
        /// Shown in place of a stored password, so the real one never appears in the box; a save
        /// that still finds it keeps the stored password.
        /// </summary>
        const string DummyPassword = "********";
        string oldPassword;
        bool hasOldPassword = false;

        /// <summary>
        /// Stays false until SettingsPage_Loaded has filled the controls, so Modified ignores the
        /// events raised by that filling.
        /// </summary>
        bool loaded = false;

        public SettingsPage()
        {
            InitializeComponent();
        }

        void Modified()
        {
            if (loaded)
            {
                SaveButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// False when the old password does not match; nothing is saved then.
        /// </summary>
        bool Save() {
            // Disabled first so that a successful save leaves the page marked unchanged; a
            // mismatch enables it again below.
            SaveButton.IsEnabled = false;
            if (hasOldPassword)
            {
                string oldPass = OldPasswordText.Text;
                // The check is an exact, case-sensitive match against the password taken at load
                // or at the last save.
                if (oldPass.Equals(oldPassword))
                {
                    // The stars mean the password is unchanged.
                    if (!PasswordText.Text.Equals(DummyPassword))
                        AppConfig.Instance.Password = PasswordText.Text;
                }
                else
                {
                    MessageBox.Show(
                        "Old password does not match.\n\nPlease enter the previously used password and then try again.",
                        "Password does not match"
                    );
                    SaveButton.IsEnabled = true;
                    return false;
                }
            }
            else
            {
                // With no stored password there is nothing to check, so the box's text is stored
                // as it is; an empty box leaves the page with no password.
                AppConfig.Instance.Password = PasswordText.Text;
            }
            AppConfig.Save();
            // The password just saved is the one the next save must be given.
            TakeOldPassword();
            MessageBox.Show("Your changes have been saved.", "Saved");
            return true;
        }

        public override bool CanLeave()
        {
            // The button is enabled only after a change that has not been saved yet.
            if (SaveButton.IsEnabled)
            {
                var result = MessageBox.Show(
                    "Changes have been made.\n\nDo you want to save before continuing?",
                    "Save changes?", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    // A failed save stays on the page, so the old password can be put right.
                    if (!Save()) return false;
                }
                else
                {
                    // No: the changes the combos made to the shared config are dropped.
                    AppConfig.Reload();
                }
            }
            return true;
        }

        private void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            SaveSizeCombo.SelectedValue = AppConfig.Instance.SaveSize.ToString();
            AllowPrintCombo.SelectedValue = AppConfig.Instance.AllowPrint.ToString();
            TakeOldPassword();
            if (hasOldPassword)
            {
                // This raises TextChanged, but loaded is still false here, so the save button
                // stays disabled.
                PasswordText.Text = DummyPassword;
            }
            loaded = true;
        }

        /// <summary>
        /// The saved password becomes the one a save must be given, and the old password box shows
        /// only when there is one.
        /// </summary>
        void TakeOldPassword()
        {
            oldPassword = AppConfig.Instance.Password;
            hasOldPassword = !String.IsNullOrEmpty(oldPassword);
            OldPasswordLabel.Visibility = hasOldPassword ? Visibility.Visible : Visibility.Collapsed;
            OldPasswordText.Visibility = hasOldPassword ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SaveSizeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string value = SaveSizeCombo.SelectedValue.ToString();
            // A value that is not a number is stored as 0.
            if (!int.TryParse(value, out int saveSize)) saveSize = 0;
            // Comparing before writing means picking the value already set does not enable Save.
            if(AppConfig.Instance.SaveSize != saveSize)
            {
                AppConfig.Instance.SaveSize = saveSize;
                Modified();
            }
        }

        private void AllowPrintCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string value = AllowPrintCombo.SelectedValue.ToString();
            // A value that names no Allow member falls back to Allow.Print.
            if (!Enum.TryParse(value, out Allow allow)) allow = Allow.Print;
            if (AppConfig.Instance.AllowPrint != allow)
            {
                AppConfig.Instance.AllowPrint = allow;
                Modified();
            }
        }

        private void PasswordText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Modified();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void PasswordText_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clearing the stars on focus lets a new password be typed without deleting them
            // first.
            if (PasswordText.Text.Equals(DummyPassword))
            {
                PasswordText.Clear();
            }
        }
    }
}
