namespace jalrora.Class
{
	/// <summary>
	/// A cursor showing one image.
	/// </summary>
	public class ImageCursor : DynamicCursor
	{
		public ImageCursor(string uri, int xHotspot, int yHotspot)
			: base(xHotspot, yHotspot)
		{
			bmpSource = ImageUtil.SafeLoadImage(uri);
			sizeSource = bmpSource.PixelWidth;
		}
	}
}
