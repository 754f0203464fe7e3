/*
 * Lets the user paint the areas of a coloring page with a 96-swatch palette, then merge areas that
 * share a swatch and save the result. Choosing a book fills the page combo, and choosing a page
 * loads it into an off-screen bitmap with every area white. Each canvas click asks the page for
 * the area near the pointer and repaints it with the selected swatch. Three parallel lists hold
 * the shared state: palette holds the swatches, palUse counts the areas on each swatch, and
 * colorIndex records each area's swatch, with -1 meaning white. Join_Click and Save rebuild the
 * page's area list, so each ends by reloading the page, which resets every area to white.
 */
using jalrora.Class;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace kcb5tools.Pages
{
    /// <summary>
    /// Interaction logic for MapPage.xaml
    /// </summary>
    public partial class MapPage : BasePage
    {
        /// <summary>
        /// One Border per swatch, in creation order; its position in this list is the swatch index
        /// stored in colorIndex and paletteIndex.
        /// </summary>
        private readonly List<Border> palette = new List<Border>();
        /// <summary>
        /// palUse[i] counts the areas currently painted with swatch i; the swatch's label shows
        /// that count, or nothing at zero.
        /// </summary>
        private readonly List<int> palUse = new List<int>();
        /// <summary>
        /// One entry per page area, parallel to page.Areas: the swatch index the area is painted
        /// with, or -1 for white.
        /// </summary>
        private readonly List<int> colorIndex = new List<int>();
        private ColoringBook book;
        private ColoringPage page;
        /// <summary>
        /// Page size in pixels; wPage stays 0 until a page loads, and Resize does nothing while it
        /// is 0.
        /// </summary>
        private int wPage, hPage;
        /// <summary>
        /// Displayed size divided by page size; clicks are divided by it to get page pixels.
        /// </summary>
        private double scale;
        /// <summary>
        /// Set only when Join merges areas; CheckSave prompts only while it is true.
        /// </summary>
        private bool changed;
        /// <summary>
        /// dv and mask are reused for every area drawn; DrawPixelArea reconfigures both each time.
        /// </summary>
        private readonly DrawingVisual dv;
        private readonly ImageBrush mask;
        /// <summary>
        /// Off-screen bitmap at page resolution shown by BgImage; areas are painted into it one at
        /// a time.
        /// </summary>
        private RenderTargetBitmap rtb;
        private Border elWhite;
        /// <summary>
        /// Selected swatch, where -1 means the white tile. It starts at 0, so the first
        /// SetPaletteIndex call clears swatch 0's border.
        /// </summary>
        private int paletteIndex;
        private int maxPal;

        public MapPage()
        {
            InitializeComponent();
            dv = new DrawingVisual();
            mask = new ImageBrush { ViewportUnits = BrushMappingMode.Absolute };
            // MakeColorSet has to run before any page loads, because LoadColoringPage sizes palUse
            // from maxPal.
            MakeColorSet();
            UpdateInfo();
        }

        private void MakeColorSet()
        {
            // Four columns and 25 rows: row 0 holds the white tile, and rows 1 to 24 hold the 96
            // swatches, four per row.
            for (int i = 0; i < 4; i++)
            {
                PalGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            for (int i = 0; i < 25; i++)
            {
                PalGrid.RowDefinitions.Add(new RowDefinition());
            }
            var borderThickness = new Thickness(2);
            elWhite = new Border
            {
                BorderThickness = borderThickness,
                Background = Brushes.White,
                BorderBrush = Brushes.Transparent
            };
            elWhite.SetValue(Grid.ColumnSpanProperty, 6);
            elWhite.MouseDown += ElWhite_MouseDown;
            PalGrid.Children.Add(elWhite);
            int iCol = 0, iRow = 1;
            // 4 lightness bands × 12 hues × 2 saturations give 96 swatches. Example: swatch 5 is
            // b=0, j=2, k=1, so hue 2/12, saturation 1.0, lightness 0.25, placed in column 1 of
            // row 2.
            for (int b = 0; b < 4; b++)
            {
                // Gives lightness 0.25, 0.45, 0.65 and 0.85 for the four bands.
                double lightness = 0.2 * b + 0.25;
                for (int j = 0; j < 12; j++)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        double saturation = 0.4 * k + 0.6;
                        double hue = j / 12.0;
                        Brush brush = new SolidColorBrush(ColorMath.HslaToColor(hue, saturation, lightness, 1));
                        var el = new Border();
                        palette.Add(el);
                        palUse.Add(0);
                        el.BorderThickness = borderThickness;
                        el.BorderBrush = Brushes.Transparent;
                        el.Background = brush;
                        el.SetValue(Grid.ColumnProperty, iCol);
                        el.SetValue(Grid.RowProperty, iRow);
                        el.MouseDown += Pal_MouseDown;
                        PalGrid.Children.Add(el);
                        // Shows the use count; white text on the two darker bands (0.25, 0.45),
                        // black on the two lighter ones.
                        var lbl = new Label
                        {
                            Foreground = lightness < 0.5 ? Brushes.White : Brushes.Black
                        };
                        el.Child = lbl;
                        iCol++;
                        if (iCol >= 4)
                        {
                            iCol = 0;
                            iRow++;
                        }
                    }
                }
            }
            maxPal = palette.Count;
            // Needs palette already filled, because SetPaletteIndex first clears the border of
            // palette[0] (the initial paletteIndex) before highlighting the white tile.
            SetPaletteIndex(-1);
        }

        private void SetBorder(int index, Brush brush)
        {
            if (index > -1)
            {
                palette[index].BorderBrush = brush;
            }
            else
            {
                elWhite.BorderBrush = brush;
            }
        }

        /// <summary>
        /// Moves the black selection border from the old choice to the new one.
        /// </summary>
        private void SetPaletteIndex(int value)
        {
            SetBorder(paletteIndex, Brushes.Transparent);
            paletteIndex = value;
            SetBorder(paletteIndex, Brushes.Black);
        }

        private void ElWhite_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetPaletteIndex(-1);
        }

        private void Pal_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var el = (Border)sender;
            SetPaletteIndex(palette.IndexOf(el));
        }

        private void MapPage_Loaded(object sender, RoutedEventArgs e)
        {
            BookCombo.Items.Clear();
            foreach (var name in ColoringBook.GetBookNameList(false))
            {
                BookCombo.Items.Add(name);
            }
            // When at least one book is listed, this raises BookCombo_SelectionChanged, which
            // loads the book's pages.
            BookCombo.SelectedIndex = 0;
        }

        private void BookCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BookCombo.SelectedValue == null) return;
            // Unsaved changes are settled before switching; on Cancel or a failed save the combo
            // goes back to the previous book.
            if (!CheckSave())
            {
                Revert(BookCombo, BookCombo_SelectionChanged, e);
                return;
            }
            book = new ColoringBook(BookCombo.SelectedValue.ToString());
            // Clearing may raise PageCombo's SelectionChanged with no selection; changed is false
            // by now, so that handler neither prompts nor loads.
            PageCombo.Items.Clear();
            foreach (var p in book.Pages)
            {
                var item = new ComboBoxItem
                {
                    Content = p.Name
                };
                PageCombo.Items.Add(item);
            }
            PageCombo.SelectedIndex = 0;
        }

        void Resize()
        {
            if (wPage == 0) return;
            int w = (int)(ScrollV.ActualWidth - ScrollV.Padding.Left - ScrollV.Padding.Right);
            int h = (int)(ScrollV.ActualHeight - ScrollV.Padding.Top - ScrollV.Padding.Bottom);
            // scale is kept for MainCanvas_MouseDown. The canvas and both images get the same
            // scaled size, so outline, colors and clicks line up.
            scale = ImageUtil.ScaleToFit(wPage, hPage, w, h);
            double wScaled = wPage * scale, hScaled = hPage * scale;
            MainCanvas.Width = wScaled;
            MainCanvas.Height = hScaled;
            BgImage.Width = wScaled;
            BgImage.Height = hScaled;
            OutlineImage.Width = wScaled;
            OutlineImage.Height = hScaled;
        }

        /// <summary>
        /// The area's bitmap, placed at the area's bounds, acts as an opacity mask, so filling the
        /// bounds rectangle colors only the pixels the mask lets through. iPal -1 paints white.
        /// </summary>
        void DrawPixelArea(int iArea, int iPal)
        {
            PixelArea area = page.Areas[iArea];
            var brush = iPal < 0 ? Brushes.White : palette[iPal].Background;
            mask.ImageSource = area.Bmp;
            mask.Viewport = area.Bounds;
            dv.OpacityMask = mask;
            using (DrawingContext dc = dv.RenderOpen())
            {
                dc.DrawRectangle(brush, null, area.Bounds);
            }
            // Render draws over rtb's existing content, so other areas keep their colors.
            rtb.Render(dv);
            UpdateColorIndex(iArea, iPal);
        }

        void UpdateInfo()
        {
            // A page with no areas, or a null page after an encrypted one, shows NotAllowedLabel.
            if(page != null && page.Areas.Count > 0)
            {
                AreaCountLabel.Content = page.Areas.Count.ToString() + " areas";
                NotAllowedLabel.Visibility = Visibility.Hidden;
            }
            else
            {
                AreaCountLabel.Content = "";
                NotAllowedLabel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns false only when the user cancels or Save returns false; answering No discards
        /// the changes by clearing changed.
        /// </summary>
        bool CheckSave()
        {
            if (changed)
            {
                var result = MessageBox.Show(
                    "Changes have been made.\n\nDo you want to save before continuing?",
                    "Save changes?", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    return Save();
                }
                changed = false;
            }
            return true;
        }

        public override bool CanLeave()
        {
            return CheckSave();
        }

        void LoadColoringPage()
        {
            // An encrypted page is dropped, and setting page to null makes the click and button
            // handlers return early.
            if (page.IsEncrypted)
            {
                page = null;
                OutlineImage.Source = null;
                BgImage.Source = null;
                UpdateInfo();
            }
            else
            {
                OutlineImage.Source = page.Outline;
                wPage = page.Width;
                hPage = page.Height;
                // At 96 DPI one drawing unit is one bitmap pixel, so area bounds given in page
                // pixels land in the right place.
                rtb = new RenderTargetBitmap(wPage, hPage, 96, 96, PixelFormats.Default);
                BgImage.Source = rtb;
                Resize();
                colorIndex.Clear();
                // colorIndex[i] has to exist before DrawPixelArea, which reads it in
                // UpdateColorIndex; since the previous value is -1, no count changes.
                for (int i = 0; i < page.Areas.Count; i++)
                {
                    colorIndex.Add(-1);
                    DrawPixelArea(i, -1);
                }
                // Counts are reset after drawing; UpdatePalUse with change 0 only blanks each
                // label.
                palUse.Clear();
                for (int i = 0; i < maxPal; i++)
                {
                    palUse.Add(0);
                    UpdatePalUse(i, 0);
                }
                UpdateInfo();
            }
        }
        private void PageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!CheckSave())
            {
                Revert(PageCombo, PageCombo_SelectionChanged, e);
                return;
            }
            if (PageCombo.SelectedValue == null) return;
            var item = (ComboBoxItem)PageCombo.SelectedItem;
            page = book.GetColoringPage(item.Content.ToString());
            LoadColoringPage();
            // A freshly loaded page starts with nothing to save.
            changed = false;
        }

        /// <summary>
        /// The combo goes back to the item still loaded, without asking again.
        /// </summary>
        static void Revert(ComboBox combo, SelectionChangedEventHandler handler, SelectionChangedEventArgs e)
        {
            combo.SelectionChanged -= handler;
            // RemovedItems[0] is the item selected before this change; if there is none, the
            // selection is cleared.
            combo.SelectedItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
            combo.SelectionChanged += handler;
        }

        private void MapPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resize();
        }

        /// <summary>
        /// change is +1 or -1 from UpdateColorIndex, or 0 to refresh the label only.
        /// </summary>
        private void UpdatePalUse(int index, int change)
        {
            palUse[index] += change;
            var lbl = (Label)palette[index].Child;
            lbl.Content = palUse[index] != 0 ? palUse[index].ToString() : "";
        }

        /// <summary>
        /// Moves one use count from the area's old swatch to its new one, and white (-1) has no
        /// count. Example: repainting an area from swatch 7 to swatch 9 lowers palUse[7] and raises
        /// palUse[9]; repainting with the same swatch nets zero.
        /// </summary>
        private void UpdateColorIndex(int iArea, int palIndex)
        {
            int prev = colorIndex[iArea];
            if (prev >= 0)
            {
                UpdatePalUse(prev, -1);
            }
            colorIndex[iArea] = palIndex;
            if (palIndex >= 0)
            {
                UpdatePalUse(palIndex, 1);
            }
        }

        private void MainCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (page == null) return;
            Canvas c = (Canvas)sender;
            Point p = e.GetPosition(c);
            // Canvas coordinates divided by scale give page pixels: at scale 0.5, a click at (100,
            // 40) looks up (200, 80).
            var area = page.AreaNearPoint((int)(p.X / scale), (int)(p.Y / scale));
            if (area != null)
            {
                int i = page.Areas.IndexOf(area);
                // Uses the current selection, so with the white tile selected a click clears the
                // area.
                DrawPixelArea(i, paletteIndex);
            }
        }

        /// <summary>
        /// Merges each group of areas painted with the same swatch into one area; white areas are
        /// left alone.
        /// </summary>
        void Join()
        {
            var indexPal = new List<List<int>>();
            for (int i = 0; i < maxPal; i++)
            {
                indexPal.Add(new List<int>());
            }
            var areas = page.Areas;
            for (int i = 0; i < areas.Count; i++)
            {
                int palIndex = colorIndex[i];
                if (palIndex >= 0)
                {
                    indexPal[palIndex].Add(i);
                }
            }
            // The first area of a bucket absorbs the rest through PixelArea's + operator. Absorbed
            // areas are disposed and their slots set to null rather than removed, so indices held
            // in later buckets stay valid until the final RemoveAll. Example: areas 0, 2 and 5 on
            // one swatch leave area 0 holding all three and the list two entries shorter.
            foreach (var list in indexPal)
            {
                if (list.Count > 0)
                {
                    int first = list[0];
                    PixelArea joined = areas[first];
                    if (list.Count > 1)
                    {
                        for (int i = 1; i < list.Count; i++)
                        {
                            int other = list[i];
                            joined += areas[other];
                            areas[other].Dispose();
                            areas[other] = null;
                        }
                        areas[first] = joined;
                        changed = true;
                    }
                }
            }
            // After this, colorIndex no longer matches page.Areas; Join_Click and Save reload the
            // page, which rebuilds it.
            areas.RemoveAll(area => area == null);
        }

        private void Join_Click(object sender, RoutedEventArgs e)
        {
            if (page == null) return;
            Join();
            // The outline is reset after the merge, and reloading paints every area white again.
            page.ResetOutline();
            LoadColoringPage();
        }

        private void AutoColor_Click(object sender, RoutedEventArgs e)
        {
            if (page == null) return;
            // usePal only moves forward: each uncolored area takes the next swatch with zero uses,
            // and painting it raises that count to 1, so the next area skips it. Example: with 3
            // swatches in use and 100 uncolored areas, 93 get colors and 7 are reported.
            int usePal = 0, unused = 0;
            for (int i = 0; i < page.Areas.Count; i++)
            {
                if (colorIndex[i] >= 0)
                {
                    continue;
                }
                while (usePal < maxPal && palUse[usePal] != 0)
                {
                    usePal++;
                }
                if (usePal < maxPal)
                {
                    DrawPixelArea(i, usePal);
                }
                else
                {
                    unused++;
                }
            }
            if(unused > 0)
            {
                MessageBox.Show("There are no more colors available for autocoloring.\n"
                    + unused.ToString() + " area(s) left uncolored.",
                    "No more available colors");
            }
        }

        private void ClearColor_Click(object sender, RoutedEventArgs e)
        {
            if (page == null) return;
            // Painting white through DrawPixelArea also brings every palUse count back to 0.
            for (int i = 0; i < page.Areas.Count; i++)
            {
                DrawPixelArea(i, -1);
            }
        }

        /// <summary>
        /// True when some swatch is on two or more areas, meaning Join would merge something.
        /// </summary>
        bool Unjoined()
        {
            for(int i = 0; i < maxPal; i++)
            {
                if (palUse[i] > 1)
                {
                    return true;
                }
            }
            return false;
        }

        bool Save()
        {
            // Returning false here also makes CheckSave return false.
            if (page == null) return false;
            if (Unjoined())
            {
                var result = MessageBox.Show(
                    "You have some areas ready for joining.\n\nDo you want to join them before saving?",
                    "Join areas before save?", MessageBoxButton.YesNoCancel);
                // No saves the areas unmerged, and Cancel aborts the save.
                if(result == MessageBoxResult.Yes)
                {
                    Join();
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }
            }
            page.Write();
            // Reloading after the write resets all areas to white and all counts to zero.
            page.ResetOutline();
            LoadColoringPage();
            changed = false;
            return true;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }
    }
}
