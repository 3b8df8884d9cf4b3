using System;
using Evrerel.Lib;
using Evrerel.Space.Planets.Celestia;

namespace Evrerel.Space
{
	/// <summary>
	/// Saturn's major moons on JPL's planetary satellite mean elements (epoch J2000, each on its Laplace
	/// plane: Saturn's equator for the inner moons, tilted towards Saturn's orbit for Titan, Hyperion and
	/// Iapetus). Mimas' mean longitude also swings about its mean through its resonance with Tethys.
	/// </summary>
	public static class SaturnMoons
	{
		public static IBodyMath mimas = new Librating((BodyMath)Moon(185539, 0.0196, 332.499, 14.848, 1.574, 173.027, 381.994497, 0.493, 0.986,
			40.590, 83.538));
		public static IBodyMath enceladus = Moon(238042, 0.0000, 0.076, 199.686, 0.003, 342.507, 262.7318996, 0, 0, 40.590, 83.538);
		public static IBodyMath tethys = Moon(294672, 0.0001, 45.202, 243.367, 1.091, 259.842, 190.6979085, 0, 4.991, 40.590, 83.538);
		public static IBodyMath dione = Moon(377415, 0.0022, 284.315, 322.232, 0.028, 290.415, 131.5349316, 0, 0, 40.590, 83.538);
		public static IBodyMath rhea = Moon(527068, 0.0002, 241.619, 179.781, 0.333, 351.042, 79.6900472, 0, 35.8, 40.599, 83.533);
		public static IBodyMath titan = Moon(1221865, 0.0288, 180.532, 163.310, 0.306, 28.060, 22.5769768, 0, 703.1, 36.413, 83.943);
		public static IBodyMath hyperion = Moon(1500933, 0.0232, 303.178, 86.342, 0.615, 263.847, 16.9199514, 0, 0, 36.468, 83.448);
		public static IBodyMath iapetus = Moon(3560854, 0.0293, 271.606, 201.789, 8.298, 81.105, 4.5379572, 0, 3225.8, 288.818, 78.716);

		static IBodyMath Moon(double a, double e, double periapsis, double meanAnomaly, double i, double node, double rate,
			double periapsisYears, double nodeYears, double ra, double dec)
		{
			return PrimaryPlanets.Moon(a, e, periapsis, meanAnomaly, i, node, rate, periapsisYears, nodeYears, ra, dec, PrimaryPlanets.saturn);
		}

		/// <summary>
		/// Mimas moved along its orbit by its libration, the terms of its longitude in Meeus' Astronomical
		/// Algorithms (ch. 46): -43.57 sin W0 - 0.720 sin 3W0 - 0.02144 sin 5W0 degrees, W0 = 5.095 degrees a year
		/// since 1866.39.
		/// </summary>
		class Librating : BodyMath
		{
			public Librating(BodyMath mean)
				: base(mean)
			{
			}

			public override Vector3D GetPosition(double jd)
			{
				double year = 1950.0 + (jd - 2433282.423) / 365.25;
				double w0 = 5.095 * (year - 1866.39) * Math.PI / 180;
				return base.GetPosition(jd - (43.57 * Math.Sin(w0) + 0.720 * Math.Sin(3 * w0) + 0.02144 * Math.Sin(5 * w0)) / 381.994497);
			}
		}
	}
}
