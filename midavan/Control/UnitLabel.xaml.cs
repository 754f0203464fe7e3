/*
 * Hands its font size, margin and padding properties to UnitManager once the label is initialized.
 */
using jalrora.Class;
using System;
using System.Windows;
using System.Windows.Controls;

namespace midavan.Control
{
    public class UnitLabel : Label
    {
        public UnitLabel()
        {
            Initialized += UnitLabel_Initialized;
        }

        /// <summary>
        /// Initialized fires after markup values are applied, so they are already set when
        /// registered.
        /// </summary>
        private void UnitLabel_Initialized(object sender, EventArgs e)
        {
            UnitManager.RegisterProperties(this, FontSizeProperty);
            UnitManager.RegisterProperties(this, MarginProperty);
            UnitManager.RegisterProperties(this, PaddingProperty);
        }
    }
}
