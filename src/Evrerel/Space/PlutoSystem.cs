namespace Evrerel.Space
{
	/// <summary>
	/// Pluto and Charon about their barycentre (PrimaryPlanets.pluto), in Pluto's equator. Both keep the
	/// same face to each other; Charon holds 0.1086 of the pair's mass.
	/// </summary>
	public static class PlutoSystem
	{
		const double Separation = 19591;
		const double CharonMassFraction = 0.1086;
		const double Period = 6.3872304;

		public static IBodyMath pluto = PrimaryPlanets.Moon(Separation * CharonMassFraction, 0, 0, 180, Period, 132.993, -6.163, PrimaryPlanets.pluto);
		public static IBodyMath charon = PrimaryPlanets.Moon(Separation * (1 - CharonMassFraction), 0, 0, 0, Period, 132.993, -6.163, PrimaryPlanets.pluto);
	}
}
