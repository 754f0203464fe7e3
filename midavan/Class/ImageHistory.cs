using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace midavan.Class
{
    /// <summary>
    /// Undo history of a page: each saved image is the page after one change
    /// </summary>
    public class ImageHistory
    {
        private readonly List<BitmapSource> images = new List<BitmapSource>();
        /// <summary>
        /// Index of the image now shown
        /// </summary>
        private int position = -1;
        private int maxUndo;

        /// <summary>
        /// How many changes can be undone; older ones are dropped
        /// </summary>
        public int MaxUndo
        {
            get => maxUndo;
            set
            {
                maxUndo = value;
                Trim();
            }
        }

        /// <summary>
        /// New empty history
        /// </summary>
        /// <param name="maxUndo">How many changes can be undone</param>
        public ImageHistory(int maxUndo)
        {
            this.maxUndo = maxUndo;
        }

        private void Trim()
        {
            // Each image before the shown one is a step that can be undone.
            int excess = position - maxUndo;
            if (excess > 0)
            {
                images.RemoveRange(0, excess);
                position -= excess;
            }
        }

        /// <summary>
        /// Keep a frozen copy of the page after a change. What could be redone is dropped.
        /// </summary>
        /// <param name="image">The page</param>
        public void SaveImage(BitmapSource image)
        {
            images.RemoveRange(position + 1, images.Count - position - 1);
            var copy = new WriteableBitmap(image);
            copy.Freeze();
            images.Add(copy);
            position = images.Count - 1;
            Trim();
        }

        /// <summary>
        /// Go back one change
        /// </summary>
        /// <returns>The image to show, or null when there is nothing to undo</returns>
        public ImageSource Undo()
        {
            if (position <= 0)
            {
                return null;
            }
            return images[--position];
        }

        /// <summary>
        /// Go forward one change
        /// </summary>
        /// <returns>The image to show, or null when there is nothing to redo</returns>
        public ImageSource Redo()
        {
            if (position >= images.Count - 1)
            {
                return null;
            }
            return images[++position];
        }

        /// <summary>
        /// Forget every change
        /// </summary>
        public void Reset()
        {
            images.Clear();
            position = -1;
        }
    }
}
