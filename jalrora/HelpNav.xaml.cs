/*
 * Help viewer with a contents pane and a page pane, both loaded from files under Dir each time the
 * control is shown. Links in the contents pane open in the page pane. Page links using the act
 * scheme go to LinkClicked, and other pages are remembered in currentPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;
using jalrora.Class;

namespace jalrora {
    /// <summary>
    /// Interaction logic for HelpNav.xaml
    /// </summary>
    public partial class HelpNav : UserControl {
        /// <summary>
        /// Static, so every instance shares the last page viewed and reopens it.
        /// </summary>
        private static string currentPage;
        private static string contentsSource;
        private static string indexSource;

        public string Dir { get; set; }

        public LinkClickedEventHandler LinkClicked;

        public HelpNav() {
            InitializeComponent();
            Loaded += HelpNav_Loaded;
        }

        private void HelpNav_Loaded(object sender, RoutedEventArgs e) {
            contentsSource = FileUtil.SourceFileName(Dir + "/contents.html");
            indexSource = FileUtil.SourceFileName(Dir + "/index.html");

            // Loaded comes again each time the control is shown, so the handlers of the last showing
            // are taken off first.
            HtmlContents.Navigating -= HtmlContents_Navigating;
            HtmlPage.Navigating -= HtmlPage_Navigating;

            HtmlContents.Navigate(contentsSource);
            HtmlPage.Navigate(currentPage ?? indexSource);

            HtmlContents.Navigating += HtmlContents_Navigating;
            HtmlPage.Navigating += HtmlPage_Navigating;
        }

        private void HtmlContents_Navigating(object sender, NavigatingCancelEventArgs e) {
            // contents.html itself may load in this pane. Any other target is opened in the page
            // pane and cancelled here.
            if(e.Uri == null || System.IO.Path.GetFileName(e.Uri.LocalPath) == "contents.html") return;

            HtmlPage.Navigate(e.Uri);
            e.Cancel = true;
        }

        private void HtmlPage_Navigating(object sender, NavigatingCancelEventArgs e) {
            if(e.Uri == null) return;

            // If LinkClicked returns true, the navigation is cancelled and currentPage keeps the
            // earlier page.
            if(LinkClicked != null && e.Uri.Scheme.Equals("act")) {
                if(LinkClicked(this, e.Uri.LocalPath)) {
                    e.Cancel = true;
                    return;
                }
            }

            currentPage = e.Uri.LocalPath;
        }
    }
}
