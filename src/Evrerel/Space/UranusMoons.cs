namespace Evrerel.Space
{
	/// <summary>
	/// Uranus' major moons (mean orbital elements). They orbit in Uranus' equator the way Uranus spins,
	/// so their plane is taken about the spin's pole, opposite the IAU north pole (RA 257.311, Dec -15.175).
	/// </summary>
	public static class UranusMoons
	{
		public static IBodyMath miranda = Moon(129390, 0.0013, 4.338, 72, 1.413479);
		public static IBodyMath ariel = Moon(191020, 0.0012, 0.260, 220, 2.520379);
		public static IBodyMath umbriel = Moon(266000, 0.0039, 0.128, 5, 4.144177);
		public static IBodyMath titania = Moon(435910, 0.0011, 0.340, 28, 8.705872);
		public static IBodyMath oberon = Moon(583520, 0.0014, 0.058, 110, 13.463239);

		static IBodyMath Moon(double a, double e, double i, double longitude, double period)
		{
			return PrimaryPlanets.Moon(a, e, i, longitude, period, 77.311, 15.175, PrimaryPlanets.uranus);
		}
	}
}
