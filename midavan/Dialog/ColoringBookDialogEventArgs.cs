/*
 * Carries the coloring book and page that a dialog event refers to, set by the constructor as
 * public fields.
 */
using System;
using jalrora.Class;

namespace midavan.Dialog
{
    public class ColoringBookDialogEventArgs : EventArgs
    {
        public ColoringBook Book;
        public ColoringPage Page;

        public ColoringBookDialogEventArgs(ColoringBook book, ColoringPage page)
        {
            Book = book;
            Page = page;
        }
    }
}
