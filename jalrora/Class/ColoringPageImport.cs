/*
 * Splits a coloring-page image into its fillable regions. The image is turned to 8-bit grey, and
 * each pixel of 128 or more counts as open. FindAreas scans row by row and flood-fills each open
 * region it reaches into a PixelArea holding a cropped two-colour mask. The bounding box lives in
 * fields that each FindArea resets, so calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace jalrora.Class
{
	public class ColoringPageImport : IDisposable
	{
		private const byte THRESHOLD = 128;

		private readonly int w;
		private readonly int h;
		private readonly BitmapPalette palBlackWhite;
		private readonly BitmapPalette palTranspWhite;
		private int xMin;
		private int yMin;
		private int xMax;
		private int yMax;
		private readonly string filename;

		private BitmapImage bmpSource;

		public int W { get { return w; } }
		public int H { get { return h; } }

		public ColoringPageImport(string filenameSource)
		{
			filename = filenameSource;

			palBlackWhite = new BitmapPalette(new List<Color> { Colors.Black, Colors.White });

			palTranspWhite = new BitmapPalette(new List<Color> { Colors.Transparent, Colors.White });
			bmpSource = ImageUtil.SafeLoadImage(filenameSource);
			w = bmpSource.PixelWidth;
			h = bmpSource.PixelHeight;
		}

		private bool PixelIsBlack(byte[] pixBW, int x, int y)
		{
			return pixBW[y * w + x] < THRESHOLD;
		}

		private void MapPixel(byte[] pixBW, byte[] pixPaint, int x, int y)
		{
			int pos = y * w + x;
			pixPaint[pos] = 1;
			// Setting the grey value to 0 marks the pixel visited; without it, neighbours would
			// queue it again and the fill would never end.
			pixBW[pos] = 0;
			if (x < xMin) { xMin = x; }
			if (y < yMin) { yMin = y; }
			if (x > xMax) { xMax = x; }
			if (y > yMax) { yMax = y; }
		}

		private bool TryAddQ(List<Coord> q, byte[] pixBW, byte[] pixPaint, int x, int y)
		{
			if (x < 0 || x >= w || y < 0 || y >= h) { return false; }
			if (!PixelIsBlack(pixBW, x, y)) {
				MapPixel(pixBW, pixPaint, x, y);
				q.Add(new Coord(x, y));
				return true;
			}
			return false;
		}

		private PixelArea FindArea(byte[] pixBW, int x, int y)
		{
			xMax = xMin = x; yMax = yMin = y;

			byte[] pixPaint = new byte[w * h];

			var q = new List<Coord>();
			if (!TryAddQ(q, pixBW, pixPaint, x, y)) { return null; }

			while (q.Count > 0) {
				Coord c = q[0];
				q.RemoveAt(0);
				TryAddQ(q, pixBW, pixPaint, c.X - 1, c.Y);
				TryAddQ(q, pixBW, pixPaint, c.X + 1, c.Y);
				TryAddQ(q, pixBW, pixPaint, c.X, c.Y - 1);
				TryAddQ(q, pixBW, pixPaint, c.X, c.Y + 1);
			}

			// Mask bytes are palette indices: 1 is white for the region and 0 is transparent
			// elsewhere. There is one byte per pixel, so the stride is w.
			BitmapSource bmpPaint = BitmapSource.Create(w, h, 96, 96, PixelFormats.Indexed8, palTranspWhite, pixPaint, w);

			var area = new PixelArea();
			int xSize = xMax - xMin + 1;
			int ySize = yMax - yMin + 1;
			Int32Rect bounds = new Int32Rect(xMin, yMin, xSize, ySize);
			area.IntBounds = bounds;
			CroppedBitmap cb = new CroppedBitmap(bmpPaint, bounds);
			area.SetBmp(cb);

			return area;
		}
		public List<PixelArea> FindAreas()
		{
			var bmpGray = new FormatConvertedBitmap(bmpSource, PixelFormats.Gray8, null, 0);
			byte[] pixBW = new byte[w * h];
			bmpGray.CopyPixels(pixBW, w, 0);

			var areaList = new List<PixelArea>();
			var areaErrors = 0;
			int x = 0;
			int y = 0;

			bool cont = true;
			while (cont) {
				// x and y carry over between regions; the start pixel of the last region is now 0,
				// so the scan moves past it.
				while (y < h && PixelIsBlack(pixBW, x, y)) {
					x++;
					if (x >= w) { x = 0; y++; }
				}
				if (y < h) {
					PixelArea area = FindArea(pixBW, x, y);
					areaList.Add(area);
					// More than 50 regions whose Area is 6 or less, or more than 500 regions in
					// all, aborts the whole import.
					if (area.Area <= 6) { areaErrors++; }
					if (areaErrors > 50 || areaList.Count > 500) { throw new Exception("Image is too complex to color: " + filename); }
				}
				else {
					cont = false;
				}
			}

			return areaList;
		}

		public void Dispose()
		{
			bmpSource = null;
			// FindAreas reads bmpSource, so it must run before Dispose.
			GC.Collect();
		}
	}
}
