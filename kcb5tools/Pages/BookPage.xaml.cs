/*
 * Lets the user create, import or edit a coloring book: its name, its cover image and its ordered
 * list of pages, shown as a panel of thumbnails. The Mode setter picks which panels are visible
 * and resets the page. It then either reserves an unused 'Untitled' book folder, lists existing
 * books for editing, or waits for a source folder of GIF files to import. Edits stay in memory (a
 * pending cover in newCover, thumbnail reorders and deletions tracked by thumbsChanged and
 * deletePages) and reach disk when Save runs, while Import writes a whole new book folder from the
 * source GIFs. CanLeave uses Changed to decide whether to prompt before the page is left.
 */
using jalrora.Class;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace kcb5tools.Pages
{
    /// <summary>
    /// Selects which panels SetMode shows and which leave check CanLeave runs; New and Edit share
    /// the save path through CanLeaveEdit.
    /// </summary>
    public enum BookPageMode
    {
        New,
        Import,
        Edit
    }

    public partial class BookPage : BasePage
    {
        /// <summary>
        /// The book being edited or created; null after ClearBook. Save returns false,
        /// AddButton_Click shows a message and DeleteBookButton_Click returns while it is null.
        /// </summary>
        ColoringBook coloringBook;
        /// <summary>
        /// Folder chosen in Import mode; Import and CoverImage_MouseDown refuse to proceed while it
        /// is null, and ImportColoringPages copies cover.png from it.
        /// </summary>
        string sourcePath;
        /// <summary>
        /// Name of the book as last loaded or saved; Changed compares the name box against it, so a
        /// mismatch counts as an unsaved rename.
        /// </summary>
        string selectedBookName = "";

        /// <summary>
        /// Write-only: assigning a mode reconfigures and clears the page through SetMode.
        /// </summary>
        public BookPageMode Mode { set => SetMode(value); }

        /// <summary>
        /// Index the dragged thumbnail started at; Thumb_MouseUp compares it with currentDragIndex
        /// to decide whether the order really changed.
        /// </summary>
        int dragIndex;
        /// <summary>
        /// Index the dragged thumbnail occupies now, updated each time Thumb_MouseMove moves it.
        /// </summary>
        int currentDragIndex;
        bool draggingThumb = false;
        /// <summary>
        /// Set by a reorder or a page deletion; Save writes the page list and removes deleted page
        /// files only when it is true.
        /// </summary>
        bool thumbsChanged;
        /// <summary>
        /// Keys of pages removed from the panel whose files are deleted only when Save runs.
        /// </summary>
        readonly List<string> deletePages = new List<string>();

        /// <summary>
        /// Cover picked or generated but not yet written; Save writes it as cover.png and clears
        /// it.
        /// </summary>
        BitmapSource newCover = null;
        /// <summary>
        /// Thumbnail the page context menu was opened on, read by DeletePageMenu_Click.
        /// </summary>
        Image contextImage;

        BookPageMode mode;

        public BookPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reports unsaved work: a name edit, a pending cover or a changed thumbnail list. In New
        /// mode SetMode leaves a blank cover pending. In Import mode the name box holds the folder
        /// name while selectedBookName is empty. Both therefore count as changed right away.
        /// </summary>
        bool Changed()
        {
            return BookNameText.Text != selectedBookName ||
                newCover != null ||
                thumbsChanged;
        }

        /// <summary>
        /// Yes saves and allows leaving only if Save succeeds; No discards the edits; Cancel or a
        /// failed save keeps the user here.
        /// </summary>
        bool CanLeaveEdit()
        {
            if (!Changed()) return true;
            var result = MessageBox.Show("Changes have been made.\n\nDo you want to save your changes before continuing?", "Save changes?",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (Save())
                    {
                        MessageBox.Show("Your changes have been saved.", "Changes Saved");
                        return true;
                    }
                    return false;
                case MessageBoxResult.No: return true;
                case MessageBoxResult.Cancel: break;
            }

            return false;
        }

        /// <summary>
        /// Same three-way choice as CanLeaveEdit, but Yes runs the whole import instead of a save.
        /// </summary>
        bool CanLeaveImport()
        {
            if (!Changed()) return true;
            var result = MessageBox.Show("You have not finished importing.\n\nDo you want to do the import before continuing?", "Finish importing?",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (Import())
                    {
                        MessageBox.Show("Your coloring book has been imported.", "Import Complete");
                        return true;
                    }
                    return false;
                case MessageBoxResult.No: return true;
                case MessageBoxResult.Cancel: break;
            }

            return false;
        }

        /// <summary>
        /// New and Edit both end in Save, so they share CanLeaveEdit.
        /// </summary>
        public override bool CanLeave()
        {
            return mode == BookPageMode.Import
                ? CanLeaveImport()
                : CanLeaveEdit();
        }

        /// <summary>
        /// Builds a 480×480 opaque white bitmap: every byte of every premultiplied BGRA pixel is
        /// 0xff, so the buffer holds 480*480*4 = 921,600 bytes with a stride of 480*4 = 1,920 bytes
        /// per row.
        /// </summary>
        BitmapSource BlankCover()
        {
            int w = 480;
            int h = 480;
            var bytes = Enumerable.Repeat((byte)0xff, w * h * 4).ToArray();
            return BitmapSource.Create(w, h, 96, 96, PixelFormats.Pbgra32,
                null, bytes, w*4);
        }

        void SetMode(BookPageMode mode)
        {
            this.mode = mode;
            bool import = mode == BookPageMode.Import;
            bool edit = mode == BookPageMode.Edit;
            bool nw = mode == BookPageMode.New;

            Import1Panel.Visibility = import ? Visibility.Visible : Visibility.Collapsed;
            Import2Panel.Visibility = import ? Visibility.Visible : Visibility.Collapsed;
            EditPanel.Visibility = edit ? Visibility.Visible : Visibility.Collapsed;
            NewPanel.Visibility = nw ? Visibility.Visible : Visibility.Collapsed;
            AddButton.Visibility = edit || nw ? Visibility.Visible : Visibility.Collapsed;
            SavePanel.Visibility = edit || nw ? Visibility.Visible : Visibility.Collapsed;

            // Clearing runs after the panels are switched, so state from the previous mode does
            // not carry into the new one.
            ClearBook();

            switch (mode)
            {
                case BookPageMode.New:
                    // Tries 'Untitled', then 'Untitled 1', 'Untitled 2' and so on, with suffix 0
                    // meaning no suffix; if the first two already exist the book becomes 'Untitled
                    // 2'.
                    int suffix = 0;
                    do
                    {
                        selectedBookName = "Untitled";
                        if (suffix > 0)
                        {
                            selectedBookName += " " + suffix.ToString();
                        }
                        coloringBook = new ColoringBook(selectedBookName);
                        suffix++;
                    }
                    while (coloringBook.Exists);

                    // The folder is created at once, so the new book exists on disk before the
                    // first save or added page.
                    Directory.CreateDirectory(coloringBook.Dir);
                    newCover = BlankCover();
                    CoverImage.Source = newCover;
                    BookNameText.Text = selectedBookName;
                    break;
                case BookPageMode.Edit:
                    // Tells ColoringBook the set of books may differ before the list for the combo
                    // is read.
                    ColoringBook.BooksChanged();
                    PopulateBooks();
                    break;
            }
        }

        /// <summary>
        /// Refills the combo from the stored book names and reselects selectedBookName if it is
        /// among them.
        /// </summary>
        void PopulateBooks()
        {
            // The handler is detached while the items are cleared and reselected, so these changes
            // do not re-enter BookCombo_SelectionChanged and prompt the user.
            BookCombo.SelectionChanged -= BookCombo_SelectionChanged;
            BookCombo.Items.Clear();
            foreach (string book in ColoringBook.GetBookNameList(false))
            {
                int i = BookCombo.Items.Add(book);
                if (selectedBookName == book)
                {
                    BookCombo.SelectedIndex = i;
                }
            }

            BookCombo.SelectionChanged += BookCombo_SelectionChanged;
        }

        /// <summary>
        /// Adds one thumbnail at the end of the panel. Its Tag holds the file name without
        /// extension, the page key that SaveListFile, ReplaceThumbnail and deletePages rely on; for
        /// 'cat.gif' the key is 'cat'.
        /// </summary>
        void AddThumbnail(string thumbFilename)
        {
            var image = ImageUtil.SafeLoadImage(thumbFilename);
            var pageKey = Path.GetFileNameWithoutExtension(thumbFilename);
            var thumb = new Image
            {
                Width = 240,
                Height = 180,
                Margin = new Thickness(4),
                Stretch = Stretch.Uniform,
                Cursor = Cursors.Hand,
                Tag = pageKey,
                ToolTip = pageKey
            };
            thumb.MouseDown += Thumb_MouseDown;
            thumb.MouseMove += Thumb_MouseMove;
            thumb.MouseUp += Thumb_MouseUp;
            RenderOptions.SetBitmapScalingMode(thumb, BitmapScalingMode.HighQuality);
            thumb.Source = image;

            ThumbsPanel.Children.Add(thumb);
        }

        /// <summary>
        /// Swaps the image of the first thumbnail whose key matches the file's base name; if none
        /// matches, the panel is left as it is.
        /// </summary>
        void ReplaceThumbnail(string thumbFilename)
        {
            var tag = Path.GetFileNameWithoutExtension(thumbFilename);
            foreach (Image img in ThumbsPanel.Children)
            {
                if (img.Tag.ToString() == tag)
                {
                    img.Source = ImageUtil.SafeLoadImage(thumbFilename);
                    return;
                }
            }
        }

        /// <summary>
        /// Hit-tests the thumbnails by mapping each one's top-left corner into panel coordinates
        /// and checking its rendered rectangle. Points in the 4-pixel margins between thumbnails,
        /// or outside all of them, give -1.
        /// </summary>
        int PointToThumbIndex(Point pt)
        {
            var panel = ThumbsPanel;
            var children = panel.Children;
            for (int i = 0; i < children.Count; i++)
            {
                var image = (Image)children[i];
                var pos = image.TransformToAncestor(panel).Transform(new Point(0, 0));
                var rect = new Rect(pos, image.RenderSize);
                if (rect.Contains(pt))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Removes the thumbnail only from the panel and queues its key; the page files stay on
        /// disk until Save runs.
        /// </summary>
        private void DeletePageMenu_Click(object sender, RoutedEventArgs e)
        {
            var r = MessageBox.Show("Deleting the page removes it from the coloring book and deletes the files.\n\n" +
                "Do you want to continue?", "Delete page?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (r == MessageBoxResult.Yes)
            {
                ThumbsPanel.Children.Remove(contextImage);
                deletePages.Add(contextImage.Tag.ToString());
                thumbsChanged = true;
            }
        }

        /// <summary>
        /// Records the thumbnail so the menu's delete item knows which page it applies to.
        /// </summary>
        private void Thumb_ContextMenu(Image image)
        {
            var menu = FindResource("PageContextMenu") as ContextMenu;
            menu.PlacementTarget = image;
            menu.IsOpen = true;
            contextImage = image;
        }

        /// <summary>
        /// The right button opens the page menu, and any other press starts a drag. Capturing the
        /// mouse makes moves and the release reach this thumbnail even while the pointer is over
        /// others. The drag starts only if capture succeeds.
        /// </summary>
        private void Thumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var image = (Image)sender;
            if (e.RightButton == MouseButtonState.Pressed)
            {
                Thumb_ContextMenu(image);
            }
            else
            {
                draggingThumb = image.CaptureMouse();
                if (draggingThumb)
                {
                    image.Cursor = Cursors.SizeAll;
                    dragIndex = ThumbsPanel.Children.IndexOf(image);
                    currentDragIndex = dragIndex;
                    image.Opacity = 0.6;
                }
            }
        }

        /// <summary>
        /// Moves the dragged thumbnail live into whichever slot is under the pointer, so the panel
        /// order is the order that will be saved. Over a gap PointToThumbIndex gives -1 and the
        /// thumbnail stays put.
        /// </summary>
        private void Thumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (draggingThumb)
            {
                var panel = ThumbsPanel;
                var pos = e.GetPosition(panel);
                int i = PointToThumbIndex(pos);
                if (i != -1 && i != currentDragIndex)
                {
                    var children = panel.Children;
                    var image = (Image)sender;
                    // Removing first and then inserting at i leaves the image at index i of the
                    // final list, whether it moves forward or back.
                    children.Remove(image);
                    children.Insert(i, image);
                    currentDragIndex = i;
                }
            }
        }

        private void Thumb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no drag under way, such as after a right-click, moves nothing.
            if (!draggingThumb) return;
            var image = (Image)sender;
            image.Opacity = 1;
            image.ReleaseMouseCapture();
            draggingThumb = false;
            // A drag that ends where it began, even after moving around, is not a change.
            if (currentDragIndex != dragIndex)
            {
                thumbsChanged = true;
            }

            image.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Picks the import source folder. Every *.gif file in it becomes one page, shown as a
        /// thumbnail of the source image, and the folder name becomes the proposed book name.
        /// </summary>
        private void SourceButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new VistaFolderBrowserDialog { RootFolder = Environment.SpecialFolder.MyPictures, SelectedPath = FileUtil.UserPath + "/" };
            if (dlg.ShowDialog() == true)
            {
                // Clearing first drops anything left from an earlier folder choice.
                ClearBook();
                sourcePath = dlg.SelectedPath;
                var files = Directory.GetFiles(sourcePath, "*.gif");
                if (files.Length == 0)
                {
                    MessageBox.Show("Cannot find any GIF files in that folder.", "Coloring Book Source Files Missing");
                }
                else
                {
                    BookNameText.Text = Path.GetFileName(sourcePath);
                    string coverFilename = Path.Combine(sourcePath, "cover.png");
                    if (File.Exists(coverFilename))
                    {
                        CoverImage.Source = ImageUtil.SafeLoadImage(coverFilename);
                    }
                    else
                    {
                        MessageBox.Show("Cannot find book cover image ('cover.png') in that folder.\n\n" +
                            "A simple cover will be created from the first coloring page.", "No Cover Found");
                        // CreateCover receives the cover.png path in the source folder, the file
                        // that ImportColoringPages later copies into the new book.
                        CoverImage.Source = ColoringBook.CreateCover(files[0], coverFilename);
                    }

                    foreach (var file in files)
                    {
                        AddThumbnail(file);
                    }
                }
            }
        }

        /// <summary>
        /// Loads selectedBookName into the page, then resets the change flags so the freshly loaded
        /// state counts as unchanged. A book with no cover shows the blank white one for display
        /// only; it is not a pending cover.
        /// </summary>
        void LoadBook()
        {
            if (string.IsNullOrEmpty(selectedBookName))
                return;

            BookNameText.Text = selectedBookName;
            coloringBook = new ColoringBook(selectedBookName);
            CoverImage.Source = coloringBook.Cover ?? BlankCover();
            ThumbsPanel.Children.Clear();
            foreach (var page in coloringBook.Pages)
            {
                AddThumbnail(page.ThumbFileName);
            }

            thumbsChanged = false;
            newCover = null;
        }

        /// <summary>
        /// Resets the page to no book; callers that set selectedBookName must do so after this
        /// call.
        /// </summary>
        void ClearBook()
        {
            CoverImage.Source = null;
            ThumbsPanel.Children.Clear();
            BookNameText.Text = "";
            selectedBookName = "";
            coloringBook = null;
            newCover = null;
            thumbsChanged = false;
            // Pending page deletions and the import folder belong to the book being cleared.
            deletePages.Clear();
            sourcePath = null;
        }

        /// <summary>
        /// Writes the page keys in current panel order; this is how reorders and deletions become
        /// persistent.
        /// </summary>
        void SaveListFile()
        {
            var list = new List<string>();
            foreach (Image thumb in ThumbsPanel.Children)
            {
                list.Add(thumb.Tag.ToString());
            }

            ColoringBook.SavePageNameList(list, selectedBookName);
        }

        /// <summary>
        /// Finds areas whose bounding box covers 4 pixels or fewer, such as 2×2 or 1×4, while a 1×5
        /// box at 5 is kept, and asks before removing them. Indexes are collected first and the
        /// chosen entries nulled, then compacted with RemoveAll, so removal never shifts the
        /// indexes still to be visited.
        /// </summary>
        void EliminateSmallAreas(List<PixelArea> areas, string bookName, string pageName)
        {
            var pruneList = new List<int>();

            for (int i = 0; i < areas.Count; i++)
            {
                var area = areas[i];
                if (area.Bounds.Width * area.Bounds.Height <= 4)
                {
                    pruneList.Add(i);
                }
            }

            if (pruneList.Count > 0)
            {
                var result = MessageBox.Show(
                    $"Found {pruneList.Count} small area(s) in {bookName}: {pageName}.\n\n" +
                    "Do you want them removed?", "Eliminate small areas?", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    foreach (int i in pruneList)
                    {
                        areas[i].Dispose();
                        areas[i] = null;
                    }
                }

                areas.RemoveAll(area => area == null);
            }
        }

        /// <summary>
        /// Converts one source image into a stored page of the given book. It finds the areas, lets
        /// the user prune tiny ones, writes the page, reads it back, and builds and saves its
        /// thumbnail. Any exception is shown and yields null, so callers must handle null and
        /// dispose a non-null result.
        /// </summary>
        ColoringPage ImportColoringPage(string srcFilename, string bookName)
        {
            try
            {
                var baseName = Path.GetFileNameWithoutExtension(srcFilename);
                ColoringPage coloringPage;
                // The import object is disposed once the page and its thumbnail are written.
                using (var import = new ColoringPageImport(srcFilename))
                {
                    var areas = import.FindAreas();
                    EliminateSmallAreas(areas, bookName, baseName);
                    coloringPage = new ColoringPage(bookName, baseName, areas, import.W, import.H);
                    coloringPage.Write();
                    coloringPage.Read();
                    coloringPage.MakeOwnThumb();
                    coloringPage.SaveThumb();
                }

                return coloringPage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Reports progress as steps: 0 at the start, 1 once the folder exists, one more per source
        /// file and one after the cover copy. With 10 GIFs it ends at 12, matching the 2 + count
        /// maximum that Import sets.
        /// </summary>
        void ImportColoringPages(string[] sourceFiles, string destPath,
            IProgress<int> progress)
        {
            int count = 0;
            progress?.Report(count);
            Directory.CreateDirectory(destPath);
            ++count;
            progress?.Report(count);

            foreach (var srcFilename in sourceFiles)
            {
                // A page that fails to import is skipped after its error message, and the loop
                // continues with the next file.
                ImportColoringPage(srcFilename, selectedBookName)?.Dispose();
                ++count;
                progress?.Report(count);
                Common.AllowUIToUpdate();
            }

            string coverFilename = Path.Combine(sourcePath, "cover.png");
            // The cover copy overwrites any cover.png already in the destination.
            File.Copy(coverFilename, Path.Combine(destPath, "cover.png"), true);
            ++count;
            progress?.Report(count);
            Common.AllowUIToUpdate();
        }

        /// <summary>
        /// Returns false only when the book folder already exists and the user declines to
        /// overwrite it.
        /// </summary>
        bool CheckPath(string bookName)
        {
            string destPath = FileUtil.BookPath(bookName);
            if (Directory.Exists(destPath))
            {
                var r = MessageBox.Show("A coloring book with that name already exists.\n\n" +
                    "Continuing will overwrite existing files.\n\n" +
                    "Do you want to continue?",
                    "Coloring book exists", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (r == MessageBoxResult.No)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the whole import in order: source folder chosen, valid name, overwrite consent,
        /// then pages, cover and page list. The name check stores the name box straight into
        /// selectedBookName, which ImportColoringPages and SaveListFile then use.
        /// </summary>
        bool Import()
        {
            if (sourcePath == null)
            {
                MessageBox.Show("Please choose a folder of coloring pages before importing.", "No source folder chosen");
                return false;
            }

            if (!TestNewName(out selectedBookName))
                return false;

            if (!CheckPath(selectedBookName))
                return false;

            try
            {
                var sources = Directory.GetFiles(sourcePath, "*.gif");
                Prog.Visibility = Visibility.Visible;
                Prog.Value = 0;
                Prog.Maximum = 2 + sources.Length;
                Common.AllowUIToUpdate();
                // Progress<int> posts each report to the synchronization context captured here, so
                // the bar is updated on the UI thread.
                var progress = new Progress<int>(
                    (value) => { Prog.Value = value; Common.AllowUIToUpdate(); });

                var destPath = FileUtil.BookPath(selectedBookName);
                ImportColoringPages(sources, destPath, progress);
                // The page list is built from the thumbnail keys, which are the base names the
                // pages were written under.
                SaveListFile();
            }
            catch (InvalidOperationException ex)
            {
                Prog.Visibility = Visibility.Hidden;
                MessageBox.Show(ex.Message, "Cannot Create Coloring Book");
                return false;
            }

            // Success resets the page so another folder can be imported.
            ClearBook();
            ColoringBook.BooksChanged();
            Prog.Visibility = Visibility.Hidden;
            return true;
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until Import returns, so a second click cannot start
            // another import in the meantime.
            ImportButton.IsEnabled = false;
            if (Import())
            {
                MessageBox.Show("Your coloring book has been imported.\n\n" +
                    "You can close this page, or choose a new folder to import.", "Import Complete");
            }

            ImportButton.IsEnabled = true;
        }

        /// <summary>
        /// Switching books first goes through CanLeaveEdit, so unsaved edits to the current book
        /// can be saved or kept.
        /// </summary>
        private void BookCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var name = BookCombo.SelectedValue.ToString();
            if (CanLeaveEdit())
            {
                ClearBook();
                if (!string.IsNullOrEmpty(name))
                {
                    selectedBookName = name;
                    // Rebuilding the list under the new name reselects it while the handler is
                    // detached.
                    PopulateBooks();
                }

                LoadBook();
            }
            else
            {
                // The combo goes back to the book still loaded.
                PopulateBooks();
            }
        }

        /// <summary>
        /// Rejects a name that contains any character not allowed in a file name; for 'My/Book' it
        /// reports '/' at character 2.
        /// </summary>
        bool TestNewName(out string name)
        {
            name = BookNameText.Text;
            int i = name.IndexOfAny(Path.GetInvalidFileNameChars());
            if (i >= 0)
            {
                MessageBox.Show("Coloring book name contains one or more invalid characters.\n\n" +
                    $"Found: {name[i]} at character {i}",
                    "Invalid coloring book name");
                return false;
            }
            return true;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (Save())
            {
                MessageBox.Show("Your changes have been saved.\n\n" +
                    "You can close this page, or choose another coloring book to edit.", "Changes Saved");
            }
        }

        /// <summary>
        /// Deletes the whole book folder and its contents, then resets the page and refreshes the
        /// book list.
        /// </summary>
        private void DeleteBookButton_Click(object sender, RoutedEventArgs e)
        {
            if (coloringBook == null) return;
            var r = MessageBox.Show("Do you really want to delete this book.\n\nDeletion is PERMANENT!",
                "Delete coloring book?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (r == MessageBoxResult.Yes)
            {
                Directory.Delete(coloringBook.Dir, true);
                ClearBook();
                ColoringBook.BooksChanged();
                PopulateBooks();
            }
        }

        /// <summary>
        /// Applies pending edits in order: rename, cover, then page list and deletions. The rename
        /// comes first, so the cover and the list are written under the new folder.
        /// </summary>
        bool Save()
        {
            if (coloringBook == null) return false;
            if (!TestNewName(out string name)) return false;
            bool rename = name != selectedBookName;
            if (rename)
            {
                // Renaming to the name of another existing book is refused before anything is
                // changed.
                if (FileUtil.DirExistsMatchCase(FileUtil.BookPath(name)))
                {
                    MessageBox.Show("A coloring book with that name already exists.", "Cannot Rename Coloring Book");
                    return false;
                }
            }

            if (rename)
            {
                coloringBook.Rename(name);
                selectedBookName = name;
                ColoringBook.BooksChanged();
                PopulateBooks();
            }

            if (newCover != null)
            {
                ImageUtil.SavePng(newCover, Path.Combine(FileUtil.BookPath(selectedBookName), "cover.png"));
                newCover = null;
            }

            if (thumbsChanged)
            {
                SaveListFile();
                if (deletePages.Count > 0)
                {
                    // Removes each deleted page's thumbnail, page file and encrypted file where
                    // present, using the name the book has after any rename.
                    foreach (string key in deletePages)
                    {
                        var page = new ColoringPage(name, key);
                        if (File.Exists(page.ThumbFileName)) File.Delete(page.ThumbFileName);
                        if (File.Exists(page.FileName)) File.Delete(page.FileName);
                        if (File.Exists(page.EncryptedName)) File.Delete(page.EncryptedName);
                    }
                    deletePages.Clear();
                }

                thumbsChanged = false;
            }

            return true;
        }

        /// <summary>
        /// Lets the user pick a cover image. In Import mode the override is the source folder's
        /// cover.png, so the import later copies the chosen cover. Otherwise the cover stays
        /// pending in newCover until Save writes it.
        /// </summary>
        private void CoverImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (mode == BookPageMode.Import && sourcePath == null)
            {
                MessageBox.Show("Please choose a folder of coloring pages before choosing its cover.", "No source folder chosen");
                return;
            }

            var path = FileUtil.UserPath;
            var dlg = new VistaOpenFileDialog();
            dlg.Title = "Load cover";
            dlg.InitialDirectory = path;
            dlg.FileName = path + "/";
            dlg.DefaultExt = "png";
            dlg.Filter = "Image files (*.png, *.gif, *.jpg, *.jpeg) | *.png; *.gif; *.jpg; *.jpeg | All files (*.*) | *.*";
            dlg.RestoreDirectory = false;

            if (dlg.ShowDialog() == true)
            {
                string overrideName = mode == BookPageMode.Import
                    ? Path.Combine(sourcePath, "cover.png")
                    : null;
                newCover = ColoringBook.CreateCover(dlg.FileName, overrideName);
                if (coloringBook != null)
                {
                    coloringBook.CoverChanged();
                }

                CoverImage.Source = newCover;
            }
        }

        /// <summary>
        /// Imports one more page into the open book. A new page is appended to the page list file
        /// on disk at once, while an overwritten page keeps its place and only its thumbnail is
        /// refreshed.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (coloringBook == null)
            {
                MessageBox.Show("Please open a coloring book before trying to add pages.", "No coloring book selected");
                return;
            }

            var dlg = new VistaOpenFileDialog();
            dlg.Title = "Import coloring page";
            dlg.InitialDirectory = FileUtil.UserPath;
            dlg.FileName = FileUtil.UserPath + "/";
            dlg.Filter = "Image files (*.png, *.gif, *.jpg, *.jpeg) | *.png; *.gif; *.jpg; *.jpeg | All files (*.*) | *.*";
            dlg.RestoreDirectory = false;

            if (dlg.ShowDialog() == true)
            {
                var srcFilename = dlg.FileName;
                var baseName = Path.GetFileNameWithoutExtension(srcFilename);

                bool overwrite = coloringBook.GetColoringPage(baseName) != null;
                if (overwrite)
                {
                    var r = MessageBox.Show("A coloring page with that name already exists.\n\n" +
                        "Continuing will overwrite the existing file.\n\n" +
                        "Do you want to continue?",
                        "Coloring page exists", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (r == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                // The using declaration disposes the imported page when the method returns; a null
                // result after a failed import leaves the panel unchanged.
                using var coloringPage = ImportColoringPage(srcFilename, selectedBookName);
                if (coloringPage != null)
                {
                    if (overwrite)
                    {
                        ReplaceThumbnail(coloringPage.ThumbFileName);
                    }
                    else
                    {
                        string listFile = FileUtil.PageListFileName(selectedBookName);
                        using (var sw = new StreamWriter(listFile, true))
                        {
                            sw.WriteLine(baseName);
                        }

                        AddThumbnail(coloringPage.ThumbFileName);
                    }
                }
            }
        }
    }
}
