using jalrora.Class;
using System;
using System.Windows;
using System.Windows.Media;

namespace midavan.Class
{
    /// <summary>
    /// Event args for dropper changes
    /// </summary>
    public class DropperEventArgs : EventArgs
    {
        private readonly int drops;
        private Color color;
        private readonly bool full;
        /// <summary>
        /// How many drops are filled
        /// </summary>
        public int Drops => drops;
        /// <summary>
        /// Color of the dropper contents
        /// </summary>
        public Color Color => color;
        /// <summary>
        /// Whether the dropper is full
        /// </summary>
        public bool Full => full;
        /// <summary>
        /// New dropper event args
        /// </summary>
        /// <param name="drops">How many drops are filled</param>
        /// <param name="color">Color of the dropper contents</param>
        /// <param name="full">Whether the dropper is full</param>
        public DropperEventArgs(int drops, Color color, bool full)
        {
            this.drops = drops;
            this.color = color;
            this.full = full;
        }
    }
    /// <summary>
    /// Static class for color managing
    /// </summary>
    public static class ColoringManager
    {
        private static Color color;
        private static bool useRandomColor = false;
        private static Color nextRandomColor;
        /// <summary>
        /// Current color changed
        /// </summary>
        public static RoutedPropertyChangedEventHandler<Color> ColorChanged;
        /// <summary>
        /// Color
        /// </summary>
        public static Color Color { get => GetColor(); set => SetColor(value); }
        /// <summary>
        /// Whether it's using a random color
        /// </summary>
        public static bool UseRandomColor => useRandomColor;
        /// <summary>
        /// Get current color
        /// </summary>
        /// <returns>Current color</returns>
        private static Color GetColor()
        {
            // While random mode is on, each read copies the pending random color into the backing
            // field. Reads return the same color until DoNextRandomColor picks a new one, and the
            // field holds the last color actually read.
            if (useRandomColor)
            {
                color = nextRandomColor;
            }
            return color;
        }
        /// <summary>
        /// Set current color
        /// </summary>
        /// <param name="value">Color value</param>
        private static void SetColor(Color value)
        {
            if (value == Colors.Black)
            {
                // After a set, the stored color never equals Colors.Black.
                value.B = 1; // We're going to have to pick a color...
            }
            Color oldColor = color;
            color = value;
            // Any explicit set leaves random mode.
            useRandomColor = false;
            ColorChanged?.Invoke(null, new RoutedPropertyChangedEventArgs<Color>(oldColor, color));
        }
        private static double opacity;
        /// <summary>
        /// Opacity
        /// </summary>
        public static double Opacity { get => opacity; set => SetOpacity(value); }
        /// <summary>
        /// Current opacity changed
        /// </summary>
        public static RoutedPropertyChangedEventHandler<double> OpacityChanged;
        /// <summary>
        /// Set current opacity
        /// </summary>
        /// <param name="value">Opacity value</param>
        private static void SetOpacity(double value)
        {
            double oldOpacity = opacity;
            opacity = value;
            OpacityChanged?.Invoke(null, new RoutedPropertyChangedEventArgs<double>(oldOpacity, opacity));
        }
        /// <summary>
        /// Color with opacity applied
        /// </summary>
        public static Color ColorWithOpacity { get {
                // This reads through the property so that random mode applies here too.
                Color color = Color;
                // Opacity is expected in 0..1. Math.Round rounds halves to even, so 0.5 gives
                // 127.5, stored as alpha 128.
                color.A = (byte)Math.Round(255 * opacity);
                return color;
            } }
        private static int brushSize;
        /// <summary>
        /// Current brush size
        /// </summary>
        public static int BrushSize { get => brushSize; set
            {
                // This raises BrushSizeChanged even when the value is unchanged. Mode and Opacity
                // behave the same way.
                int oldBrushSize = brushSize;
                brushSize = value;
                BrushSizeChanged?.Invoke(null, new RoutedPropertyChangedEventArgs<int>(oldBrushSize, brushSize));
            }
        }
        /// <summary>
        /// Current brush size changed
        /// </summary>
        public static RoutedPropertyChangedEventHandler<int> BrushSizeChanged;
        private static PaintMode mode = PaintMode.Brush;
        /// <summary>
        /// Current paint mode
        /// </summary>
        public static PaintMode Mode
        {
            get => mode; set
            {
                PaintMode oldMode = mode;
                mode = value;
                ModeChanged?.Invoke(null, new RoutedPropertyChangedEventArgs<PaintMode>(oldMode, mode));
            }
        }
        /// <summary>
        /// Current paint mode changed
        /// </summary>
        public static RoutedPropertyChangedEventHandler<PaintMode> ModeChanged;
        /// <summary>
        /// Maximum number of drops
        /// </summary>
        public const int MAX_DROPS = 5;
        /// <summary>
        /// SuckDrop and EmptyDrop keep this between 0 and MAX_DROPS.
        /// </summary>
        private static int drops = 0;
        /// <summary>
        /// Number of drops
        /// </summary>
        public static int Drops => drops;
        /// <summary>
        /// Dropper color or drops changed
        /// </summary>
        public static EventHandler<DropperEventArgs> DropperChanged;
        /// <summary>
        /// Current dropper event data changed
        /// </summary>
        private static void Changed()
        {
            // Full is true only at exactly MAX_DROPS. The color sent is the backing field, not a
            // pending random color.
            DropperChanged?.Invoke(null, new DropperEventArgs(drops, color, drops == MAX_DROPS));
        }
        /// <summary>
        /// Suck a drop of paint into the dropper
        /// </summary>
        /// <param name="newColor">Color of picked up paint</param>
        public static void SuckDrop(Color newColor)
        {
            /// Is the paint we grabbed the same color as what's
            /// currently in the dropper, or are we about to dump out
            /// the current contents anyway?
            bool changed = false;
            // This compares with the backing field. Pure black is stored with blue 1, so sucking
            // pure black twice never matches, and the dropper restarts at one drop each time.
            if (newColor == color)
            {
                // A full dropper of the same color is left as it is, with no sound and no event.
                if (drops != MAX_DROPS)
                {
                    ///   add more to it
                    drops += 1;
                    changed = true;
                }
            } // else drops = 0/1+1, so we have to dump out those drops anyway
            else
            {
                /// dump out color
                Color = newColor;
                // Color was set through the property just above. ColorChanged has therefore
                // already fired with the old drop count, and random mode has ended.
                drops = 1;
                changed = true;
            }
            
            if (changed)
            {
                // Make a slurping sound and new dropper data
                Sound.Play(Sound.Effect.DropperIn);
                Changed();
            }
        }
        /// <summary>
        /// Empty the dropper of any drops
        /// </summary>
        public static void EmptyDrop()
        {
            // Emptying an already empty dropper makes no sound and raises nothing.
            if (drops != 0)
            {
                drops = 0;
                // Make a dripping sound and new dropper data
                Sound.Play(Sound.Effect.DropperOut);
                Changed();
            }
        }
        /// <summary>
        /// Throw the dice on a random color.
        /// </summary>
        public static void Randomise()
        {
            // The flag is set before the event so that handlers reading Color get the new random
            // color.
            useRandomColor = true;
            DoNextRandomColor();
        }
        /// <summary>
        /// Refresh to the next random color
        /// </summary>
        public static void DoNextRandomColor()
        {
            nextRandomColor = ColorMath.RandomColor();
            // The old value sent is the backing field, which holds the last color read, not
            // necessarily the previous random pick.
            ColorChanged?.Invoke(null, new RoutedPropertyChangedEventArgs<Color>(color, nextRandomColor));
        }
    }
}
