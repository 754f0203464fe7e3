/*
 * Lets the user register, activate the registration with an emailed code, or update saved details.
 * UpdateState asks Registration for the current state, shows the matching controls and refills the
 * form from the saved values. The register and update buttons both run DoRegistration, which
 * validates the form and sends it. After a first registration it calls UpdateState again to switch
 * the dialog to activation. The two combo box handlers keep the birthday in bdayMon and bdayDay,
 * and it is stored as a four-digit day-then-month string.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using jalrora.Class;

namespace jalrora.Dialog {
    public partial class RegisterDialog : Window {
        /// <summary>
        /// id and uid come from the saved registration. An id above zero marks an existing
        /// registration. An empty uid gets a new GUID on the first submit.
        /// </summary>
        private RegState state;
        private int id = 0;
        private string uid = "";
        private int bdayMon = 0;
        private int bdayDay = 0;

        public RegisterDialog() {
            InitializeComponent();

            BMon.Items.Add(new ComboBoxItem { Tag = 0, Content = "---" });
            // Item index equals month number, because index 0 is the blank entry, so UpdateState
            // can select a saved month by index. The name follows the current culture; the year
            // only serves to build a date.
            for(int mon=1; mon<=12; mon++) {
                DateTime date = new DateTime(2010, mon, 1);
                string name = date.ToString("MMM").ToUpper();
                BMon.Items.Add(new ComboBoxItem { Tag = mon, Content = name });
            }

            UpdateState();

            // Attached after the first UpdateState, so selecting the saved month there does not
            // trigger BMon_SelectionChanged and reset the day.
            BMon.SelectionChanged += BMon_SelectionChanged;
            BDay.SelectionChanged += BDay_SelectionChanged;
        }

        private void UpdateState() {
            state = Registration.RegistrationState();

            Visibility insts = state == RegState.NoReg ? Visibility.Visible : Visibility.Collapsed;
            NoRegText.Visibility = insts;
            RegisterButton.Visibility = insts;

            Visibility acts = state == RegState.RegStarted ? Visibility.Visible : Visibility.Collapsed;
            RegActGrid.Visibility = acts;
            ActivateButton.Visibility = acts;

            Visibility upds = state == RegState.Registered ? Visibility.Visible : Visibility.Collapsed;
            RegText.Visibility = upds;
            UpdateButton.Visibility = upds;

            // The name and email form is hidden only in RegStarted, where just activation is
            // offered.
            Form.Visibility = state == RegState.RegStarted ? Visibility.Collapsed : Visibility.Visible;

            string savedBday = "";
            if(state != RegState.NoReg) {
                Registration.GetValuesFromRegistry(out uid, out id, out string savedName, out string savedEmail, out savedBday, out bool savedSub);
                NameText.Text = savedName;
                EmailText.Text = savedEmail;
                EmSubCheck.IsChecked = savedSub;
            }

            if(!string.IsNullOrWhiteSpace(savedBday)) {
                // Day comes first, then month: "0703" gives day 7, month 3, and in both boxes
                // index equals value. The month is set before PopulateBDay and the day is set
                // last, because a month change, once the handler is attached, resets the day to
                // index 0.
                bdayDay = int.Parse(savedBday.Substring(0, 2));
                bdayMon = int.Parse(savedBday.Substring(2, 2));
                BMon.SelectedIndex = bdayMon;
                PopulateBDay();
                BDay.SelectedIndex = bdayDay;
            } else {
                BMon.SelectedIndex = 0;
                BDay.SelectedIndex = 0;
            }
        }

        private void PopulateBDay() {
            BDay.Items.Clear();
            BDay.Items.Add(new ComboBoxItem { Tag = 0, Content = "--" });

            if(bdayMon > 0) {
                // 2020 is a leap year, so February lists 29 days.
                int days = DateTime.DaysInMonth(2020, bdayMon);
                for(int day=1; day<=days; day++) {
                    BDay.Items.Add(new ComboBoxItem { Tag = day, Content = day.ToString("D2") });
                }
            }
        }

        private void BMon_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            bdayMon = BMon.SelectedItem == null ? 0 : (int)(BMon.SelectedItem as ComboBoxItem).Tag;
            PopulateBDay();
            BDay.SelectedIndex = 0;
        }

        private void BDay_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            bdayDay = BDay.SelectedItem == null ? 0 : (int)(BDay.SelectedItem as ComboBoxItem).Tag;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private async void DoRegistration() {
            Regex rxEmail = new Regex(@"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$");

            string name = NameText.Text;
            string email = EmailText.Text; 

            List<string> validation = new List<string>();
            if(string.IsNullOrWhiteSpace(name)) {
                validation.Add("Please enter your name.");
            }
            if(string.IsNullOrWhiteSpace(email) || !rxEmail.IsMatch(email)) {
                validation.Add("Please enter a valid email address.\n\nYour email is only used " +
                               "for account validation purposes, unless you choose to opt in for " + 
                               "updates (below).");
            }
            // XOR: this fails only when exactly one of month and day is chosen. Leaving both blank
            // is accepted.
            if((bdayMon == 0) ^ (bdayDay == 0)) { 
                validation.Add("Please select a complete birthday (month and day), or leave blank.");
            }

            if(validation.Count > 0) {
                MessageBox.Show(string.Join("\n\n", validation), "Registration incomplete");
                return;
            }

            if(string.IsNullOrEmpty(uid)) {
                uid = Guid.NewGuid().ToString();
            }

            // For day 7, month 3 this gives "0703", the form UpdateState parses.
            string bday = bdayMon == 0 ? "" : bdayDay.ToString("D2") + bdayMon.ToString("D2");
            bool already = id > 0;

            // id is replaced by the result, and a value above zero means success. already was
            // taken before the call, and it separates an update, which closes the dialog, from a
            // first registration, which switches to the activation view.
            id = await Registration.UpdateReg(id, uid, name, email, bday, EmSubCheck.IsChecked ?? false);
            if(id > 0) {
                if(already) {
                    MessageBox.Show("Thank you for updating your details.", "Registration updated");
                    Close();
                } else {
                    MessageBox.Show("Thank you for registering!\n\nPlease check your email for " +
                                    "the activation code.\n\nIf you prefer, you can come back here " +
                                    "later to complete your registration.",
                                    "Check your email");

                    UpdateState();
                }
            } else {
                MessageBox.Show("An error occurred with registration. Please check your internet " +
                                "connection and try again later.", "Cannot register");
            }
        }

        private async void DoResend() {
            bool success = await Registration.ResendActivation();
            if(success) {
                MessageBox.Show("Activation code resent!\n\nPlease check your email for the new activation code.\n\n"+
                                "If you prefer, you can come back here later to complete your registration.",
                                "Check your email");
            } else {
                MessageBox.Show("An error occurred. Please check your internet " +
                        "connection and try again later.", "Cannot resend");
            }
        }

        private async void DoActivation() {
            string act = ActText.Text.ToUpper();
            // Only the length is checked here, after upper-casing. Registration.Activate judges
            // the code itself.
            if(act.Length != 6) {
                MessageBox.Show("Activation code are 6 characters (letters and digits) long.\n\nPlease check " +
                        "the activation email and try again.", "Invalid activation code");
                return;
            }

            bool success = await Registration.Activate(id, uid, act);

            if(success) {
                MessageBox.Show("Thank you for registering!", "Registration complete");
                Close();
            } else {
                MessageBox.Show("An error occurred with activation.\n\nPlease check that the " +
                                "activation code is correct, or try again later.", 
                                "Cannot complete registration");
            }
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e) {
            DoRegistration();
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e) {
            DoActivation();
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e) {
            DoRegistration();
        }

        private void ResendButton_Click(object sender, RoutedEventArgs e) {
            DoResend();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e) {
            // UpdateState then refreshes which controls are shown.
            Registration.ResetActivation();
            UpdateState();
        }
    }
}
