using Evrerel.Space.Planets.Celestia;

namespace Evrerel.Space
{
	/// <summary>
	/// Neptune's moons. Triton (retrograde) on JPL's planetary satellite mean elements (epoch J2000, on its
	/// Laplace plane, its node turning once in 688 years, forwards as the orbit is retrograde), which keep it
	/// on Triton's IAU pole and prime meridian (the mean sub-Neptune point); its spin follows its orbit. Nereid
	/// on its eccentric orbit referred to the ecliptic, from the same tables. Larissa and Proteus on the IAU rotation elements (Archinal et al.): each
	/// keeps its prime meridian towards Neptune, so its mean longitude from the node of its equator on the
	/// Earth's equator is W + 180 degrees, and its orbit lies in that equator (pole and W at J2000).
	/// </summary>
	public static class NeptuneMoons
	{
		public static IBodyMath triton = PrimaryPlanets.Moon(354759, 0.0000, 66.142, 352.257, 156.865, 177.608, 61.2572637, 0, -688.0,
			299.456, 43.414, PrimaryPlanets.neptune);
		public static IBodyMath larissa = PrimaryPlanets.Moon(73548, 0.001393, 0, 179.41 + 180, 0, 0, 649.0534470, 0, 0,
			299.33, 42.94, PrimaryPlanets.neptune);
		public static IBodyMath proteus = PrimaryPlanets.Moon(117646, 0.00053, 0, 93.38 + 180, 0, 0, 320.7654228, 0, 0,
			299.24, 42.40, PrimaryPlanets.neptune);
		public static IBodyMath nereid = new BodyMath(
			new EllipticalOrbit(5513818 * (1 - 0.7507), 0.7507, 7.090, 335.570, 281.117, 318.985, 360.13619, Astronomy.J2000),
			PrimaryPlanets.Iau(299.36, 43.46, 0, 360.0 / 0.48), BodyMath.EclipticFrame, PrimaryPlanets.neptune);
	}
}
