/*
 * Lets a registered user browse a server catalog of coloring books, see their credit balance, and
 * download a chosen book into its local folder, paying credits when it is not owned or free. Once
 * the page loads it fetches the catalog and the balance from svr.php, and builds one clickable
 * thumbnail per catalog line. Each thumbnail carries a BookInfo in its Tag. Clicking one sets
 * selectedInfo and switches to the book tab. The download button then uses that selection: it
 * fetches a zip from dl.php, unpacks it, and reports the purchase back to svr.php, whose reply
 * becomes the new balance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using jalrora.Class;

namespace kcb5tools.Pages
{
    public partial class DownloadPage : BasePage
    {
        /// <summary>
        /// The trailing slash matters: relative paths such as "name/cover.png" then resolve beneath
        /// catalog/ instead of replacing its last segment.
        /// </summary>
        readonly Uri catalogUri = new Uri(HttpUtil.siteUri, "catalog/");
        readonly Thickness spacing = new Thickness(4);
        readonly Thickness zeroThickness = new Thickness(0);
        private readonly int id;
        private readonly string uid;
        /// <summary>
        /// Background for thumbnails of books the user already owns, so they stand apart from the
        /// white unowned ones.
        /// </summary>
        private readonly Brush ownedBrushBG = new SolidColorBrush(Color.FromRgb(200, 220, 210));
        private readonly Brush defaultBorderBrush = Brushes.Silver;
        private readonly Brush hoverBorderBrush = Brushes.Blue;
        /// <summary>
        /// Set by Border_MouseDown; LoadColoringBook and Download read it, so the book tab and the
        /// download button act on the last thumbnail clicked.
        /// </summary>
        private BookInfo selectedInfo;
        /// <summary>
        /// Last balance reported by the server; the price check in Download compares against this
        /// cached value, not a fresh one.
        /// </summary>
        private int credits;

        public DownloadPage() : base()
        {
            InitializeComponent();
            // When the id and uid cannot be got, Loaded is never hooked, so the catalog and
            // balance stay unloaded; Download also refuses to run when id is 0 or uid is empty.
            if (!Registration.GetIdAndUid(out id, out uid, true))
            {
                MessageBox.Show("Cannot download coloring pages until registration is completed.\n\nPlease make sure you have registered and activated your account before proceeding.", "Not registered");
                return;
            }
            Loaded += DownloadPage_Loaded;
        }

        private void DownloadPage_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCatalog();
            GetBalance();
            // Collapsing every tab header leaves the tabs switchable only from code, through
            // CatalogTab and BookTab.
            foreach (TabItem item in PageTabs.Items) item.Visibility = Visibility.Collapsed;
            PageTabs.SelectedItem = CatalogTab;
        }

        private void ShowCredits()
        {
            CreditsLabel.Content = string.Format("You currently have {0} credits.", credits);
        }

        /// <summary>
        /// Sends the id and uid with method "bal" and treats the whole reply body as the balance; a
        /// non-success status leaves credits and the label unchanged.
        /// </summary>
        private async void GetBalance()
        {
            HttpResponseMessage response = await HttpUtil.ServerPostRequest(new Dictionary<string, string>
            {
                { "m", "bal" },
                { "id", id.ToString() },
                { "uid", uid },
            }, "svr.php");

            if (response.IsSuccessStatusCode)
            {
                string r = await response.Content.ReadAsStringAsync();
                credits = int.Parse(r);
                ShowCredits();
            }
        }

        private async void LoadCatalog()
        {
            // The wait cursor is set through the dispatcher before the request, and the finally
            // block resets it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;
            });
            try
            {
                HttpResponseMessage response = await HttpUtil.ServerPostRequest(new Dictionary<string, string>
                {
                    { "m", "cat" },
                    { "id", id.ToString() },
                    { "uid", uid },
                }, "svr.php");

                if (response.IsSuccessStatusCode)
                {
                    string r = await response.Content.ReadAsStringAsync();
                    // Each line of the reply becomes one thumbnail, in server order. Empty lines, such as
                    // after a final newline, are no books.
                    string[] lines = r.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                    // The page is kept between visits, so the catalog of the last visit is replaced.
                    CatalogThumbs.Children.Clear();
                    foreach (string line in lines)
                    {
                        AddBookThumb(new BookInfo(line));
                    }
                }
            }
            finally
            {
                // The wait cursor is reset whether the request succeeded, failed or threw.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                });
            }
        }

        /// <summary>
        /// Fills the book tab from selectedInfo, so a thumbnail must have been clicked first. Owned
        /// books get the free-replacement text; unowned ones show the page count and either FREE or
        /// the credit price.
        /// </summary>
        private void LoadColoringBook()
        {
            string name = selectedInfo.name;
            CoverImage.Source = GetBookImage(name, "cover.png");
            PagesImage.Source = GetBookImage(name, "pages.jpg");
            TitleLabel.Content = name;
            DescText.Text = selectedInfo.desc;
            if (selectedInfo.IsOwned)
            {
                InfoText.Text = $"You already own this coloring book (since {selectedInfo.OwnDtText}).\n\nIf your copy has been lost or damaged you can replace it by downloading again for free.";
            }
            else
            {
                InfoText.Text = $"This coloring book has {selectedInfo.PagesText}. \n\n";
                if (selectedInfo.price == 0)
                {
                    InfoText.Text += "It is FREE to download.";
                }
                else
                {
                    InfoText.Text += $"To download, costs {selectedInfo.PriceText}.";
                }
            }
            PageTabs.SelectedItem = BookTab;
        }

        /// <summary>
        /// Builds the image URL as catalog/&lt;bookName&gt;/&lt;imageName&gt;. Revalidate lets WPF
        /// use a cached copy only after checking it with the server, so a changed cover on the
        /// server is shown.
        /// </summary>
        private ImageSource GetBookImage(string bookName, string imageName)
        {
            Uri uri = new Uri(catalogUri, bookName + "/" + imageName);
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.Revalidate);
            bitmap.UriSource = uri;
            bitmap.EndInit();
            return bitmap;
        }

        /// <summary>
        /// Creates one catalog tile: a bordered stack of small cover, name, page count, and price
        /// or owned date, each 120 wide. The Tag holds the BookInfo that Border_MouseDown reads
        /// back.
        /// </summary>
        private void AddBookThumb(BookInfo info)
        {
            Border border = new Border
            {
                Tag = info,
                Margin = spacing,
                Padding = spacing,
                Background = info.IsOwned ? ownedBrushBG : Brushes.White,
                BorderBrush = defaultBorderBrush,
                BorderThickness = new Thickness(3),
                Cursor = Cursors.Hand,
            };
            // Enter and leave swap the border between silver and blue as a hover cue; a press
            // opens the book tab.
            border.MouseDown += Border_MouseDown;
            border.MouseEnter += Border_MouseEnter;
            border.MouseLeave += Border_MouseLeave;
            CatalogThumbs.Children.Add(border);

            var panel = new StackPanel();
            border.Child = panel;

            // get cover-sm.jpg
            var cover = new Image
            {
                Width = 120,
                Height = 120,
                Margin = spacing,
                Source = GetBookImage(info.name, "cover-sm.jpg"),
            };
            panel.Children.Add(cover);

            // name
            var nameLabel = new Label
            {
                Content = info.name,
                FontSize = 12,
                FontWeight = FontWeights.DemiBold,
                Padding = zeroThickness,
                Width = 120,
            };
            panel.Children.Add(nameLabel);

            // number of images
            var pagesLabel = new Label
            {
                Content = info.PagesText,
                FontSize = 12,
                Padding = zeroThickness,
                Width = 120,
            };
            panel.Children.Add(pagesLabel);

            // price
            var priceLabel = new Label
            {
                Content = info.OwnedOrPrice,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                FontSize = 12,
                Padding = zeroThickness,
                Width = 120,
            };
            panel.Children.Add(priceLabel);
            Common.AllowUIToUpdate();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is always one of the Borders from AddBookThumb, whose Tag is its
            // BookInfo.
            selectedInfo = (sender as Border).Tag as BookInfo;
            LoadColoringBook();
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = defaultBorderBrush;
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).BorderBrush = hoverBorderBrush;
        }

        /// <summary>
        /// Runs on a thread-pool task from Download, so every value it needs comes in as a
        /// parameter. Any exception here surfaces in Download as an AggregateException.
        /// </summary>
        private async Task DownloadBook(int id, string uid, int bookId, string bookName, string dir)
        {
            Stream zippedDownload = await HttpUtil.ServerGetStream(new Dictionary<string, string>
            {
                { "id", id.ToString() },
                { "uid", uid },
                { "bookId", bookId.ToString() },
                { "bookName", bookName },
            }, "dl.php");
            // save download to book dir
            string baseDir = Path.GetFullPath(dir);
            // The separator is appended so the prefix test below accepts only paths inside the
            // folder. Without it, a book folder "Cats" would also match a sibling "Cats2".
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            using (ZipArchive zip = new ZipArchive(zippedDownload))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    // Each entry path is resolved against the book folder. For example, with
                    // baseDir "C:\Books\Cats\" an entry "../Dogs/a.png" resolves to
                    // "C:\Books\Dogs\a.png", fails the prefix test and is skipped.
                    string filename = Path.GetFullPath(Path.Combine(baseDir, entry.FullName));
                    if (!filename.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    string fullDir = Path.GetDirectoryName(filename);
                    if (!Directory.Exists(fullDir))
                    {
                        Directory.CreateDirectory(fullDir);
                    }
                    // A folder entry has no file name; its folder was made just above.
                    if (entry.Name.Length == 0)
                    {
                        continue;
                    }
                    // ExtractToFile is called without overwrite, so it throws if the file already
                    // exists; that exception fails the whole download.
                    entry.ExtractToFile(filename);
                }

            }
        }

        /// <summary>
        /// Checks run in this order: local folder, then credits, then confirmation, then download,
        /// then the purchase report. Every value of the selection is copied first, so later steps
        /// use one consistent book.
        /// </summary>
        private async void Download()
        {
            if (id == 0 || string.IsNullOrEmpty(uid)) return;

            string bookName = selectedInfo.name;
            ColoringBook book = new ColoringBook(bookName);
            bool exists = book.Exists;
            string replacedDir = book.Dir + ".replaced";
            int bookId = selectedInfo.id;
            bool owned = selectedInfo.IsOwned;
            int price = selectedInfo.price;
            string priceText = selectedInfo.PriceText;

            // An existing folder is only replaced for an owned book. For an unowned book with the
            // same name the user must clear the folder first, so the download never mixes into a
            // foreign folder.
            if (exists)
            {
                if (owned)
                {
                    if (MessageBox.Show($"The \"{bookName}\" coloring book is already installed.\n\nDo you want to replace it?", "Coloring book exists", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }
                    // The old folder is moved aside, and deleted only once the new copy is on disk.
                    Directory.Move(book.Dir, replacedDir);
                }
                else
                {
                    MessageBox.Show($"A coloring book named \"{bookName}\" already exists.\n\nYou will need to delete or rename the existing book before you can continue.", "Coloring book exists");
                    return;
                }
            }

            // Owned books skip both credit checks. For example, price 5 with 3 credits stops here,
            // while a price of 0 passes both checks without asking.
            if (!owned && price > credits)
            {
                MessageBox.Show($"The \"{bookName}\" coloring book costs {priceText}.\n\nYou have {credits} credit(s).\n\nYou need to buy more credits before you can proceed.", "Insufficient credits");
                return;
            }
            if (!owned && price > 0)
            {
                if (MessageBox.Show($"The \"{bookName}\" coloring book costs {priceText}.\n\nThe credits will be deducted from your balance.\n\nContinue?", $"You are about to spend {priceText}", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
            }

            // Wait blocks until the download task ends and wraps any failure in an
            // AggregateException, whose inner exception's message is shown below.
            Task downloadTask = Task.Run(() => DownloadBook(id, uid, bookId, bookName, book.Dir));
            try
            {
                downloadTask.Wait();
            }
            catch (AggregateException ex)
            {
                // A failed download leaves no part of the new copy, and a replaced book as it was.
                if (Directory.Exists(book.Dir)) Directory.Delete(book.Dir, true);
                // Moves the old copy back only when one was moved aside at the start.
                if (exists) Directory.Move(replacedDir, book.Dir);
                MessageBox.Show($"The \"{bookName}\" coloring book could not be downloaded.\n\n{ex.InnerException.Message}", "Download failed");
                return;
            }
            // The old copy is dropped only now that the new one has been extracted.
            if (exists) Directory.Delete(replacedDir, true);
            ColoringBook.AddToBookNameList(bookName);

            // Runs for owned and free books too, sending the price shown. A numeric reply becomes
            // the new balance; for example, 10 credits and price 4 with reply "6" shows 6. A null
            // or non-numeric reply keeps the old figure in the message.
            string ret = await PurchaseBook(id, uid, bookId, price);
            if (int.TryParse(ret, out int n))
            {
                credits = n;
                ShowCredits();
            }
            string message;
            if (owned)
            {
                message = $"You already purchased this book ({selectedInfo.OwnDtText}).\n\n" +
                $"You still have {credits} credit(s) remaining. None were deducted.";
            }
            else if (price > 0)
            {
                message = $"You have {credits} credit(s) remaining. {priceText} were deducted.";
            }
            else
            {
                message = $"This coloring book is free!\n\n" +
                $"You still have {credits} credit(s) remaining. None were deducted.";
            }
            MessageBox.Show($"Congratulations! Your new coloring book has been downloaded.\n\n{message}", "Download complete");
        }

        /// <summary>
        /// Reports the download with method "own". It returns the reply body on success and null
        /// otherwise, so a server error is not thrown.
        /// </summary>
        private async Task<string> PurchaseBook(int id, string uid, int bookId, int price)
        {
            HttpResponseMessage response = await HttpUtil.ServerPostRequest(new Dictionary<string, string>
            {
                { "m", "own" },
                { "id", id.ToString() },
                { "uid", uid },
                { "bookId", bookId.ToString() },
                { "price", price.ToString() },
            }, "svr.php");
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }
            return null;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            PageTabs.SelectedItem = CatalogTab;
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            Download();
        }

        private void CreditButton_Click(object sender, RoutedEventArgs e)
        {
            HttpUtil.GetCredits(id, uid);
        }

        /// <summary>
        /// Refreshes the balance whenever the page regains focus, so a balance changed outside the
        /// page shows up here.
        /// </summary>
        private void DownloadPage_GotFocus(object sender, RoutedEventArgs e)
        {
            GetBalance();
        }

        /// <summary>
        /// One catalog line, split on '|' into id, name, description, page count, price and owned
        /// date, in that order. A line with fewer than six fields makes the indexing throw, which
        /// ends LoadCatalog.
        /// </summary>
        class BookInfo
        {
            public BookInfo(string parts)
            {
                string[] fields = parts.Split('|');
                // Numbers that fail to parse are left at 0; a price of 0 reads as FREE.
                int.TryParse(fields[0], out id);
                name = fields[1];
                desc = fields[2];
                int.TryParse(fields[3], out pages);
                int.TryParse(fields[4], out price);
                // An empty or unparsable date leaves ownDt at its default, which IsOwned reads as
                // not owned. For example, "7|Cats|text|12|5|" gives book 7 with 12 pages at 5
                // credits, unowned.
                DateTime.TryParse(fields[5], out ownDt);
            }
            public readonly int id;
            public readonly string name;
            public readonly string desc;
            public readonly int pages;
            public readonly int price;
            public readonly DateTime ownDt;
            public bool IsOwned { get => ownDt != default(DateTime); }
            public string PagesText { get => pages.ToString() + " pages"; }
            public string PriceText { get => price == 0 ? "FREE" : price.ToString() + " credits"; }
            /// <summary>
            /// Day, short month name and two-digit year, as shown on tiles and in messages.
            /// </summary>
            public string OwnDtText { get => ownDt.ToString("d MMM yy"); }
            public string OwnedOrPrice { get => ownDt == default(DateTime) ? PriceText : "owned: " + OwnDtText; }
        }
    }
}
