/*
 * Serves as the base window for dialogs. The constructor wires lifecycle handlers that register
 * the size and padding with UnitManager, make TitleLabel drag the window, play the open and close
 * sounds and tell App when a dialog opens and closes. Mouse capture taken on activation, together
 * with the bounds test in the mouse handler, closes the dialog on a press outside it, and Escape
 * closes it too.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using jalrora.Class;
using midavan.Class;

namespace midavan.Dialog
{
    public class BaseDialog : Window
    {
        public BaseDialog()
        {
            ShowInTaskbar = false;

            Initialized += BaseDialog_Initialized;
            Loaded += BaseDialog_Loaded;
            Activated += BaseDialog_Activated;
            MouseDown += BaseDialog_MouseDown;
            Closing += BaseDialog_Closing;
            Closed += BaseDialog_Closed;
            PreviewKeyDown += (s, e) =>
            {
                if (e.Key is Key.Escape) Close();
            };
        }

        private void BaseDialog_Initialized(object sender, EventArgs e)
        {
            UnitManager.RegisterProperties(this, WidthProperty, HeightProperty);
            // Content must be a Border, or this cast throws while the window initializes.
            Border border = (Border)Content;
            UnitManager.RegisterProperties(border, Border.PaddingProperty);
        }

        private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
        {
            App.OpenedDialog();
            UIElement element = (UIElement)FindName("TitleLabel");
            if (element != null)
            {
                // TitleLabel is optional, and dragging is enabled only when the template names
                // one.
                element.MouseLeftButtonDown += (x, _) => DragMove();
            }
            Sound.Play(Sound.Effect.WindowOpen, false);
        }

        private void BaseDialog_Activated(object sender, EventArgs e)
        {
            // SubTree capture sends presses outside the dialog to it, while its own controls
            // still get theirs, so an outside press reaches BaseDialog_MouseDown and closes it.
            _ = Mouse.Capture(this, CaptureMode.SubTree);
        }

        private void BaseDialog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point point = e.GetPosition((Window)sender);

            // The position is relative to the window, so a negative value or one beyond Width or
            // Height is outside it; for example, X = -5 closes the dialog.
            if (point.X < 0 || point.X > Width || point.Y < 0 || point.Y > Height)
            {
                Close();
            }
            else
            {
                e.Handled = false;
            }
        }

        protected virtual void BaseDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Focus goes back to the owner before this window disappears.
            if (Owner != null) Owner.Focus();
        }

        protected virtual void BaseDialog_Closed(object sender, EventArgs e)
        {
            App.ClosedDialog();
            Sound.Play(Sound.Effect.WindowClose, false);
        }
    }
}
