namespace Evrerel.Space
{
	/// <summary>
	/// The Galilean moons on JPL's planetary satellite mean elements (epoch J2000, each on its Laplace plane,
	/// which lies close to Jupiter's equator), the periapses and nodes turning at the rates of Lieske's E5 theory.
	/// </summary>
	public static class JupiterMoons
	{
		public static IBodyMath io = Moon(421800, 0.004, 49.1, 330.9, 0.0, 0.0, 203.4889538, 3.347, 7.423, 268.05, 64.50);
		public static IBodyMath europa = Moon(671100, 0.009, 45.0, 345.4, 0.5, 184.0, 101.3747235, 12.337, 30.205, 268.08, 64.51);
		public static IBodyMath ganymede = Moon(1070400, 0.001, 198.3, 324.8, 0.2, 58.5, 50.3176081, 68.90, 137.33, 268.20, 64.57);
		public static IBodyMath callisto = Moon(1882700, 0.007, 43.8, 87.4, 0.3, 309.1, 21.5710715, 273.84, 560.23, 268.72, 64.83);

		static IBodyMath Moon(double a, double e, double periapsis, double meanAnomaly, double i, double node, double rate,
			double periapsisYears, double nodeYears, double ra, double dec)
		{
			return PrimaryPlanets.Moon(a, e, periapsis, meanAnomaly, i, node, rate, periapsisYears, nodeYears, ra, dec, PrimaryPlanets.jupiter);
		}
	}
}
