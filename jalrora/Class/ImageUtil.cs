using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace jalrora.Class
{
	public static class ImageUtil
	{
		/// <summary>
		/// Loads the whole image into memory and freezes it, so the file is not held open and can
		/// be overwritten or deleted while the image is shown. Takes file paths and pack URIs.
		/// </summary>
		public static BitmapImage SafeLoadImage(string filename)
		{
			var bmp = new BitmapImage();
			bmp.BeginInit();
			bmp.CacheOption = BitmapCacheOption.OnLoad;
			// Skips WPF's cache, so a file written again is read again.
			bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
			bmp.UriSource = new Uri(filename, UriKind.RelativeOrAbsolute);
			bmp.EndInit();
			bmp.Freeze();
			return bmp;
		}

		/// <summary>
		/// The largest scale at which w by h fits in wAvail by hAvail: 400x300 in 200x200 gives 0.5.
		/// </summary>
		public static double ScaleToFit(double w, double h, double wAvail, double hAvail)
		{
			return Math.Min(wAvail / w, hAvail / h);
		}

		public static void SavePng(BitmapSource bmp, string filename)
		{
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bmp));
			using (var stream = new FileStream(filename, FileMode.Create))
			{
				encoder.Save(stream);
			}
		}

		/// <summary>
		/// A w by h image, white, with the image drawn into rect.
		/// </summary>
		internal static BitmapSource OnWhite(ImageSource image, int w, int h, Rect rect)
		{
			var dv = new DrawingVisual();
			using (DrawingContext dc = dv.RenderOpen())
			{
				dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, w, h));
				dc.DrawImage(image, rect);
			}
			var rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
			rtb.Render(dv);
			rtb.Freeze();
			return rtb;
		}
	}
}
