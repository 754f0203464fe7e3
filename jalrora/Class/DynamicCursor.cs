/*
 * Builds a WPF Cursor at run time from a bitmap. GetCursor scales the image to the shared
 * SizeCursor, encodes it as PNG and wraps it in a one-image .cur header. Subclasses supply
 * bmpSource and sizeSource and may redraw the image in PrepareImage, which runs after ratio is set
 * and before scaling.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace jalrora.Class
{
	public class DynamicCursor
	{
		protected int xHotspot;
		protected int yHotspot;
		protected BitmapSource bmpSource;
		protected int sizeSource;
		private double ratio;

		private static int sizeCursor;

		public static int SizeCursor {
			get { return sizeCursor; }
			// 256 is the most a .cur width byte can express: (byte)256 is 0, which the format
			// reads as 256.
			set { sizeCursor = (value < 256 ? value : 256); }
		}

		public DynamicCursor(int xHotspot, int yHotspot)
		{
			this.xHotspot = xHotspot;
			// Hotspots are in source-image pixels, and y is stored 10 further down than passed.
			this.yHotspot = yHotspot+10;
		}
		private BitmapSource ResizeImage()
		{
			if (sizeCursor == sizeSource) {
				return bmpSource;
			}
			else {
				return new TransformedBitmap(bmpSource, new ScaleTransform(ratio, ratio));
			}
		}
		protected virtual void PrepareImage ()
		{
		}

		/// <summary>
		/// Each read builds a new Cursor.
		/// </summary>
		public Cursor Cursor
		{
			get {
				return GetCursor();
			}
		}
		public Cursor GetCursor()
		{
			// Example: hotspot (16, 32) with sizeSource 64 and SizeCursor 32 gives ratio 0.5 and
			// hotspot (8, 16).
			ratio = (double)sizeCursor / sizeSource;
			double x = Math.Round(xHotspot * ratio);
			double y = Math.Round(yHotspot * ratio);
			PrepareImage();
			BitmapFrame frame = BitmapFrame.Create(ResizeImage());
			using (var iconStream = new MemoryStream()) {
				PngBitmapEncoder encoder = new PngBitmapEncoder();
				encoder.Frames.Add(frame);
				encoder.Save(iconStream);
				byte[] data = iconStream.ToArray();
				int len = data.GetLength(0);

				using (var cursorStream = new MemoryStream()) {
					cursorStream.Write(BitConverter.GetBytes((Int16)0), 0, 2);    // Reserved (0)
					cursorStream.Write(BitConverter.GetBytes((Int16)2), 0, 2);    // Type (2=cursor)
					cursorStream.Write(BitConverter.GetBytes((Int16)1), 0, 2);    // Count (1 image)
					cursorStream.WriteByte((byte)sizeCursor);   // Width of the source image
					cursorStream.WriteByte((byte)sizeCursor);   // Height of the source image
					cursorStream.WriteByte(0);   // Image color count (not needed in this case)
					cursorStream.WriteByte(0);   // Reserved (ICNS)
					cursorStream.Write(BitConverter.GetBytes((Int16)x), 0, 2);  // X-Hotspot
					cursorStream.Write(BitConverter.GetBytes((Int16)y), 0, 2);   // Y-Hotspot
					cursorStream.Write(BitConverter.GetBytes(len), 0, 4);  // Size of the data
					// 22 is the 6-byte file header plus the 16-byte directory entry written above,
					// so the PNG follows at once.
					cursorStream.Write(BitConverter.GetBytes(22), 0, 4);   // Offset of the data
					cursorStream.Write(data, 0, len);                             // The PNG data
					cursorStream.Seek(0, SeekOrigin.Begin);                       // Rewind the stream.
					return new Cursor(cursorStream);
				}
			}
		}
	}
}
