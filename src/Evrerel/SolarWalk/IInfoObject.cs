namespace Evrerel.SolarWalk
{
	/// <summary>
	/// What the info panel shows: a title, facts and figures by key, a gallery and, for bodies with
	/// surface features, an atlas.
	/// </summary>
	public interface IInfoObject
	{
		string Title { get; set; }
		bool AtlasAvailability { get; }
		string galleryTag { get; }
		string[] GetFactsIdentifiers();
		string GetValueForKey(string key);
	}
}
