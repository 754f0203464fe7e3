/*
 * Lets the user pick a coloring page in two steps inside one tab control whose headers are hidden:
 * first a grid of book covers, then a grid of the chosen book's pages. Choosing a cover loads that
 * book's pages into the page grid and switches tabs. Choosing a page raises PageSelected with the
 * current book and page, then closes the dialog. Both grids page through buttons or the PageUp and
 * PageDown keys, and each paging step refreshes the matching count label and pager. The book and
 * page passed to the constructor preselect the grids once the dialog has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using midavan.Class;
using jalrora.Class;
using midavan.Control;
using System;

namespace midavan.Dialog
{
	/// <summary>
	/// Interaction logic for ColoringBookDialog.xaml
	/// </summary>
	public partial class ColoringBookDialog : BaseDialog
	{
		/// <summary>
		/// Current choices; they start as the constructor's arguments, either of which may be null,
		/// and are replaced as the user picks.
		/// </summary>
		private ColoringBook selectedBook;
		private ColoringPage selectedPage;

		public event EventHandler<ColoringBookDialogEventArgs> PageSelected;

		public ColoringBookDialog(ColoringBook book, ColoringPage page)
		{
			InitializeComponent();

			selectedBook = book;
			selectedPage = page;

			BookGrid.ItemSelected += BookSelected;
			PageGrid.ItemSelected += PageSelectedFromGrid;

			this.Loaded += new RoutedEventHandler(ColoringBookDialog_Loaded);
		}

		private void ColoringBookDialog_Loaded(object sender, RoutedEventArgs e)
		{
			LoadBookCovers();

			// tab headers are never shown
			foreach (object o in PageTabs.Items)
			{
				(o as TabItem).Visibility = Visibility.Collapsed;
			}

			// With a preselected book the dialog opens straight on that book's pages instead of
			// the covers.
			if (selectedBook != null)
			{
				LoadBook(selectedBook);
				PageTabs.SelectedItem = PageTab;
			}

			if (selectedPage != null)
			{
				PageGrid.Selected = selectedPage;
			}
		}

		private void BookSelected(object sender, RoutedPropertyChangedEventArgs<object> args)
		{
			PageTabs.SelectedItem = PageTab;
			selectedBook = (ColoringBook)args.NewValue;
			LoadBook(selectedBook);
			Sound.Play(Sound.Effect.PageTurn);
		}

		private void PageSelectedFromGrid(object sender, RoutedPropertyChangedEventArgs<object> args)
		{
			selectedPage = (ColoringPage)args.NewValue;

			// With no subscriber the choice is only stored and the dialog stays open; the page
			// itself is passed as the event's sender.
			if (PageSelected != null)
			{
				PageSelected(selectedPage, new ColoringBookDialogEventArgs(selectedBook, selectedPage));
				Close();
			}
		}

		private void LoadBookCovers()
		{
			BookGrid.ClearThumbnails();

			foreach (ColoringBook book in ColoringBook.ColoringBooks)
			{
				BookGrid.AddThumbnail(book.Cover, book);
			}

			BookGrid.Resize();
			BookGrid.Selected = selectedBook;
			UpdateBooksLabel();
		}

		private void UpdateBooksLabel()
		{
			// The pager is collapsed when all items fit on one grid page.
			BookPager.Visibility = BookGrid.PageCount > 1 ? Visibility.Visible : Visibility.Collapsed;
			BooksLabel.Content = BookGrid.Showing + " books";
		}

		private void LoadBook(ColoringBook book)
		{
			// Clearing first keeps thumbnails from an earlier book out of the page grid.
			PageGrid.ClearThumbnails();

			foreach (ColoringPage page in book.Pages)
			{
				PageGrid.AddThumbnail(page.Thumb, page);
			}

			PageGrid.Resize();
			PageGrid.Selected = selectedPage;
			UpdatePagesLabel();
		}

		private void UpdatePagesLabel()
		{
			PagePager.Visibility = PageGrid.PageCount > 1 ? Visibility.Visible : Visibility.Collapsed;
			PagesLabel.Content = PageGrid.Showing + " pages";
		}

		private void BackToBooks()
		{
			Sound.Play(Sound.Effect.PageTurn);
			PageTabs.SelectedItem = BookTab;
		}

		private void BookButton_Click(object sender, RoutedEventArgs e)
		{
			BackToBooks();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void BooksBack()
		{
			BookGrid.GoToPreviousPage();
			UpdateBooksLabel();
		}

		private void BooksFwd()
		{
			BookGrid.GoToNextPage();
			UpdateBooksLabel();
		}

		private void PagesBack()
		{
			PageGrid.GoToPreviousPage();
			UpdatePagesLabel();
		}

		private void PagesFwd()
		{
			PageGrid.GoToNextPage();
			UpdatePagesLabel();
		}

		private void BooksBackButton_Click(object sender, RoutedEventArgs e)
		{
			BooksBack();
		}

		private void BooksFwdButton_Click(object sender, RoutedEventArgs e)
		{
			BooksFwd();
		}

		private void PagesBackButton_Click(object sender, RoutedEventArgs e)
		{
			PagesBack();
		}

		private void PagesFwdButton_Click(object sender, RoutedEventArgs e)
		{
			PagesFwd();
		}

		private void ColoringBookDialog_KeyDown(object sender, KeyEventArgs e)
		{
			// Only bare keys act, so Shift+PageDown or Ctrl+Backspace are ignored; PageUp and
			// PageDown page whichever grid is showing, and Backspace returns to the covers only
			// from the page view.
			if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
			{
				bool showingBooks = (PageTabs.SelectedItem == BookTab);

				switch (e.Key)
				{
					case Key.PageUp:
						if(showingBooks)
						{
							BooksBack();
						}
						else
						{
							PagesBack();
						}
						break;

					case Key.PageDown:
						if(showingBooks)
						{
							BooksFwd();
						}
						else
						{
							PagesFwd();
						}
						break;

					case Key.Back:
						if(!showingBooks)
						{
							BackToBooks();
						}
						break;
				}
			}
		}
	}
}
