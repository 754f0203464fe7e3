/*
 * Shows help content through a navigation control whose folder is set to Assets/help.
 */
using System.Windows;
using System.Windows.Controls;
using jalrora;

namespace kcb5tools.Pages
{
    /// <summary>
    /// HelpPage.xaml の相互作用ロジック
    /// </summary>
    public partial class HelpPage : BasePage
    {
        /// <summary>
        /// Gets and sets Nav's own handler directly.
        /// </summary>
        public LinkClickedEventHandler LinkClicked { get => Nav.LinkClicked; set => Nav.LinkClicked = value; }

        public HelpPage()
        {
            InitializeComponent();
            // Nav exists only after InitializeComponent, so the folder is assigned here.
            Nav.Dir = "Assets/help";
        }
    }
}
