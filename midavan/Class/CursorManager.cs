using jalrora.Class;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static midavan.Class.CursorManager;

namespace midavan.Class
{
    /// <summary>
    /// Event args for holding a new cursor
    /// </summary>
    public class CursorEventArgs : EventArgs
    {
        /// <summary>
        /// Cursor of event
        /// </summary>
        public Cursor Cursor => cursor;

        private readonly Cursor cursor;
        /// <summary>
        /// New cursor event args
        /// </summary>
        /// <param name="cursor">Cursor of event</param>
        public CursorEventArgs(Cursor cursor)
        {
            this.cursor = cursor;
        }
    }
    /// <summary>
    /// Static class for managing Cursors
    /// </summary>
    public static class CursorManager
    {
        private const string pathCursor = "pack://application:,,,/Assets/cursor/";
        /// <summary>
        /// Rect takes left, top, width and height. Several rects below give width and height as
        /// right minus left and bottom minus top.
        /// </summary>
        private static readonly ColorableCursor cursorFill = new ColorableCursor(
            CursorImage("fill0.png"),
            CursorImage("fill1.png"),
            new Rect(16, 31, 133, 251),
            77, 280);
        /// <summary>
        /// This shares fill1.png and its rect with the fill cursor; only the base image differs.
        /// </summary>
        private static readonly ColorableCursor cursorRFill = new ColorableCursor(
            CursorImage("rfill0.png"),
            CursorImage("fill1.png"),
            new Rect(16, 31, 133, 251),
            77, 280);
        private static readonly ColorableCursor cursorBrush = new ColorableCursor(
            CursorImage("brush0.png"),
            CursorImage("brush1.png"),
            new Rect(28, 239, 46, (282 - 239)),
            31, 270);
        private static readonly ColorableCursor cursorMagicBrush = new ColorableCursor(
            CursorImage("magic0.png"),
            CursorImage("magic1.png"),
            new Rect(5, 245, 44, (283 - 245)),
            5, 271);
        /// <summary>
        /// There is one overlay and one rect per drop count, picked by Level. All share left 17 and
        /// bottom 277. With one drop the rect is 71 wide and 54 tall.
        /// </summary>
        private static readonly ColorableCursor cursorDropper = new ColorableCursor(
            CursorImage("dropper0.png"),
            new System.Windows.Media.Imaging.BitmapImage[]
            {
                CursorImage("dropper1.png"),
                CursorImage("dropper2.png"),
                CursorImage("dropper3.png"),
                CursorImage("dropper4.png"),
                CursorImage("dropper5.png"),
            },
            new Rect[]
            {
                new Rect(17, 223, (88 - 17), (277 - 223)),
                new Rect(17, 200, (109 - 17), (277 - 200)),
                new Rect(17, 174, (133 - 17), (277 - 174)),
                new Rect(17, 146, (160 - 17), (277 - 146)),
                new Rect(17, 120, (185 - 17), (277 - 120)),
            },
            18, 273);
        private static readonly ImageCursor cursorWash = new ImageCursor(pathCursor + "wash0.png", 34, 268);
        private static readonly ImageCursor cursorHand = new ImageCursor(pathCursor + "hand0.png", 72, 4);
        private static PaintMode mode;
        private static Color color;
        private static int drops;
        /// <summary>
        /// Cursor for the hand tool
        /// </summary>
        public static Cursor CursorHand => cursorHand.Cursor;

        /// <summary>
        /// This runs on first use of CursorManager. Changes made in ColoringManager before then are
        /// not seen, and cursors keep their default size until the first UnitChanged.
        /// </summary>
        static CursorManager()
        {
            ColoringManager.ModeChanged += ModeChanged;
            ColoringManager.ColorChanged += ColorChanged;
            ColoringManager.DropperChanged += DropperChanged;
            UnitManager.UnitChanged += UnitChanged;
        }
        /// <summary>
        /// Make a CursorImage
        /// </summary>
        /// <param name="filename">The filename of the cursor image relative to Assets/cursor/</param>
        /// <returns>The image</returns>
        private static System.Windows.Media.Imaging.BitmapImage CursorImage(string filename)
        {

            return jalrora.Class.ImageUtil.SafeLoadImage(pathCursor + filename);
        }
        /// <summary>
        /// Get a mode's cursor
        /// </summary>
        /// <param name="mode">Paint mode</param>
        /// <returns>Cursor for the mode</returns>
        private static DynamicCursor CursorForMode(PaintMode mode)
        {
            switch (mode)
            {
                case PaintMode.Fill:
                    return cursorFill;
                case PaintMode.RFill:
                    return cursorRFill;
                case PaintMode.Brush:
                    return cursorBrush;
                case PaintMode.MagicBrush:
                    return cursorMagicBrush;
                case PaintMode.Dropper:
                    return cursorDropper;
                case PaintMode.Wash:
                    return cursorWash;
                default:
                    // Every current PaintMode has a case, so the hand cursor is only reached for
                    // values added later.
                    return cursorHand;
            }
        }
        /// <summary>
        /// Palette color changed or mode changed
        /// </summary>
        public static EventHandler<CursorEventArgs> Updated;
        /// <summary>
        /// Place a new cursor on the canvas. Raise event.
        /// </summary>
        private static void UpdateCursor()
        {
            DynamicCursor cursor = CursorForMode(mode);
            if (cursor != null)
            {
                Cursor newCursor;
                if (cursor is ColorableCursor colorable)
                {
                    // The colorable cursors are shared instances changed in place, so Color and
                    // Level must be set before every GetCursor.
                    colorable.Color = color;
                    // Drops 1 to 5 map to levels 0 to 4, and an empty dropper gives -1. Other
                    // colorable cursors always use level 0.
                    colorable.Level = colorable == cursorDropper ? drops - 1 : 0;
                    newCursor = colorable.GetCursor();
                }
                else
                {
                    newCursor = cursor.Cursor;
                }
                Updated?.Invoke(null, new CursorEventArgs(newCursor));
            }
        }
        /// <summary>
        /// Color has changed
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">color change event data</param>
        private static void ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            color = e.NewValue;
            UpdateCursor();
        }
        /// <summary>
        /// Drawing mode has been toggled
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event data for drawing mode toggle</param>
        private static void ModeChanged(object sender, RoutedPropertyChangedEventArgs<PaintMode> e)
        {
            mode = e.NewValue;
            UpdateCursor();
        }
        /// <summary>
        /// Dropper changed (color or number of drops)
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">data of dropper event</param>
        private static void DropperChanged(object sender, DropperEventArgs e)
        {
            // The dropper color replaces the palette color for the cursor. Whichever of the two
            // events came last decides the tint.
            color = e.Color;
            drops = e.Drops;
            UpdateCursor();
        }
        /// <summary>
        /// Current unit system changed
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">unit system change event data</param>
        private static void UnitChanged(object sender, UnitEventArgs e)
        {
            // SizeCursor is shared by all cursors. A unit size of 2 gives 24.
            DynamicCursor.SizeCursor = 12 * e.UnitSize;
            UpdateCursor();
        }
    }
}
