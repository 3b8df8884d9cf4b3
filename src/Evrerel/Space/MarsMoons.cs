namespace Evrerel.Space
{
	/// <summary>
	/// Phobos and Deimos, about Mars' equator (mean orbital elements).
	/// </summary>
	public static class MarsMoons
	{
		public static IBodyMath phobos = PrimaryPlanets.Moon(9376, 0.0151, 1.075, 92.5, 0.31891023, 317.269, 54.432, PrimaryPlanets.mars);
		public static IBodyMath deimos = PrimaryPlanets.Moon(23463.2, 0.00033, 1.788, 296.2, 1.26244, 317.269, 54.432, PrimaryPlanets.mars);
	}
}
