/*
 * Shows an about page loaded from a bundled HTML file and turns link clicks inside it into
 * LinkClicked callbacks. On load it registers the layout grid, opens the page, and then attaches
 * the navigation hook.
 */
using jalrora.Class;
using System;
using System.IO;
using System.Windows;
using System.Windows.Navigation;

namespace midavan.Dialog
{
    public partial class AboutDialog : BaseDialog
    {
        public delegate void LinkClickedEventHandler(object sender, string link);

        /// <summary>
        /// Receives only the file name of a clicked link, so a link to docs/help.html arrives as
        /// help.html.
        /// </summary>
        public LinkClickedEventHandler LinkClicked;

        public AboutDialog()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(AboutDialog_Loaded);
        }

        private void AboutDialog_Loaded(object sender, EventArgs e)
        {
            UnitManager.RegisterGrid(grid);

            AboutHtml.Navigate(FileUtil.SourceFileName("Assets/html/about.html"));
            AboutHtml.Navigating += new NavigatingCancelEventHandler(AboutHtml_Navigating);
        }

        private void AboutHtml_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Every navigation that reaches this handler is cancelled, so the page stays shown and
            // the subscriber decides what the link does.
            LinkClicked?.Invoke(this, System.IO.Path.GetFileName(e.Uri.LocalPath));

            // System.IO.Path.GetFileName() を使用してファイル名を取得します
            e.Cancel = true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
