/*
 * Draws a vertical slider for the hue, saturation or lightness of an HSLA colour. It holds a value
 * from 0 to 1 and shows it as an indicator's top margin. Setting Part or HSLA, or resizing, runs
 * RefreshColor, which sets the channel's gradient as fill, places the indicator at that channel's
 * value and retints the gradient. Pointer input sets the value: a press jumps and captures the
 * mouse, dragging follows while captured, and release ends it, each raising its own event besides
 * ValueChanged.
 */
using midavan.Class;
using jalrora.Class;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace midavan.Control
{
    public partial class HSLSlider : Grid
    {
        private HSLPart part;
        public HSLPart Part
        {
            get => part;
            set
            {
                part = value;
                RefreshColor();
            }
        }

        private HSLA hsla;
        public HSLA HSLA
        {
            get => hsla;
            set
            {
                hsla = value;
                RefreshColor();
            }
        }

        /// <summary>
        /// Kept in 0..1 by SetValue; 1 is the top of the rect and 0 the bottom.
        /// </summary>
        private double value = 0;
        public double Value
        {
            get => value;
            // Assigning Value moves the indicator but raises no event; only pointer input through
            // GoToPos raises ValueChanged.
            set => SetValue(value);
        }

        /// <summary>
        /// Holds the result of CaptureMouse, so if capture fails, later moves and the release are
        /// ignored.
        /// </summary>
        bool capturedPointer = false;

        public RoutedPropertyChangedEventHandler<double> ValueChanged;
        public RoutedPropertyChangedEventHandler<double> StartChange;
        public RoutedPropertyChangedEventHandler<double> Changing;
        public RoutedPropertyChangedEventHandler<double> EndChange;

        public HSLSlider()
        {
            InitializeComponent();

            SizeChanged += HSLSlider_SizeChanged;
            rect.MouseDown += Rect_MouseDown;
            rect.MouseMove += Rect_MouseMove;
            rect.MouseUp += Rect_MouseUp;
        }

        /// <summary>
        /// With an ActualHeight of 200, value 0.25 maps to y 150 and YToValue(150) gives back 0.25;
        /// a y above or below the rect yields a value outside 0..1 that SetValue then clamps.
        /// </summary>
        double ValueToY(double value) => rect.ActualHeight * (1 - value);
        double YToValue(double y) => 1 - y / rect.ActualHeight;

        private void GoToPos(double y)
        {
            double oldValue = this.value;
            SetValue(YToValue(y));
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(oldValue, value));
        }

        private void Rect_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if(capturedPointer)
            {
                rect.ReleaseMouseCapture();
                capturedPointer = false;
                EndChange?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(0, value));
            }
        }

        private void Rect_MouseMove(object sender, MouseEventArgs e)
        {
            if (capturedPointer)
            {
                GoToPos(e.GetPosition(rect).Y);
                Changing?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(0, value));
            }
        }

        private void Rect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            GoToPos(e.GetPosition(rect).Y);
            capturedPointer = rect.CaptureMouse();
            // StartChange, Changing and EndChange pass 0 as old value; only ValueChanged carries
            // the previous one.
            StartChange?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(0, value));
        }

        private void HSLSlider_SizeChanged(object sender, SizeChangedEventArgs e) => RefreshColor();

        void SetValue(double value)
        {
            this.value = Math.Max(0, Math.Min(1, value));
            indicator.Margin = new Thickness(0, ValueToY(this.value), 0, 0);
        }

        GradientBrush gradientH;
        GradientBrush gradientS;
        GradientBrush gradientL;

        void UpdateBgH()
        {
            gradientH = gradientH ?? (GradientBrush)FindResource("HueSliderBrush");
            rect.Fill = gradientH;
            // With zero height the indicator can't be placed, so this waits for the SizeChanged
            // handler to call RefreshColor again once the rect has a size.
            if (hsla != null && rect.ActualHeight > 0) SetValue(hsla.H);
        }
        void UpdateBgS()
        {
            gradientS = gradientS ?? (GradientBrush)FindResource("SaturationSliderBrush");
            rect.Fill = gradientS;
            if (hsla != null && rect.ActualHeight > 0)
            {
                SetValue(hsla.S);
                // Stop 0 gets the current hue and lightness at saturation 0 and stop 1 at
                // saturation 1, previewing the whole saturation range.
                var colorNoSat = new HSLA(hsla.H, 0, hsla.L);
                var colorHSat = new HSLA(hsla.H, 1, hsla.L);
                gradientS.GradientStops[0].Color = colorNoSat.Color;
                gradientS.GradientStops[1].Color = colorHSat.Color;
            }
        }
        void UpdateBgL()
        {
            gradientL = gradientL ?? (GradientBrush)FindResource("LightnessSliderBrush");
            rect.Fill = gradientL;
            if (hsla != null && rect.ActualHeight > 0)
            {
                SetValue(hsla.L);
                // Only stop 1 is retinted, to the current hue and saturation at lightness 0.5;
                // other stops keep their resource colours.
                var colorNoLum = new HSLA(hsla.H, hsla.S, 0.5);
                gradientL.GradientStops[1].Color = colorNoLum.Color;
            }
        }

        void RefreshColor()
        {
            switch (part)
            {
                case HSLPart.H: UpdateBgH(); break;
                case HSLPart.S: UpdateBgS(); break;
                case HSLPart.L: UpdateBgL(); break;
                default: break;
            }
        }
    }
}
