using System.Collections.Generic;
using Evrerel.Space;
using Zeptomoby.OrbitTools;

public static partial class TleOrbits
{
	/// <summary>
	/// Hands every satellite that has older element sets all its sets, current and older, so each date
	/// uses the latest set before it. A satellite without older sets keeps its one set's dates.
	/// </summary>
	public static void LoadAllSatellites(List<Planet> planets)
	{
		List<Tle> history = Read("TLE/history");
		List<Tle> current = Read("TLE/default");
		foreach (Planet p in planets)
		{
			var math = p.Trajectory.ObjectMath as ArtificialSatelliteObjectMath;
			List<Tle> sets = history.FindAll(t => t.Name == p.name);
			if (math == null || sets.Count == 0)
				continue;
			sets.AddRange(current.FindAll(t => t.Name == p.name));
			math.AddTles(sets.ConvertAll(t => new Orbit(t)));
		}
	}

	public static void SetTLETrajectoryForSatellite(Planet p, string name, string tle1, string tle2)
	{
		p.Trajectory = new PlanetTrajectory(name, new ArtificialSatelliteObjectMath(new Orbit(new Tle(name, tle1, tle2))), true);
		p.tle1 = tle1;
		p.tle2 = tle2;
	}
}
