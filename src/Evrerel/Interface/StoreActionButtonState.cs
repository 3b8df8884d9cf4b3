namespace Evrerel.Interface
{
	/// <summary>
	/// What the store action button of an entry shows and does when clicked.
	/// </summary>
	public enum StoreActionButtonState
	{
		Undefined,
		Buy,
		Wait,
		Open,
		Pause,
		Download
	}
}
