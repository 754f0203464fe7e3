namespace jalrora.Class
{
	/// <summary>
	/// Whether the coloring program may print. Yes and Print are one value under two names.
	/// </summary>
	public enum Allow
	{
		None,
		Print,
		Yes = Print,
		Password
	}
}
