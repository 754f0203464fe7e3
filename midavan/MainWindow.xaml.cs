/*
 * Connects the coloring window's buttons, sliders, keys and dialogs to the workspace control and
 * to the static ColoringManager, UnitManager and CursorManager. The chosen book and page live in
 * two fields that only the book dialog's PageSelected event fills, and saving and printing do
 * nothing until a page has been chosen. Tool settings flow one way into ColoringManager, and its
 * ColorChanged event carries the colour back into colorBox. Every path that can change the zoom
 * limits, such as loading a page or zooming, calls UpdateZoomButtons afterwards.
 */
using jalrora.Class;
using midavan.Class;
using midavan.Dialog;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace midavan
{
    /// <summary>
    /// The coloring window: the workspace, the tools, the palette and the mixing tray
    /// </summary>
    public partial class MainWindow : Window
    {
        private ColoringBook book;
        private ColoringPage page;

        public MainWindow()
        {
            InitializeComponent();

            // CursorManager's static constructor subscribes it to UnitChanged. No cursor can be
            // made before the first unit size is set, so the cursors and the starting colour come
            // after it.
            CursorManager.Updated += CursorManager_Updated;
            UnitManager.UnitSize = UnitSizeFor(Height);
            Cursor = CursorManager.CursorHand;
            // Subscribed before the starting colour is set on the next line, so that change can
            // reach colorBox.
            ColoringManager.ColorChanged += ColoringManager_ColorChanged;
            ColoringManager.Color = paletteControl.Palette.Colors[0];
            ColoringManager.Opacity = 1;
            ColoringManager.BrushSize = 8;
            UpdateZoomButtons();

            // Any app dialog dims the whole window to half opacity until it closes.
            App.DialogOpened += (sender, e) => root.Opacity = 0.5;
            App.DialogClosed += (sender, e) => root.Opacity = 1;
            Sound.Play(Sound.Effect.Music, true);
        }

        /// <summary>
        /// Unit size for a window height: 768 gives 4
        /// </summary>
        private static int UnitSizeFor(double height) => Math.Max(1, (int)Math.Round(height / 200));

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A height of 1100 gives Math.Round(5.5), which rounds halves to even, so 6. Unit size
            // and cursor are reset only when the rounded size changes, so most resize steps do
            // nothing.
            int unitSize = UnitSizeFor(e.NewSize.Height);
            if (unitSize != UnitManager.UnitSize)
            {
                UnitManager.UnitSize = unitSize;
                // The window takes CursorHand again after the new unit size is set.
                Cursor = CursorManager.CursorHand;
            }
        }

        private void CursorManager_Updated(object sender, CursorEventArgs e)
        {
            // Only the workspace follows CursorManager's updates; the window's own cursor is set
            // only on unit size changes.
            workspace.Cursor = e.Cursor;
        }

        private void ColoringManager_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            colorBox.Color = e.NewValue;
        }

        private void ModeButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's Tag must hold a PaintMode, or this cast throws.
            ColoringManager.Mode = (PaintMode)((FrameworkElement)sender).Tag;
            Sound.Play(Sound.Effect.ToolChange);
        }

        private void PreviousPaletteButton_Click(object sender, RoutedEventArgs e)
        {
            paletteControl.PaletteIndex--;
        }

        private void NextPaletteButton_Click(object sender, RoutedEventArgs e)
        {
            paletteControl.PaletteIndex++;
        }

        private void BookButton_Click(object sender, RoutedEventArgs e)
        {
            // Before any page is chosen, book and page are still null when handed to the dialog.
            var dialog = new ColoringBookDialog(book, page) { Owner = this };
            dialog.PageSelected += ColoringBookDialog_PageSelected;
            dialog.ShowDialog();
        }

        private void ColoringBookDialog_PageSelected(object sender, ColoringBookDialogEventArgs e)
        {
            // The page is loaded before the fields change, and the zoom buttons are refreshed for
            // it.
            workspace.LoadPage(e.Page);
            book = e.Book;
            page = e.Page;
            UpdateZoomButtons();
        }

        private void UpdateZoomButtons()
        {
            zoomInButton.IsEnabled = workspace.CanZoomIn;
            zoomOutButton.IsEnabled = workspace.CanZoomOut;
        }

        private void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            workspace.Undo();
        }

        private void RedoButton_Click(object sender, RoutedEventArgs e)
        {
            workspace.Redo();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must be exactly Control, so Ctrl+Shift+Z or Ctrl+Alt+Y do nothing.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Z)
            {
                workspace.Undo();
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Y)
            {
                workspace.Redo();
            }
        }

        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            workspace.ZoomIn();
            UpdateZoomButtons();
        }

        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            workspace.ZoomOut();
            UpdateZoomButtons();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (page == null)
            {
                return;
            }
            // Suggests the page's FileKey plus .png inside FileUtil.UserSavePath.
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = FileUtil.UserSavePath,
                FileName = page.FileKey + ".png",
                DefaultExt = "png",
                Filter = "PNG image (*.png)|*.png"
            };
            // ShowDialog returns a nullable bool; cancelling gives false, so only true saves.
            if (dialog.ShowDialog(this) == true)
            {
                workspace.SaveColoredPage(dialog.FileName);
            }
        }

        /// <summary>
        /// The book tools' settings decide whether printing is allowed
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            if (page == null)
            {
                return;
            }
            // Allow.None refuses and Allow.Password asks first; any other value falls through and
            // prints at once.
            switch (AppConfig.Instance.AllowPrint)
            {
                case Allow.None:
                    MessageBox.Show("Printing is not allowed.\n\nIt can be allowed in the settings of the Coloring Book Tools.", "Cannot print");
                    return;
                case Allow.Password:
                    // A cancelled or closed password dialog stops printing.
                    if (new PasswordDialog { Owner = this }.ShowDialog() != true)
                    {
                        return;
                    }
                    break;
            }
            workspace.PrintColoredPage();
        }

        private void ColorBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            new ColorPickerDialog { Owner = this }.ShowDialog();
        }

        private void RandomButton_Click(object sender, RoutedEventArgs e)
        {
            ColoringManager.Randomise();
            Sound.Play(Sound.Effect.Random);
        }

        private void BrushSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's double is rounded to a whole size: 7.5 gives 8 and 6.5 gives 6, since
            // halves round to even.
            ColoringManager.BrushSize = (int)Math.Round(e.NewValue);
        }

        private void OpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ColoringManager.Opacity = e.NewValue;
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            new SettingsDialog { Owner = this }.ShowDialog();
        }

        private void OpenHelp()
        {
            new HelpDialog { Owner = this }.ShowDialog();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp();
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new AboutDialog { Owner = this };
            dialog.LinkClicked += (about, link) =>
            {
                // about.html links only to the help.
                if (link == "help.html")
                {
                    dialog.Close();
                    // Queued rather than called directly, so help opens after the about dialog has
                    // closed and its ShowDialog has returned.
                    Dispatcher.BeginInvoke(new Action(OpenHelp));
                }
            };
            dialog.ShowDialog();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // With the ShowHelp setting on, help opens once the window has first rendered.
            if (Properties.Settings.Default.ShowHelp)
            {
                OpenHelp();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The close is never cancelled; the coloured page is kept first.
            workspace.KeepColoredPage();
        }
    }
}
