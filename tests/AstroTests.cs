/*
 * Checks the astronomy code against known values: distances of Earth, the Moon and two comets,
 * body orientations built as the scene builds them, satellite element sets and the dates they are
 * valid for, the Kepler solver, moon directions from an ephemeris, and the star list. ReadStars
 * changes Application.dataPath and clears PlanetLoader's private star cache through reflection.
 * The locale test changes CurrentCulture. Both put these back in finally blocks, so later tests
 * read the shipped list under the old culture.
 */
using System;
using System.Collections.Generic;
using Evrerel.Lib;
using Evrerel.Space;
using Evrerel.Space.Planets.Celestia;
using UnityEngine;
using Xunit;
using Zeptomoby.OrbitTools;

namespace Tests
{
	public class AstroTests
	{
		/// <summary>
		/// One astronomical unit in kilometres divided by 6400. Positions come in units of 6400 km
		/// (the satellite tests multiply by 6400 to get kilometres), so a magnitude divided by AU
		/// is a distance in AU.
		/// </summary>
		const double AU = 149597870.7 / 6400;

		// The orientation Tilt gets, as PlanetTrajectory.GetLocalRotation builds it.
		static Quaternion Orientation(IBodyMath body, double jd)
		{
			return Mathfx.Rh2LhAndConjugate((Quaternion)body.GetSpin(jd) * (Quaternion)body.GetEquatorOrientation(jd));
		}

		/// <summary>
		/// The failure message holds both vectors, formatted with one decimal by the stub's
		/// ToString, so differences under 0.05 do not show in it.
		/// </summary>
		static void Near(Vector3 expected, Vector3 actual, float tolerance)
		{
			Assert.True((expected - actual).magnitude < tolerance, expected + " vs " + actual);
		}

		[Fact]
		public void EarthIsNearestTheSunInJanuaryAndFarthestInJuly()
		{
			// The two Julian dates are 184 days apart; Assert.Equal with precision 3 rounds both
			// values to three decimals before comparing them.
			Assert.Equal(0.98330, PrimaryPlanets.earth.GetPosition(2461043.5).magnitude / AU, 3);
			Assert.Equal(1.01664, PrimaryPlanets.earth.GetPosition(2461227.5).magnitude / AU, 3);
		}

		[Fact]
		public void MoonStaysBetween56And64EarthRadiiFromEarth()
		{
			// Half-day steps over 30 days cover more than a lunar month, so the orbit's nearest
			// and farthest points are both sampled.
			for (double jd = 2461041.5; jd < 2461071.5; jd += 0.5)
			{
				double r = PrimaryPlanets.moon.GetPosition(jd).magnitude;
				Assert.InRange(r, 56, 64);
			}
		}

		[Fact]
		public void HalleyIsAtItsPerihelionDistanceOnItsPerihelionDate()
		{
			// Perihelion of 1986 February 9.
			Assert.Equal(0.586, Comets.Halley.GetPosition(2446470.5).magnitude / AU, 2);
		}

		[Fact]
		public void HalfARotationTurnsABody180DegreesAboutItsPole()
		{
			IBodyMath mars = PrimaryPlanets.mars;
			double jd = 2461041.5;
			// GetRotationPeriod is added to a Julian date, so it is in days; q1 is half a rotation
			// later.
			Quaternion q0 = Orientation(mars, jd), q1 = Orientation(mars, jd + mars.GetRotationPeriod() / 2);
			// The up axis, the pole, must stay put while forward, a direction in the equator, must
			// reverse: together these make a 180-degree turn about the pole.
			Near(q0 * Vector3.up, q1 * Vector3.up, 1e-4f);
			Near(-(q0 * Vector3.forward), q1 * Vector3.forward, 1e-4f);
		}

		[Fact]
		public void SatelliteKeepsItsOrbitalRadiusOverADayAndClampsOutsideItsDates()
		{
			Orbit iss = TleOrbits.GetDefaultOrbits()["sat25544"];
			var math = new ArtificialSatelliteObjectMath(iss);
			double epoch = iss.Epoch.Date;
			// Steps of 1/144 day (10 minutes) over the day after the epoch; each radius in
			// kilometres must lie 200 to 700 km above the 6400 km the units are based on.
			for (double jd = epoch; jd < epoch + 1; jd += 1.0 / 144)
				Assert.InRange(math.GetPosition(jd).magnitude * 6400, 6400 + 200, 6400 + 700);
			Assert.Equal(1 / 15.65876145, math.GetOrbitPeriod(), 6);
			// Past GetMaxValidDate, Validate refuses the date, but GetPosition still answers by
			// clamping to the last valid date, so 100 days later gives the same position.
			Assert.False(math.Validate(math.GetMaxValidDate() + 1));
			Assert.Equal(math.GetPosition(math.GetMaxValidDate()), math.GetPosition(math.GetMaxValidDate() + 100));
		}

