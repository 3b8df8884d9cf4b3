/// <summary>
/// Purchase state of a store entry, kept as an int in PlayerPrefs[inappID]. A missing key reads 0,
/// so the three names for "not bought" share that value.
/// </summary>
public enum StoreItemState
{
	StoreItemAvailable = 0,
	Stored = 0,
	NotInstalled = 0,
	StoreItemBought = 1,
	Installed = 2
}
