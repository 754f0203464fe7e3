namespace jalrora
{
	/// <summary>
	/// A help link was clicked; returning true cancels the navigation.
	/// </summary>
	public delegate bool LinkClickedEventHandler(object sender, string link);
}
