namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Where the picture goes: the device screen, an external screen, or both mirrored.
	/// </summary>
	public enum ScreenStatus
	{
		Internal,
		External,
		Mirroring
	}
}
