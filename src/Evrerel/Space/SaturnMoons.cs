namespace Evrerel.Space
{
	/// <summary>
	/// Saturn's major moons, about Saturn's equator (mean orbital elements).
	/// </summary>
	public static class SaturnMoons
	{
		public static IBodyMath mimas = Moon(185539, 0.0196, 1.574, 14, 0.942421959);
		public static IBodyMath enceladus = Moon(237948, 0.0047, 0.009, 199, 1.370218);
		public static IBodyMath tethys = Moon(294619, 0.0001, 1.091, 243, 1.887802);
		public static IBodyMath dione = Moon(377396, 0.0022, 0.028, 290, 2.736915);
		public static IBodyMath rhea = Moon(527108, 0.0012583, 0.345, 31, 4.518212);
		public static IBodyMath titan = Moon(1221870, 0.0288, 0.34854, 163, 15.945);
		public static IBodyMath hyperion = Moon(1500934, 0.1230061, 0.43, 86, 21.276609);
		public static IBodyMath iapetus = Moon(3560820, 0.0286125, 15.47, 357, 79.3215);

		static IBodyMath Moon(double a, double e, double i, double longitude, double period)
		{
			return PrimaryPlanets.Moon(a, e, i, longitude, period, 40.589, 83.537, PrimaryPlanets.saturn);
		}
	}
}
