using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace jalrora.Class
{
	/// <summary>
	/// One fillable area of a page: its bounds on the page and a mask of the bounds' size that is
	/// opaque exactly where the area is.
	/// </summary>
	public class PixelArea : IDisposable
	{
		/// <summary>
		/// The mask in Bgra32, row by row across the bounds.
		/// </summary>
		private byte[] pixels;
		private BitmapSource bmp;
		private int area;

		public Int32Rect IntBounds { get; set; }

		public Rect Bounds
		{
			get { return new Rect(IntBounds.X, IntBounds.Y, IntBounds.Width, IntBounds.Height); }
		}

		public BitmapSource Bmp
		{
			get { return bmp; }
		}

		/// <summary>
		/// Number of pixels in the area.
		/// </summary>
		public int Area
		{
			get { return area; }
		}

		/// <summary>
		/// Takes a copy of the mask, so the source (often a crop of a whole page) is not kept.
		/// </summary>
		public void SetBmp(BitmapSource source)
		{
			var converted = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
			int w = converted.PixelWidth;
			int h = converted.PixelHeight;
			var px = new byte[w * h * 4];
			converted.CopyPixels(px, w * 4, 0);
			SetPixels(px, w, h);
		}

		/// <summary>
		/// Takes the mask as Bgra32 bytes, row by row.
		/// </summary>
		private void SetPixels(byte[] px, int w, int h)
		{
			pixels = px;
			area = 0;
			for (int i = 3; i < pixels.Length; i += 4) {
				if (pixels[i] != 0) { area++; }
			}
			bmp = BitmapSource.Create(w, h, 96, 96, PixelFormats.Bgra32, null, pixels, w * 4);
			bmp.Freeze();
		}

		/// <summary>
		/// Whether the area holds the page pixel (x, y).
		/// </summary>
		internal bool Covers(int x, int y)
		{
			int xIn = x - IntBounds.X;
			int yIn = y - IntBounds.Y;
			return xIn >= 0 && yIn >= 0 && xIn < IntBounds.Width && yIn < IntBounds.Height &&
				pixels[(yIn * IntBounds.Width + xIn) * 4 + 3] != 0;
		}

		/// <summary>
		/// A mask of the given bounds, opaque where covers says so.
		/// </summary>
		internal static PixelArea FromPixels(Int32Rect bounds, Func<int, int, bool> covers)
		{
			var px = new byte[bounds.Width * bounds.Height * 4];
			for (int y = 0; y < bounds.Height; y++) {
				for (int x = 0; x < bounds.Width; x++) {
					if (covers(bounds.X + x, bounds.Y + y)) {
						int i = (y * bounds.Width + x) * 4;
						px[i] = px[i + 1] = px[i + 2] = px[i + 3] = 255;
					}
				}
			}
			var pixelArea = new PixelArea { IntBounds = bounds };
			pixelArea.SetPixels(px, bounds.Width, bounds.Height);
			return pixelArea;
		}

		/// <summary>
		/// One area holding both.
		/// </summary>
		public static PixelArea operator +(PixelArea a, PixelArea b)
		{
			int left = Math.Min(a.IntBounds.X, b.IntBounds.X);
			int top = Math.Min(a.IntBounds.Y, b.IntBounds.Y);
			int right = Math.Max(a.IntBounds.X + a.IntBounds.Width, b.IntBounds.X + b.IntBounds.Width);
			int bottom = Math.Max(a.IntBounds.Y + a.IntBounds.Height, b.IntBounds.Y + b.IntBounds.Height);
			return FromPixels(new Int32Rect(left, top, right - left, bottom - top), (x, y) => a.Covers(x, y) || b.Covers(x, y));
		}

		public void Dispose()
		{
			pixels = null;
			bmp = null;
		}
	}
}
