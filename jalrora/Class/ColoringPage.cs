using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace jalrora.Class
{
	/// <summary>
	/// One page of a book. In the book's folder, the page data is "key.map": a PNG as large as the
	/// page whose pixel colour is the number of the area that pixel belongs to, from 1, and 0 (black)
	/// for line. "key.jpg" is its thumbnail.
	/// </summary>
	public class ColoringPage : IDisposable
	{
		private const int ThumbWidth = 240;
		private const int ThumbHeight = 180;
		/// <summary>
		/// How far from a line pixel AreaNearPoint looks for an area.
		/// </summary>
		private const int NearDistance = 4;

		private readonly string bookName;
		/// <summary>
		/// For each page pixel, one more than the index of its area in Areas, or 0 for line.
		/// </summary>
		private int[] index;
		private BitmapSource thumb;

		public string Name { get; }
		public string FileKey
		{
			get { return bookName + " - " + Name; }
		}
		public string FileName
		{
			get { return Path.Combine(FileUtil.BookPath(bookName), Name + ".map"); }
		}
		public string ThumbFileName
		{
			get { return Path.Combine(FileUtil.BookPath(bookName), Name + ".jpg"); }
		}
		/// <summary>
		/// The page's protected form, which nothing here can open.
		/// </summary>
		public string EncryptedName
		{
			get { return Path.Combine(FileUtil.BookPath(bookName), Name + ".enc"); }
		}
		public bool IsEncrypted
		{
			get { return !File.Exists(FileName) && File.Exists(EncryptedName); }
		}
		public int Width { get; private set; }
		public int Height { get; private set; }
		public List<PixelArea> Areas { get; private set; } = new List<PixelArea>();
		/// <summary>
		/// The line art: opaque black where no area is, transparent elsewhere.
		/// </summary>
		public BitmapSource Outline { get; private set; }
		public BitmapSource Thumb
		{
			get { return thumb ?? (thumb = ImageUtil.SafeLoadImage(ThumbFileName)); }
		}

		public ColoringPage(string bookName, string key)
		{
			this.bookName = bookName;
			Name = key;
		}

		public ColoringPage(string bookName, string key, List<PixelArea> areas, int w, int h)
			: this(bookName, key)
		{
			Areas = areas;
			Width = w;
			Height = h;
			ResetOutline();
		}

		public void Read()
		{
			if (IsEncrypted) {
				throw new InvalidOperationException($"The page \"{Name}\" is protected and cannot be opened.");
			}
			BitmapSource src;
			using (var stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				src = new PngBitmapDecoder(stream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad).Frames[0];
			}
			var bgr = new FormatConvertedBitmap(src, PixelFormats.Bgr32, null, 0);
			int w = bgr.PixelWidth;
			int h = bgr.PixelHeight;
			var numbers = new int[w * h];
			bgr.CopyPixels(numbers, w * 4, 0);

			// Bounds of each area number: left, top, right, bottom.
			var bounds = new Dictionary<int, int[]>();
			for (int y = 0; y < h; y++) {
				for (int x = 0; x < w; x++) {
					int n = numbers[y * w + x] &= 0xFFFFFF;
					if (n == 0) { continue; }
					if (!bounds.TryGetValue(n, out int[] b)) {
						bounds.Add(n, new[] { x, y, x, y });
					}
					else {
						b[0] = Math.Min(b[0], x); b[1] = Math.Min(b[1], y);
						b[2] = Math.Max(b[2], x); b[3] = Math.Max(b[3], y);
					}
				}
			}

			Dispose();
			Width = w;
			Height = h;
			var keys = new List<int>(bounds.Keys);
			keys.Sort();
			// Renumbers the areas from 1 in the order they are added, so the numbers become the
			// index even where the file skips a number.
			var position = new Dictionary<int, int> { { 0, 0 } };
			foreach (int n in keys) {
				int[] b = bounds[n];
				Areas.Add(PixelArea.FromPixels(new Int32Rect(b[0], b[1], b[2] - b[0] + 1, b[3] - b[1] + 1),
					(x, y) => numbers[y * w + x] == n));
				position.Add(n, Areas.Count);
			}
			for (int i = 0; i < numbers.Length; i++) {
				numbers[i] = position[numbers[i]];
			}
			index = numbers;
			MakeOutline();
		}

		public void Write()
		{
			BuildIndex();
			ImageUtil.SavePng(BitmapSource.Create(Width, Height, 96, 96, PixelFormats.Bgr32, null, index, Width * 4), FileName);
		}

		private void BuildIndex()
		{
			index = new int[Width * Height];
			for (int n = 0; n < Areas.Count; n++) {
				PixelArea area = Areas[n];
				Int32Rect b = area.IntBounds;
				for (int y = b.Y; y < b.Y + b.Height; y++) {
					for (int x = b.X; x < b.X + b.Width; x++) {
						if (area.Covers(x, y)) { index[y * Width + x] = n + 1; }
					}
				}
			}
		}

		/// <summary>
		/// Remakes the outline and the area lookup after Areas change.
		/// </summary>
		public void ResetOutline()
		{
			BuildIndex();
			MakeOutline();
		}

		private void MakeOutline()
		{
			var px = new byte[Width * Height * 4];
			for (int i = 0; i < index.Length; i++) {
				// Black is 0 in every colour byte, so only alpha is set.
				if (index[i] == 0) { px[i * 4 + 3] = 255; }
			}
			Outline = BitmapSource.Create(Width, Height, 96, 96, PixelFormats.Bgra32, null, px, Width * 4);
			Outline.Freeze();
		}

		/// <summary>
		/// A thumbnail of the outline on white.
		/// </summary>
		public void MakeOwnThumb()
		{
			double scale = ImageUtil.ScaleToFit(Width, Height, ThumbWidth, ThumbHeight);
			int w = Math.Max(1, (int)Math.Round(Width * scale));
			int h = Math.Max(1, (int)Math.Round(Height * scale));
			thumb = ImageUtil.OnWhite(Outline, w, h, new Rect(0, 0, w, h));
		}

		public void SaveThumb()
		{
			var encoder = new JpegBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(Thumb));
			using (var stream = new FileStream(ThumbFileName, FileMode.Create)) {
				encoder.Save(stream);
			}
		}

		/// <summary>
		/// The area covering the pixel, or null on a line or off the page.
		/// </summary>
		public PixelArea AreaAtPoint(int x, int y)
		{
			if (x < 0 || y < 0 || x >= Width || y >= Height) { return null; }
			int n = index[y * Width + x];
			return n == 0 ? null : Areas[n - 1];
		}

		/// <summary>
		/// The area covering the pixel, or else the nearest one within a few pixels whose bounds
		/// hold the pixel, so a click on a line picks the area beside it.
		/// </summary>
		public PixelArea AreaNearPoint(int x, int y)
		{
			PixelArea nearest = null;
			int best = NearDistance * NearDistance + 1;
			for (int dy = -NearDistance; dy <= NearDistance; dy++) {
				for (int dx = -NearDistance; dx <= NearDistance; dx++) {
					int d = dx * dx + dy * dy;
					PixelArea area = d < best ? AreaAtPoint(x + dx, y + dy) : null;
					if (area != null && area.IntBounds.X <= x && area.IntBounds.Y <= y &&
						x < area.IntBounds.X + area.IntBounds.Width && y < area.IntBounds.Y + area.IntBounds.Height) {
						nearest = area;
						best = d;
					}
				}
			}
			return nearest;
		}

		public void Dispose()
		{
			foreach (PixelArea area in Areas) {
				area?.Dispose();
			}
			Areas = new List<PixelArea>();
			index = null;
			Outline = null;
		}
	}
}
