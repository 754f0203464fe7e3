/*
 * Draws a cursor image from a main bitmap with one of several paint bitmaps on top, tinted by
 * Color. Color and Level are set first. PrepareImage then renders a square of sizeSource pixels,
 * taken from the main bitmap's width, into bmpSource, and calls Colorise for the tinted layer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace jalrora.Class {
    public class ColorableCursor : DynamicCursor {
        /// <summary>
        /// Color to paint onto the image
        /// </summary>
        private Color color;

        /// <summary>
        /// Which of the underlying images to color
        /// </summary>
        private int level;

        private readonly BitmapImage bmpMain;
        /// <summary>
        /// bmpPaint and rectPaint share the Level index: tinted bmpPaint[n] is drawn into
        /// rectPaint[n]. When Level is not negative, both arrays need at least Level+1 entries.
        /// </summary>
        private readonly BitmapImage[] bmpPaint;
        private readonly Rect[] rectPaint;

        public Color Color { get => color; set => color = value; }
        public int Level { get => level; set => level = value; }

        public ColorableCursor(BitmapImage bmpMain, BitmapImage[] bmpPaint, Rect[] rectPaint, int xHotspot, int yHotspot)
            : base(xHotspot, yHotspot) {
            this.bmpMain = bmpMain;
            this.bmpPaint = bmpPaint;
            this.rectPaint = rectPaint;
            sizeSource = bmpMain.PixelWidth;
        }

        public ColorableCursor(BitmapImage bmpMain, BitmapImage bmpPaint, Rect rectPaint, int xHotspot, int yHotspot)
            : this(bmpMain, new BitmapImage[] { bmpPaint }, new Rect[] { rectPaint }, xHotspot, yHotspot) {

        }
        

        private ImageSource Colorise() {
            // Each factor is between 0 and 1. For example, color.B 128 gives about 0.502, so a
            // blue byte of 200 becomes Math.Round(100.4) = 100. White leaves the bitmap unchanged.
            double B = color.B / 255.0, G = color.G / 255.0, R = color.R / 255.0;
            WriteableBitmap tinted = new WriteableBitmap(bmpPaint[level]);

            // Calculate stride of source
            int w = tinted.PixelWidth, h = tinted.PixelHeight;
            // Four bytes per pixel. The loop scales the first three bytes of each pixel as blue,
            // green and red, and leaves the fourth byte untouched.
            int strideSource = w * 4;
            int size = strideSource * h;
            byte[] pix = new byte[size];

            // Copy image to byte array
            tinted.CopyPixels(pix, strideSource, 0);

            // Iterate pixel data
            for(int i = 0; i < size; i += 4) {
                pix[i] = (byte)Math.Round(pix[i] * B);
                pix[i + 1] = (byte)Math.Round(pix[i + 1] * G);
                pix[i + 2] = (byte)Math.Round(pix[i + 2] * R);
            }

            // Copy output
            tinted.WritePixels(new Int32Rect(0, 0, w, h), pix, strideSource, 0);

            return tinted;
        }


        protected override void PrepareImage() {
            // Render to memory
            RenderTargetBitmap rtb = new RenderTargetBitmap(sizeSource, sizeSource, 96d, 96d, PixelFormats.Pbgra32);
            DrawingVisual dv = new DrawingVisual();
            using(DrawingContext ctx = dv.RenderOpen()) {
                Rect rect = new Rect(0, 0, sizeSource, sizeSource);
                ctx.DrawImage(bmpMain, rect);
                // A negative Level draws only the main bitmap.
                if(level >= 0) {
                    ctx.DrawImage(Colorise(), rectPaint[level]);
                }
            }

            rtb.Render(dv);
            bmpSource = rtb;
        }
    }
}
