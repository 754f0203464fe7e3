namespace jalrora.Class
{
	/// <summary>
	/// A pixel position.
	/// </summary>
	public struct Coord
	{
		public int X;
		public int Y;

		public Coord(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}
