namespace jalrora.Class
{
	/// <summary>
	/// Registration state. Unregistered and Incomplete are the same states as NoReg and RegStarted.
	/// </summary>
	public enum RegState
	{
		NoReg,
		Unregistered = NoReg,
		RegStarted,
		Incomplete = RegStarted,
		Registered
	}
}
