namespace Evrerel.Space
{
	/// <summary>
	/// Phobos and Deimos on the IAU rotation elements (Archinal et al.): each keeps its prime meridian towards
	/// Mars, so its mean longitude from the node of its equator on the Earth's equator is W + 180 degrees, and
	/// its orbit lies in that equator (pole and W at J2000).
	/// </summary>
	public static class MarsMoons
	{
		public static IBodyMath phobos = PrimaryPlanets.Moon(9376, 0.0151, 0, 35.06 + 180, 0, 0, 1128.8445850, 0, 0,
			317.68, 52.90, PrimaryPlanets.mars);
		public static IBodyMath deimos = PrimaryPlanets.Moon(23458, 0.0002, 0, 79.41 + 180, 0, 0, 285.1618970, 0, 0,
			316.65, 53.52, PrimaryPlanets.mars);
	}
}
