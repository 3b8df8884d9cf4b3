using System.Collections.Generic;
using UnityEngine;
using Zeptomoby.OrbitTools;

/// <summary>
/// Two-line element sets of the satellites, read from text assets of three-line entries (the body name,
/// e.g. "sat25544", then the two element lines): TLE/default holds each satellite's current set and
/// TLE/history older ones.
/// </summary>
public static partial class TleOrbits
{
	public static IDictionary<string, Orbit> GetDefaultOrbits()
	{
		var orbits = new Dictionary<string, Orbit>();
		foreach (Tle tle in Read("TLE/default"))
			orbits[tle.Name] = new Orbit(tle);
		return orbits;
	}

	static List<Tle> Read(string resource)
	{
		var lines = new List<string>();
		foreach (string line in ((TextAsset)Resources.Load(resource, typeof(TextAsset))).text.Split('\n'))
		{
			if (line.Trim().Length > 0)
				lines.Add(line.Trim());
		}
		var sets = new List<Tle>();
		for (int i = 0; i + 2 < lines.Count; i += 3)
			sets.Add(new Tle(lines[i], lines[i + 1], lines[i + 2]));
		return sets;
	}
}
