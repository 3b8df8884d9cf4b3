namespace Evrerel
{
	/// <summary>
	/// Where a LOD resource was loaded from; decides how it is released (see LODSimpleResource).
	/// </summary>
	public enum LODResourceSourceTypes
	{
		Resources,
		StreamingAssets
	}
}
