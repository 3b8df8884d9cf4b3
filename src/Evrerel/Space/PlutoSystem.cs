namespace Evrerel.Space
{
	/// <summary>
	/// Pluto and Charon about their barycentre (PrimaryPlanets.pluto), in Pluto's equator. Both keep the
	/// same face to each other; Charon holds 0.1086 of the pair's mass. Pluto's IAU prime meridian (pole
	/// RA 132.993, Dec -6.163, W = 302.695 + 56.3625225 d) is the mean sub-Charon meridian, so Charon's
	/// mean longitude from the node of that equator on the Earth's equator is W.
	/// </summary>
	public static class PlutoSystem
	{
		const double Separation = 19591;
		const double CharonMassFraction = 0.1086;
		const double Rate = 56.3625225;

		public static IBodyMath pluto = Moon(Separation * CharonMassFraction, 302.695 + 180);
		public static IBodyMath charon = Moon(Separation * (1 - CharonMassFraction), 302.695);

		static IBodyMath Moon(double a, double longitude)
		{
			return PrimaryPlanets.Moon(a, 0, 0, longitude, 0, 0, Rate, 0, 0, 132.993, -6.163, PrimaryPlanets.pluto);
		}
	}
}