		[Fact]
		public void ThePlanetTrajectoryTrailClosesAfterOnePeriod()
		{
			var trajectory = new PlanetTrajectory("mars", PrimaryPlanets.mars, true);
			double period = trajectory.OrbitPeriod;
			// start is rounded down to a multiple of a 256th of the period, the step the loop
			// uses. For example, a 512-day period gives 2-day steps, and 2461041.5 becomes
			// 2461040.
			double start = Math.Floor(2461041.5 / (period / 256)) * (period / 256);
			Vector3 first = trajectory.GetSplinedPosition(start);
			// Each of the 255 points inside the period must be over 100 units from the first, so
			// the trail does not close early, while the point one full period on must be back
			// within 0.5.
			for (int k = 1; k < 256; k++)
				Assert.True((trajectory.GetSplinedPosition(start + k * period / 256) - first).magnitude > 100);
			Near(first, trajectory.GetSplinedPosition(start + period), 0.5f);
		}

		[Fact]
		public void KeplerSolverConvergesUpToNearlyParabolicOrbits()
		{
			foreach (double e in new[] { 0.0, 0.5, 0.99, 0.995 })
				for (double m = -Math.PI; m <= Math.PI; m += 0.05)
				{
					// For each eccentricity, including 0.995 close to a parabola, the solved
					// eccentric anomaly must satisfy M = E - e sin E to nine decimals for M from
					// -π to π in 0.05 steps.
					double ea = EllipticalOrbit.SolveKepler(m, e);
					Assert.Equal(m, ea - e * Math.Sin(ea), 9);
				}
			// Hale-Bopp: perihelion 0.914 AU, aphelion q(1+e)/(1-e) at half a period.
			double q = 0.914142, ecc = 0.995068;
			Assert.Equal(q, Comets.HaleBopp.GetPosition(2450538.5).magnitude / AU, 2);
			// Half of the 921671.85-day period after perihelion puts the comet at aphelion:
			// 0.914142 × 1.995068 / 0.004932 is about 369.8 AU, and precision 0 compares both
			// values rounded to 370.
			Assert.Equal(q * (1 + ecc) / (1 - ecc), Comets.HaleBopp.GetPosition(2450538.5 + 921671.85 / 2).magnitude / AU, 0);
		}

		[Fact]
		public void ValidDatesFollowTheDefaultRangeAndTheElementSets()
		{
			IBodyMath halley = Comets.Halley;
			// Both ends of the default range are valid, inclusive, and a day outside either end is
			// not.
			Assert.True(halley.Validate(halley.GetMinValidDate()) && halley.Validate(halley.GetMaxValidDate()));
			Assert.False(halley.Validate(halley.GetMinValidDate() - 1) || halley.Validate(halley.GetMaxValidDate() + 1));

			var orbits = TleOrbits.GetDefaultOrbits();
			var math = new ArtificialSatelliteObjectMath(orbits["sat20580"]);
			double max = math.GetMaxValidDate();
			// With one element set, the valid range starts 365 days before its epoch.
			Assert.Equal(orbits["sat20580"].Epoch.Date - 365, math.GetMinValidDate(), 6);
			var older = new Orbit(new Tle("sat20580",
				"1 20580U 90037B   25349.51000000  .00001103  00000-0  49153-4 0  9028",
				"2 20580  28.4705 225.5000 0002301 233.0333  66.5000 15.27934970134743"));
			// After the sets are added, the range starts at the older set's epoch itself, not 365
			// days before it, while its end stays where it was.
			math.AddTles(new List<Orbit> { older, orbits["sat20580"] });
			Assert.Equal(older.Epoch.Date, math.GetMinValidDate(), 6);
			Assert.Equal(max, math.GetMaxValidDate());
			Assert.False(math.Validate(older.Epoch.Date - 1));
			// Before the range, positions clamp to its start: 30 days earlier gives the position
			// at the older epoch.
			Assert.Equal(math.GetPosition(older.Epoch.Date), math.GetPosition(older.Epoch.Date - 30));
		}

