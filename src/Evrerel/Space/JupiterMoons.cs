namespace Evrerel.Space
{
	/// <summary>
	/// The Galilean moons, about Jupiter's equator (mean orbital elements).
	/// </summary>
	public static class JupiterMoons
	{
		public static IBodyMath io = Moon(421700, 0.0041, 0.050, 106.1, 1.769137786);
		public static IBodyMath europa = Moon(671034, 0.0094, 0.471, 175.7, 3.551181041);
		public static IBodyMath ganymede = Moon(1070412, 0.0013, 0.204, 120.6, 7.15455296);
		public static IBodyMath callisto = Moon(1882709, 0.0074, 0.205, 84.4, 16.6890184);

		static IBodyMath Moon(double a, double e, double i, double longitude, double period)
		{
			return PrimaryPlanets.Moon(a, e, i, longitude, period, 268.056595, 64.495303, PrimaryPlanets.jupiter);
		}
	}
}
