/*
 * Shows a splash image at startup, builds the main window, and after a fixed delay fades the
 * splash out and shows the window. Static events relay dialog opened and closed notices, settings
 * are saved on exit, and unhandled dispatcher exceptions are logged and shown to the user.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace midavan {
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application {
        public static EventHandler DialogOpened;
        public static EventHandler DialogClosed;

        private SplashScreen splash;
        private MainWindow main;

        private const int MINIMUM_SPLASH_TIME = 1000;
        private const int SPLASH_FADE_TIME = 300;

        private async Task DelayShowMain() {
            await Task.Delay(MINIMUM_SPLASH_TIME);
            splash.Close(TimeSpan.FromMilliseconds(SPLASH_FADE_TIME));
            main.Show();
        }

        protected override void OnStartup(StartupEventArgs e) {
            splash = new SplashScreen("Assets/image/splash.png");
            // The first argument is false, so the splash does not close by itself; DelayShowMain
            // closes it.
            splash.Show(false, true);
            base.OnStartup(e);

            main = new MainWindow();
            // This call is not awaited, so OnStartup returns and the sound plays while the 1000 ms
            // delay runs.
            DelayShowMain();

            Class.Sound.Play(Class.Sound.Effect.Kea, false);
        }

        /// <summary>
        /// Raised with a null sender; nothing happens when there are no subscribers.
        /// </summary>
        public static void OpenedDialog() {
            DialogOpened?.Invoke(null, EventArgs.Empty);
        }

        public static void ClosedDialog() {
            DialogClosed?.Invoke(null, EventArgs.Empty);
        }

        private void Application_Exit(object sender, ExitEventArgs e) {
            //保存するよー
            midavan.Properties.Settings.Default.Save();
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            using (var log = new System.Diagnostics.EventLog("Application")) {
                log.Source = "Application";
                log.WriteEntry(e.Exception.ToString(), System.Diagnostics.EventLogEntryType.Error);
            }
            MessageBox.Show(e.Exception.Message);

            // Marking the exception handled keeps the application running after the message box
            // closes.
            e.Handled = true;
        }
    }
}
