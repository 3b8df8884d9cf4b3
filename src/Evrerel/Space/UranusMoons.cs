namespace Evrerel.Space
{
	/// <summary>
	/// Uranus' major moons on the mean longitudes and mean motions of the GUST86 theory (Laskar and Jacobson),
	/// carried to J2000, on near-circular orbits in Uranus' equator. They orbit the way Uranus spins, so their
	/// plane is taken about the spin's pole, opposite the IAU north pole (RA 257.311, Dec -15.175); GUST86
	/// counts the longitudes from the point of that equator at the pole's RA less 90 degrees. Miranda's orbit is
	/// tilted 4.338 degrees to it, its node on the leading inclination term of GUST86 (phase 5.702313 radians at
	/// JD 2444239.5, regressing 20.309 degrees a year) carried to J2000, counted from the same point.
	/// </summary>
	public static class UranusMoons
	{
		public static IBodyMath miranda = Moon(129900, 0.0013, 4.338, 148.960, 254.6906576, 280.511, 360 / 20.309);
		public static IBodyMath ariel = Moon(190900, 0.0012, 0.041, 23.403, 142.8356579);
		public static IBodyMath umbriel = Moon(266000, 0.0039, 0.128, 71.604, 86.8688879);
		public static IBodyMath titania = Moon(436300, 0.0011, 0.079, 101.898, 41.3514246);
		public static IBodyMath oberon = Moon(583500, 0.0014, 0.068, 172.876, 26.7394888);

		static IBodyMath Moon(double a, double e, double i, double longitude, double rate, double node = 0, double nodeYears = 0)
		{
			// The frame is turned 180 degrees from GUST86's origin; the perigee stays on the frame's zero whatever the node.
			return PrimaryPlanets.Moon(a, e, -node - 180, longitude + 180, i, node + 180, rate, 0, nodeYears, 77.311, 15.175, PrimaryPlanets.uranus);
		}
	}
}
