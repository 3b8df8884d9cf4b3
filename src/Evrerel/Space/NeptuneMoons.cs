using Evrerel.Space.Planets.Celestia;

namespace Evrerel.Space
{
	/// <summary>
	/// Neptune's moons. Triton (retrograde) on JPL's planetary satellite mean elements (epoch J2000, on its
	/// Laplace plane, its node regressing in 688 years) and Nereid on its eccentric orbit referred to the
	/// ecliptic, from the same tables. Larissa and Proteus keep a circular orbit in Neptune's equator.
	/// </summary>
	public static class NeptuneMoons
	{
		public static IBodyMath triton = PrimaryPlanets.Moon(354759, 0.0000, 66.142, 352.257, 156.865, 177.608, 61.2572637, 0, 688.0,
			299.456, 43.414, PrimaryPlanets.neptune);
		public static IBodyMath larissa = PrimaryPlanets.Moon(73548, 0.001393, 0, 110, 0.251, 0, 360 / 0.55465332, 0, 0, 299.36, 43.46, PrimaryPlanets.neptune);
		public static IBodyMath proteus = PrimaryPlanets.Moon(117646, 0.00053, 0, 70, 0.524, 0, 360 / 1.12231477, 0, 0, 299.36, 43.46, PrimaryPlanets.neptune);
		public static IBodyMath nereid = new BodyMath(
			new EllipticalOrbit(5513818 * (1 - 0.7507), 0.7507, 7.090, 335.570, 281.117, 318.985, 360.13619, Astronomy.J2000),
			PrimaryPlanets.Iau(299.36, 43.46, 0, 360.0 / 0.48), BodyMath.EclipticFrame, PrimaryPlanets.neptune);
	}
}
