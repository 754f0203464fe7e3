/*
 * Draws a button whose border and background brushes are all derived from one Color value, shaped
 * by the AdaptStyle setting. The constructor builds the gradient and solid brushes once. SetColor
 * recolours their stops and colours in place, and UpdateBackground assigns whichever brushes the
 * style calls for, or the saved originals, to BorderBrush and Background. The Color and AdaptStyle
 * change callbacks run these two methods. Each Loaded runs them again, and the first one also
 * registers size properties with UnitManager and saves the brushes the resource style set.
 */
using jalrora.Class;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace midavan.Control
{
    public class NiceButton : Button
    {
        /// <summary>
        /// A PropertyChangedCallback does not run for the default value, so a button left at Silver
        /// is first coloured by the Loaded handler, not by ColorPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(NiceButton), new PropertyMetadata(Colors.Silver, new PropertyChangedCallback(ColorPropertyChanged)));
        public static readonly DependencyProperty HoverBackgroundProperty =
            DependencyProperty.Register("HoverBackground", typeof(Brush), typeof(NiceButton), new PropertyMetadata(Brushes.LightGray));
        public static readonly DependencyProperty AdaptStyleProperty =
            DependencyProperty.Register("AdaptStyle", typeof(AdaptStyleEnum), typeof(NiceButton), new PropertyMetadata(AdaptStyleEnum.PlainColor, new PropertyChangedCallback(AdaptStylePropertyChanged)));
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(NiceButton), new PropertyMetadata(new CornerRadius(8), new PropertyChangedCallback(CornerRadiusPropertyChanged)));

        /// <summary>
        /// Four stops, light at 0 and 0.45 and dark at 0.55 and 1. SetColor writes them by index,
        /// so their order and count must stay.
        /// </summary>
        private readonly GradientStopCollection gscBorder;
        /// <summary>
        /// Shared by radialBg, so editing these two stops recolours that brush without reassigning
        /// it.
        /// </summary>
        private readonly GradientStopCollection gscBackground;
        private readonly Brush borderBrush;
        private Brush origBorderBrush;
        private readonly RadialGradientBrush radialBg;
        private readonly SolidColorBrush solidBg;
        private readonly SolidColorBrush solidBgHover;
        private Brush origBackground;

        public NiceButton(Brush origBorderBrush)
        {
            this.origBorderBrush = origBorderBrush;
        }

        /// <summary>
        /// SetColor sets the main and hover shades only in PlainColor and the hover styles. Normal
        /// and Borderless leave them as they were.
        /// </summary>
        private Color mainColor;
        private Color hoverColor;
        private Color lightColor;
        private Color darkColor;

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
        public static void ColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var btn = source as NiceButton;
            btn.SetColor((Color)e.NewValue);
        }

        public Brush HoverBackground
        {
            get => (Brush)GetValue(HoverBackgroundProperty);
            set => SetValue(HoverBackgroundProperty, value);
        }

        public static void AdaptStylePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var btn = source as NiceButton;
            // UpdateBackground calls SetColor first, so the shades and HoverBackground follow the
            // new style before the brushes are swapped.
            btn.UpdateBackground();
        }
        public AdaptStyleEnum AdaptStyle
        {
            get => (AdaptStyleEnum)GetValue(AdaptStyleProperty);
            set => SetValue(AdaptStyleProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static void CornerRadiusPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var btn = source as NiceButton;
            btn.CornerRadius = (CornerRadius)e.NewValue;
        }

        public NiceButton()
        {
            // FindResource throws if NiceButtonStyle cannot be found, so the resource must be
            // reachable when the button is created.
            Style = (Style)FindResource("NiceButtonStyle");

            gscBorder = new GradientStopCollection() {
                new GradientStop(Colors.Silver, 0),
                new GradientStop(Colors.Silver, 0.45),
                new GradientStop(Colors.Gray, 0.55),
                new GradientStop(Colors.Gray, 1)
            };
            // The -45° skew about the centre turns the light/dark split diagonal. Stops at 0.45
            // and 0.55 keep the blend band narrow.
            borderBrush = new LinearGradientBrush(gscBorder, new Point(0, 0), new Point(1, 0))
            {
                RelativeTransform = new SkewTransform(-45, 0, 0.5, 0.5)
            };

            gscBackground = new GradientStopCollection() {
                new GradientStop(Colors.Silver, 0),
                new GradientStop(Colors.Gray, 1)
            };
            // Uses the default centre and radius, so the colour sits in the middle and fades to
            // the dark shade at the edge.
            radialBg = new RadialGradientBrush(gscBackground);

            // SetColor replaces both colours, at the latest on the first Loaded.
            solidBg = new SolidColorBrush(Colors.Silver);
            solidBgHover = new SolidColorBrush(Colors.LightGray);

            Loaded += NiceButton_Loaded;
        }

        bool doneFirst = false;

        private void FirstLoad()
        {
            // Width, height, border thickness and corner radius are handed to UnitManager once per
            // button.
            UnitManager.RegisterProperties(this, WidthProperty, HeightProperty, BorderThicknessProperty, CornerRadiusProperty);
        }

        private void NiceButton_Loaded(object sender, EventArgs e)
        {
            // Loaded can fire more than once, such as when the button is re-added to the tree.
            // Unit registration runs only on the first load.
            if(!doneFirst)
            {
                FirstLoad();
                // Captured before UpdateBackground first replaces them, and only then, since a
                // later load would take the replacements. The Normal style restores these brushes.
                origBackground = Background;
                origBorderBrush = BorderBrush;
                doneFirst = true;
            }
            // Runs on every load, so the brushes are reapplied after the button returns to the
            // tree.
            UpdateBackground();
            // Runs again after UpdateBackground so HoverBackground picks up the Background just
            // assigned. The call inside UpdateBackground sees the previous one.
            SetColor(Color);
        }

        private void UpdateBackground()
        {
            // Brush colours are refreshed before the brushes are assigned below.
            SetColor(Color);
            switch (AdaptStyle)
            {
                case AdaptStyleEnum.Normal:
                    // origBackground is unset before the first Loaded, so Normal then keeps the
                    // current background.
                    if (origBorderBrush != null) BorderBrush = origBorderBrush;
                    if (origBackground != null) Background = origBackground;
                    break;

                case AdaptStyleEnum.Borderless:
                    BorderBrush = null;
                    Background = null;
                    BorderThickness = new Thickness(0);
                    break;

                case AdaptStyleEnum.PlainColor:
                case AdaptStyleEnum.HoverChange:
                    // Both styles use the same solid background. They differ only in the hover
                    // brush that SetColor publishes.
                    BorderBrush = borderBrush;
                    Background = solidBg;
                    break;

                case AdaptStyleEnum.RadialColor:
                    BorderBrush = borderBrush;
                    Background = radialBg;
                    break;
            }
        }

        private void SetColor(Color color)
        {
            // The HSLA copy is edited below to derive the shades, while color itself stays
            // unchanged for the border and radial stops.
            var hsla = ColorMath.ColorToHsla(color);
            bool useHover = true;
            switch (AdaptStyle)
            {
                case AdaptStyleEnum.Normal:
                case AdaptStyleEnum.Borderless:
                    useHover = false;
                    break;
                case AdaptStyleEnum.PlainColor:
                    // PlainColor uses the colour unchanged, with no separate hover shade.
                    mainColor = color;
                    hoverColor = color;
                    useHover = false;
                    break;
                default:
                    // Assure min contrast main to hover
                    double bwVal = hsla.S;
                    // Grey gets lightness capped at 0.5, with hover 0.5 lighter: L 0.8 gives main
                    // 0.5 and hover 1.0. Coloured input gets saturation capped at 0.5 and hover
                    // 0.5 higher: S 0.3 gives 0.3 and 0.8.
                    if (bwVal == 0)
                    {
                        hsla.L = Math.Min(hsla.L, 0.5);
                        mainColor = hsla.Color;
                        // L was capped at 0.5, so adding 0.5 keeps it within 1.
                        hsla.L += 0.5;
                        hoverColor = hsla.Color;
                    }
                    else
                    {
                        // Only an exact saturation of 0 counts as grey, so S 0.01 takes this
                        // branch and gives 0.01 and 0.51.
                        hsla.S = Math.Min(bwVal, 0.5);
                        mainColor = hsla.Color;
                        hsla.S += 0.5;
                        hoverColor = hsla.Color;
                    }
                    break;
            }

            // Light and dark shades come from the unadjusted colour, so the border and radial
            // brushes ignore the caps above.
            ColorMath.LightAndDark(color, out lightColor, out darkColor);

            gscBorder[0].Color = lightColor;
            gscBorder[1].Color = lightColor;
            gscBorder[2].Color = darkColor;
            gscBorder[3].Color = darkColor;

            gscBackground[0].Color = color;
            gscBackground[1].Color = darkColor;

            // Both solid brushes are edited in place, so a background already using them updates
            // at once.
            solidBg.Color = mainColor;
            solidBgHover.Color = hoverColor;

            // Only HoverChange and RadialColor get a distinct hover brush. Other styles hover with
            // the current background, so hovering shows no change.
            SetValue(HoverBackgroundProperty, useHover ? solidBgHover : Background);
        }
    }
}
