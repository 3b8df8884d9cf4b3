using Evrerel.Space.Planets.Celestia;

namespace Evrerel.Space
{
	/// <summary>
	/// Triton, Larissa and Proteus about Neptune's equator (Triton retrograde), and Nereid on its
	/// eccentric orbit referred to the ecliptic (mean orbital elements).
	/// </summary>
	public static class NeptuneMoons
	{
		public static IBodyMath triton = PrimaryPlanets.Moon(354759, 0.000016, 156.865, 264, 5.876854, 299.36, 43.46, PrimaryPlanets.neptune,
			PrimaryPlanets.Iau(299.36, 41.17, 296.53, -61.2572637));
		public static IBodyMath larissa = PrimaryPlanets.Moon(73548, 0.001393, 0.251, 110, 0.55465332, 299.36, 43.46, PrimaryPlanets.neptune);
		public static IBodyMath proteus = PrimaryPlanets.Moon(117646, 0.00053, 0.524, 70, 1.12231477, 299.36, 43.46, PrimaryPlanets.neptune);
		public static IBodyMath nereid = new BodyMath(
			new EllipticalOrbit(5513818 * (1 - 0.7507), 0.7507, 7.090, 335.570, 281.117, 318.985, 360.13619, Astronomy.J2000),
			PrimaryPlanets.Iau(299.36, 43.46, 0, 360.0 / 0.48), BodyMath.EclipticFrame, PrimaryPlanets.neptune);
	}
}
