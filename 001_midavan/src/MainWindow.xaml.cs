using jalrora.Class;
using midavan.Class;
using midavan.Dialog;
using System;
using System.ComponentModel;
using System.Windows;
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
            ColoringManager.ColorChanged += ColoringManager_ColorChanged;
            ColoringManager.Color = paletteControl.Palette.Colors[0];
            ColoringManager.Opacity = 1;
            ColoringManager.BrushSize = 8;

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
            int unitSize = UnitSizeFor(e.NewSize.Height);
            if (unitSize != UnitManager.UnitSize)
            {
                UnitManager.UnitSize = unitSize;
                Cursor = CursorManager.CursorHand;
            }
        }

        private void CursorManager_Updated(object sender, CursorEventArgs e)
        {
            workspace.Cursor = e.Cursor;
        }

        private void ColoringManager_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            colorBox.Color = e.NewValue;
        }

        private void ModeButton_Click(object sender, RoutedEventArgs e)
        {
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
            var dialog = new ColoringBookDialog(book, page) { Owner = this };
            dialog.PageSelected += ColoringBookDialog_PageSelected;
            dialog.ShowDialog();
        }

        private void ColoringBookDialog_PageSelected(object sender, ColoringBookDialogEventArgs e)
        {
            workspace.LoadPage(e.Page);
            book = e.Book;
            page = e.Page;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            workspace.KeepColoredPage();
        }
    }
}
