/*
 * Hosts tool pages in a frame and switches between them from menu items, keyboard shortcuts and
 * help-page links. Each page is created on first use, its Closed event is subscribed then, and the
 * same instance is reused on later visits, so handlers are added only once. Every switch goes
 * through GotoPage, which asks the shown page's CanLeave first; window closing uses the same
 * check. Book, remap, download and credit actions first pass OnlyIfRegistered, while catalog,
 * settings and help do not. The help page is shown when the window loads.
 */
using jalrora;
using kcb5tools.Pages;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Resources;

namespace kcb5tools
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Page the frame shows, or null when the frame is empty; its CanLeave decides whether
		/// navigation or closing may proceed.
		/// </summary>
		private BasePage currentPage = null;

		HelpPage helpPage = null;
		CatalogPage catalogPage = null;
		DownloadPage dlPage = null;
		BookPage bookPage = null;
		MapPage mapPage = null;
		SettingsPage settingsPage = null;

		public MainWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns true for every registration state except Unregistered and Incomplete. For those
		/// two it offers the registration dialog and returns false even after the dialog closes, so
		/// the user must start the action again.
		/// </summary>
		bool OnlyIfRegistered()
		{
			jalrora.Class.RegState reg = jalrora.Class.Registration.RegistrationState();
			switch (reg)
			{
				case jalrora.Class.RegState.Unregistered:
				{
						MessageBoxResult m = MessageBox.Show("This function is only available to registered users.\n\nIt only takes a minute to register.\n\nWould you like to register now?", "Register users only", MessageBoxButton.YesNo);
						if (m == MessageBoxResult.Yes)
						{
							DoRegistration();
						}

						return false;
				}
				
				case jalrora.Class.RegState.Incomplete:
				{
						MessageBoxResult m = MessageBox.Show("Please complete your registration first.\n\nSee your activation email for details.\n\nWould you like to complete registration now?", "Complete registration", MessageBoxButton.YesNo);
						if (m == MessageBoxResult.Yes)
						{
							DoRegistration();
						}

						return false;
				}
				
				default:
					return true;
			}			
		}

		/// <summary>
		/// If CanLeave refuses, both the frame and currentPage stay unchanged. A null page empties
		/// the frame.
		/// </summary>
		void GotoPage (BasePage page)
		{
			if (currentPage == null || currentPage.CanLeave())
			{
				// ReSharper disable once Xaml.BindingWithContextNotResolved
				frame.Content = page;
				currentPage = page;				
			}			
		}

		void PageClosed (object sender, EventArgs args)
		{
			// Closing a page still goes through GotoPage, so the closing page is asked CanLeave
			// and can keep itself shown.
			GotoPage(null);
		}

		void EditCatalog()
		{
			if (catalogPage == null)
			{
				catalogPage = new CatalogPage();
				// ReSharper disable once UseObjectOrCollectionInitializer
				catalogPage.Closed += PageClosed;
			}
			GotoPage(catalogPage);
		}

		void UseBookPage (BookPageMode mode)
		{
			if (bookPage == null)
			{				
				bookPage = new BookPage();
				bookPage.Closed += PageClosed;
			}

			// One BookPage serves New, Import and Edit; the mode is set on every visit, only once
			// the page shown has agreed to leave, so it is not asked again.
			if (currentPage == null || currentPage.CanLeave())
			{
				currentPage = null;
				bookPage.Mode = mode;
				GotoPage(bookPage);
			}
		}

		void NewBook()
		{
			if (OnlyIfRegistered())
			{
				UseBookPage(BookPageMode.New);
			}
		}

		void ImportBook()
		{
			if (OnlyIfRegistered())
			{
				UseBookPage(BookPageMode.Import);
			}
		}

		void EditBook()
		{
			if (OnlyIfRegistered())
			{
				UseBookPage(BookPageMode.Edit);
			}
		}

		void RemapPages()
		{
			if (OnlyIfRegistered())
			{
				if (mapPage == null)
				{
					mapPage = new MapPage();
					mapPage.Closed += PageClosed;
				}
				GotoPage(mapPage);
			}
		}

		void Download()
		{
			if (OnlyIfRegistered())
			{
				if (dlPage == null)
				{
					dlPage = new DownloadPage();
					dlPage.Closed += PageClosed;
				}
				GotoPage(dlPage);
			}
		}		

		void GetCredits()
		{
			if (OnlyIfRegistered())
			{
				// Declining the prompt does nothing; the id and uid are read only after the user
				// agrees.
				if (MessageBox.Show("To get credits, a browser window will be opened on the Kea Coloring Book website.\n\nPlease click 'Yes' to proceed.", "Browser Access", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					int id;
					string uid;

					jalrora.Class.Registration.GetIdAndUid(out id, out uid, true);
					jalrora.Class.HttpUtil.GetCredits(id, uid);
				}
			}
		}

		void Settings()
		{
			if (settingsPage == null)
			{
				settingsPage = new SettingsPage();
				settingsPage.Closed += PageClosed;
			}
			GotoPage(settingsPage);
		}

		void Help()
		{
			if (helpPage == null)
			{ 
				helpPage = new HelpPage();
				helpPage.Closed += PageClosed;
				// Only the help page raises links; they are routed through HelpLinkClicked.
				helpPage.LinkClicked += HelpLinkClicked;
			}
			GotoPage(helpPage);
		}

		/// <summary>
		/// Maps a help link name to the same action its menu item runs, so registration checks
		/// still apply. Returns true for a known name and false for any other, including null,
		/// which matches no case.
		/// </summary>
		bool HelpLinkClicked (object sender, string link)
		{
			switch (link)
			{
				case "registration":
					DoRegistration();
					return true;

				case "download":
					Download();
					return true;

				case "getcredits":
					GetCredits();
					return true;

				case "import":
					ImportBook();
					return true;

				case "newbook":
					NewBook();
					return true;

				case "editbook":
					EditBook();
					return true;

				case "reorder":
					EditCatalog();
					return true;
					
				case "remap":
					RemapPages();
					return true;

			}

			return false;
		}

		void GameCreditsMenu_Click (object sender, RoutedEventArgs e)
		{
			GetCredits();
		}

		void BookNewMenu_Click(object sender, RoutedEventArgs e)
		{
			NewBook();
		}

		void BookImportMenu_Click(object sender, RoutedEventArgs e)
		{
			ImportBook();
		}

		void BookEditMenu_Click(object sender, RoutedEventArgs e)
		{
			EditBook();
		}

		void PageTuneMenu_Click(object sender, RoutedEventArgs e)
		{
			RemapPages();
		}

		void GameSettingsMenu_Click(object sender, RoutedEventArgs e)
		{
			Settings();
		}

		void HelpMenu_Click(object sender, RoutedEventArgs e)
		{
			Help();
		}

		void FileExitMenu_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Unmodified F1 and F8 open help and settings; with Control alone, D, E, I, M, O and N run
		/// download, edit, import, remap, reorder and new. Modifiers are compared for equality, so
		/// combinations such as Ctrl+Shift are ignored.
		/// </summary>
		void Window_KeyDown (object sender, KeyEventArgs e)
		{
			if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
			{
				switch (e.Key)
				{
					case Key.F1:
						Help();
						break;

					case Key.F8:
						Settings();
						break;

						default:
						break;
				}
			}
			else if(e.KeyboardDevice.Modifiers == ModifierKeys.Control)
			{
				switch (e.Key)
				{
					case Key.D:
						Download();
						break;

					case Key.E:
						EditBook();
						break;

					case Key.I:
						ImportBook();
						break;
					
					case Key.M:
						RemapPages();
						break;

					case Key.O:
						EditCatalog();
						break;

					case Key.N:
						NewBook();
						break;

						default:
						break;
				}
			}
		}

		private void FileRegisterMenu_Click(object sender, RoutedEventArgs e)
		{
			DoRegistration();
		}

		void DoRegistration()
		{
			// Owning the dialog keeps it over this window; ShowDialog blocks until it is closed.
			var dlg = new jalrora.Dialog.RegisterDialog();
			dlg.Owner = this;
			dlg.ShowDialog();
		}

		void BookDownloadMenu_Click(object sender, RoutedEventArgs e)
		{
			Download();
		}

		void BookOrderMenu_Click(object sender, RoutedEventArgs e)
		{
			EditCatalog();
		}

		void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is cancelled when the shown page refuses to leave, for example when the user
			// cancels a save prompt.
			if (currentPage != null && !currentPage.CanLeave())
				e.Cancel = true;
		}

		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Help();
		}
	}
}
