using System.Collections.Generic;
using Evrerel.Space;
using Zeptomoby.OrbitTools;

public static partial class TleOrbits
{
	/// <summary>
	/// Hands every satellite all its element sets, current and older, so each date uses the latest set
	/// before it.
	/// </summary>
	public static void LoadAllSatellites(List<Planet> planets)
	{
		List<Tle> sets = Read("TLE/history");
		sets.AddRange(Read("TLE/default"));
		foreach (Planet p in planets)
		{
			var math = p.Trajectory.ObjectMath as ArtificialSatelliteObjectMath;
			if (math == null)
				continue;
			math.AddTles(sets.FindAll(t => t.Name == p.name).ConvertAll(t => new Orbit(t)));
		}
	}

	public static void SetTLETrajectoryForSatellite(Planet p, string name, string tle1, string tle2)
	{
		p.Trajectory = new PlanetTrajectory(name, new ArtificialSatelliteObjectMath(new Orbit(new Tle(name, tle1, tle2))), true);
		p.tle1 = tle1;
		p.tle2 = tle2;
	}
}