		[Fact]
		public void AnEmptyListOfElementSetsLeavesTheSatelliteOnItsOwnSet()
		{
			Orbit hst = TleOrbits.GetDefaultOrbits()["sat20580"];
			var math = new ArtificialSatelliteObjectMath(hst);
			Vector3D before = math.GetPosition(hst.Epoch.Date + 0.1);
			math.AddTles(new List<Orbit>());
			// An empty list changes neither the position nor the 365-day start of the range.
			Assert.Equal(before, math.GetPosition(hst.Epoch.Date + 0.1));
			Assert.Equal(hst.Epoch.Date - 365, math.GetMinValidDate(), 6);
		}

		// Scene direction of a point on the celestial equator at right ascension ra (degrees).
		static Vector3 Equatorial(float ra, float eps)
		{
			ra *= Mathf.Deg2Rad;
			// ra is in degrees but eps is in radians. x is -cos ra, and the y-z part is tilted by
			// eps: ra 0 gives (-1, 0, 0) and ra 90 gives (0, -sin eps, -cos eps).
			return new Vector3(-Mathf.Cos(ra), -Mathf.Sin(eps) * Mathf.Sin(ra), -Mathf.Cos(eps) * Mathf.Sin(ra));
		}

		[Fact]
		public void SpinsFollowTheirPolesAndEarthsMeridianFollowsSiderealTime()
		{
			// Earth at J2000: pole on the celestial pole, meridian 0 (the surface's +x) towards right ascension 280.15 degrees.
			float eps = 23.4392911f * Mathf.Deg2Rad;
			Quaternion earth = Orientation(PrimaryPlanets.earth, 2451545.0);
			// The expected pole is perpendicular to every direction Equatorial gives for the same
			// eps, so it is the pole of that equator.
			Near(new Vector3(0, Mathf.Cos(eps), -Mathf.Sin(eps)), earth * Vector3.up, 1e-3f);
			Near(Equatorial(280.147f, eps), earth * Vector3.right, 5e-3f);
			// A quarter day later it has turned east by 90.25 degrees.
			Near(Equatorial(280.147f + 90.246f, eps), Orientation(PrimaryPlanets.earth, 2451545.25) * Vector3.right, 5e-3f);

			// Eros' pole (Dwarfs data): ecliptic longitude 17.2, latitude 11.3 degrees.
			float lon = 17.23f * Mathf.Deg2Rad, lat = 11.3f * Mathf.Deg2Rad;
			// Ecliptic longitude and latitude become scene axes with y towards ecliptic north,
			// longitude 0 along -x and 90 along -z, as Equatorial gives with eps zero.
			Vector3 pole = new Vector3(-Mathf.Cos(lat) * Mathf.Cos(lon), Mathf.Sin(lat), -Mathf.Cos(lat) * Mathf.Sin(lon));
			Near(pole, Orientation(Dwarfs.Eros, 2451545.0) * Vector3.up, 1e-2f);
		}

		// Longitude (east towards +z) and latitude, in degrees, of a scene direction in a body's surface frame.
		static Vector2 SurfaceLonLat(IBodyMath body, double jd, Vector3D direction)
		{
			// The inverse orientation takes a scene direction into the body's surface frame.
			// There, (0, 0, 1) gives longitude 90 and latitude 0, and (0, 1, 0) gives latitude 90.
			Vector3 v = Quaternion.Inverse(Orientation(body, jd)) * ((Vector3)direction).normalized;
			return new Vector2(Mathf.Atan2(v.z, v.x) * Mathf.Rad2Deg, Mathf.Asin(v.y) * Mathf.Rad2Deg);
		}

		[Fact]
		public void TheSunStandsOverItsTrueLongitudeAndTheMoonShowsEarthItsNearSide()
		{
			// 2026 December 13, 12h UT: the Sun overhead at longitude -1.46, latitude -23.17 (PyEphem).
			double jd = 2461388.0;
			// The Sun's direction from Earth is minus Earth's position. The ranges allow a degree
			// of longitude and half a degree of latitude around the values in the comment.
			Vector2 sun = SurfaceLonLat(PrimaryPlanets.earth, jd, -PrimaryPlanets.earth.GetPosition(jd));
			Assert.InRange(sun.x, -2.46f, -0.46f);
			Assert.InRange(sun.y, -23.67f, -22.67f);
			// Minus the Moon's position points from the Moon to Earth; the near side faces Earth
			// when this direction is within 8 degrees of surface longitude 0.
			Vector2 earth = SurfaceLonLat(PrimaryPlanets.moon, jd, -PrimaryPlanets.moon.GetPosition(jd));
			Assert.InRange(earth.x, -8, 8);
		}

