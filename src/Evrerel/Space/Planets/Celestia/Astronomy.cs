/*
 * Holds the J2000 Julian date used as the epoch by orbits and rotation models.
 */
namespace Evrerel.Space.Planets.Celestia
{
    public static class Astronomy
    {
        // 1 January 2000, 12:00 TT.
        public const double J2000 = 2451545.0;
    }
}
