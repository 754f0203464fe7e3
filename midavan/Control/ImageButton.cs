/*
 * Shows an image as the button's content and swaps it to SourceOver while the pointer is over the
 * button, when SourceOver is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace midavan.Control
{
    public class ImageButton : NiceButton
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null, new PropertyChangedCallback(SourcePropertyChanged)));
        public static readonly DependencyProperty SourceOverProperty =
            DependencyProperty.Register("SourceOver", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata());

        readonly Image image;

        /// <summary>
        /// Changing Source replaces the shown image at once, even during a hover, so a hovered
        /// button then shows Source until the next enter.
        /// </summary>
        public static void SourcePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var btn = source as ImageButton;
            btn.image.Source = (ImageSource)(e.NewValue);
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// SourceOver has no change callback, so a new value only shows on the next MouseEnter.
        /// </summary>
        public ImageSource SourceOver
        {
            get => (ImageSource)GetValue(SourceOverProperty);
            set => SetValue(SourceOverProperty, value);
        }

        public ImageButton()
        {
            image = new Image();
            Content = image;

            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (SourceOver != null)
            {
                image.Source = SourceOver;
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving restores Source whether or not SourceOver was shown.
            image.Source = Source;
        }
    }
}