		[Fact]
		public void MoonsStandWhereAnEphemerisPutsThem()
		{
			// Io's and Titan's directions from their planet on 2026 December 13, 12h UT, in scene axes (PyEphem,
			// light time removed).
			double jd = 2461388.0;
			// Vector3.Angle compares directions only, so the positions' units and distances do not
			// matter.
			Assert.InRange(Vector3.Angle(new Vector3(-0.1741f, -0.0323f, 0.9842f), (Vector3)JupiterMoons.io.GetPosition(jd)), 0, 5);
			Assert.InRange(Vector3.Angle(new Vector3(0.4884f, 0.4368f, 0.7554f), (Vector3)SaturnMoons.titan.GetPosition(jd)), 0, 5);
			// Umbriel's, closer: its perigee turned round puts it a degree off.
			Assert.InRange(Vector3.Angle(new Vector3(0.4566f, -0.8894f, 0.0234f), (Vector3)UranusMoons.umbriel.GetPosition(jd)), 0, 0.8f);
			// Triton's on that date and on 2010 June 1, 0h UT, from JPL's mean elements (node turning forwards).
			Assert.InRange(Vector3.Angle(new Vector3(0.8459f, 0.4505f, 0.2855f), (Vector3)NeptuneMoons.triton.GetPosition(jd)), 0, 5);
			// Matching at two dates far apart checks how Triton's orbit turns between them, not
			// only where it stands on one date.
			Assert.InRange(Vector3.Angle(new Vector3(-0.4628f, 0.3984f, -0.7919f), (Vector3)NeptuneMoons.triton.GetPosition(2455348.5)), 0, 5);
		}

		// The star list read afresh from the StarNames.txt under dataPath (null: the shipped one).
		static List<StarInfo> ReadStars(string dataPath)
		{
			// PlanetLoader keeps the star list in the private static field _starInfos. Setting it
			// to null (the first null is the static target) makes StarInfos read the file again,
			// which the test relies on.
			var cache = typeof(PlanetLoader).GetField("_starInfos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			string shipped = Application.dataPath;
			try
			{
				Application.dataPath = dataPath ?? shipped;
				cache.SetValue(null, null);
				// The list is read here, before the finally block restores the shipped dataPath
				// and clears the cache again, so no later reader keeps a list from the test's
				// folder.
				return PlanetLoader.StarInfos;
			}
			finally
			{
				Application.dataPath = shipped;
				cache.SetValue(null, null);
			}
		}

		[Fact]
		public void TheStarListHasOneStarForEachNameAndCoordinateLinePair()
		{
			string dataPath = System.IO.Path.Combine(Application.persistentDataPath, "StarList");
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dataPath, "StreamingAssets"));
			// The file starts with two lines holding 2, then a name line and a coordinate line per
			// star: three positions, then a radius.
			System.IO.File.WriteAllText(System.IO.Path.Combine(dataPath, "StreamingAssets", "StarNames.txt"),
				"2\n2\nSun\n0 0 0 1\nSirius\n0.4943 -0.7585 -2.4767 1.71\n");
			var stars = ReadStars(dataPath);
			// The names come out as "star" plus an index, not as the file's name lines.
			Assert.Equal(new[] { "star0", "star1" }, stars.ConvertAll(s => s.Name));
			Assert.Equal(1.71f, stars[1].Radius);
		}

		// A device whose language writes numbers with a decimal comma reads the same stars.
		[Fact]
		public void TheStarListReadsTheSameUnderADecimalCommaLocale()
		{
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			// The expected list is read under the current culture, before the switch.
			var expected = ReadStars(null);
			try
			{
				// de-DE reads a dot as a group separator, so culture-dependent parsing would
				// misread the file's numbers; the finally block restores the old culture for later
				// tests.
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				var stars = ReadStars(null);
				Assert.Equal(1.71f, stars[1].Radius);
				Assert.Equal(expected.Count, stars.Count);
				for (int i = 0; i < stars.Count; i++)
				{
					Assert.Equal(expected[i].Radius, stars[i].Radius);
					Assert.Equal(expected[i].Position, stars[i].Position);
				}
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void HubbleFollowsSgp4AWeekAfterItsElementSet()
		{
			// SGP4 (WGS-72) on the shipped set, 7.7 days after its epoch, in scene axes and units.
			Orbit hst = TleOrbits.GetDefaultOrbits()["sat20580"];
			Vector3D p = new ArtificialSatelliteObjectMath(hst).GetPosition(hst.Epoch.Date + 7.7);
			// Scaled by 6400, the distance to the SGP4 reference is in kilometres and must be at
			// most 100 km.
			Assert.InRange(Vector3D.Distance(new Vector3D(0.935724, -0.424211, 0.303891), p) * 6400, 0, 100);
		}
	}
}
