namespace Evrerel.SolarWalk
{
	/// <summary>
	/// What the info panel shows: a title, facts and figures by key, a gallery and, for bodies with
	/// surface features, an atlas.
	/// </summary>
	public interface IInfoObject
	{
		string objectTag { get; }
		string Title { get; set; }
		string ParentName { get; }
		bool AtlasAvailability { get; }
		string[] GetFactsIdentifiers();
		string GetFiguresKind();
		string GetValueForKey(string key);
		string galleryTag { get; }
	}
}
