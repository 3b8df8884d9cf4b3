using System;
using Evrerel.Lib;
using Evrerel.Space.Planets.Celestia;
using Evrerel.Space.Planets.Celestia.Rotation;

namespace Evrerel.Space
{
	/// <summary>
	/// The sun, the planets and the Moon. Planets are heliocentric on the mean J2000 elements of the
	/// planets (Standish, JPL), Pluto is the Pluto-Charon barycentre and Earth is the geocentre. Spins
	/// follow the IAU poles and prime meridians.
	/// </summary>
	public static class PrimaryPlanets
	{
		public static IBodyMath sun, mercury, venus, earth, moon, mars, jupiter, saturn, uranus, neptune, pluto;

		const double Deg = Math.PI / 180.0;
		const double AU = 1.495978707e8;
		const double Obliquity = 23.4392911 * Deg;
		// Moon's mass over the Earth-Moon system's mass.
		const double MoonMassFraction = 1.0 / 82.30057;

		static PrimaryPlanets()
		{
			sun = new BodyMath(null, Iau(286.13, 63.87, 84.176, 14.1844), BodyMath.EclipticFrame, null);
			mercury = Planet(0.38709927, 0.20563593, 7.00497902, 252.25032350, 77.45779628, 48.33076593, 149472.67411175,
				Iau(281.0103, 61.4155, 329.5988, 6.1385108));
			venus = Planet(0.72333566, 0.00677672, 3.39467605, 181.97909950, 131.60246718, 76.67984255, 58517.81538729,
				Iau(272.76, 67.16, 160.20, -1.4813688));
			earth = new Geocentre(Orbit(1.00000261, 0.01671123, -0.00001531, 100.46457166, 102.93768193, 0.0, 35999.37244981),
				Iau(0, 90, 190.147, 360.9856235));
			moon = new LunarOrbit(
				new EllipticalOrbit(384400 * (1 - 0.0549), 0.0549, 5.145, 125.0445, 318.3087, 134.9633, 27.55455, Astronomy.J2000,
					-0.05299201, 0.1643573),
				new LunarRotation());
			mars = Planet(1.52371034, 0.09339410, 1.84969142, -4.55343205, -23.94362959, 49.55953891, 19140.30268499,
				Iau(317.68143, 52.88650, 176.630, 350.89198226));
			jupiter = Planet(5.20288700, 0.04838624, 1.30439695, 34.39644051, 14.72847983, 100.47390909, 3034.74612775,
				Iau(268.056595, 64.495303, 284.95, 870.536));
			saturn = Planet(9.53667594, 0.05386179, 2.48599187, 49.95424423, 92.59887831, 113.66242448, 1222.49362201,
				Iau(40.589, 83.537, 38.90, 810.7939024));
			uranus = Planet(19.18916464, 0.04725744, 0.77263783, 313.23810451, 170.95427630, 74.01692503, 428.48202785,
				Iau(257.311, -15.175, 203.81, -501.1600928));
			neptune = Planet(30.06992276, 0.00859048, 1.77004347, -55.12002969, 44.96476227, 131.78422574, 218.45945325,
				Iau(299.36, 43.46, 249.978, 541.1397757));
			pluto = Planet(39.48211675, 0.24882730, 17.14001206, 238.92903833, 224.06891629, 110.30393684, 145.20780515,
				Iau(132.993, -6.163, 302.695, 56.3625225));
		}

		// Elements at J2000: a (AU), e, i, mean longitude, longitude of perihelion, node (degrees), and the
		// mean longitude's rate in degrees per Julian century, which gives the period.
		static EllipticalOrbit Orbit(double a, double e, double i, double meanLongitude, double perihelion, double node, double rate)
		{
			return new EllipticalOrbit(a * AU * (1 - e), e, i, node, perihelion - node, meanLongitude - perihelion,
				360.0 * 36525.0 / rate, Astronomy.J2000);
		}

		static IBodyMath Planet(double a, double e, double i, double meanLongitude, double perihelion, double node, double rate,
			UniformRotationModel rotation)
		{
			return new BodyMath(Orbit(a, e, i, meanLongitude, perihelion, node, rate), rotation, BodyMath.EclipticFrame, sun);
		}

		static Vector3D EclipticDirection(double ra, double dec)
		{
			ra *= Deg;
			dec *= Deg;
			double x = Math.Cos(dec) * Math.Cos(ra), y = Math.Cos(dec) * Math.Sin(ra), z = Math.Sin(dec);
			return new Vector3D(x, Math.Cos(Obliquity) * y + Math.Sin(Obliquity) * z, -Math.Sin(Obliquity) * y + Math.Cos(Obliquity) * z);
		}

		// Inclination and ascending node (degrees, on the J2000 ecliptic) of the equator whose north pole
		// has the given J2000 right ascension and declination.
		static void Pole(double ra, double dec, out double inclination, out double node)
		{
			Vector3D p = EclipticDirection(ra, dec);
			inclination = 90 - Math.Asin(p.z) / Deg;
			node = Math.Atan2(p.y, p.x) / Deg + 90;
		}

		/// <summary>
		/// Rotation model from the IAU pole (ra, dec), prime meridian w0 at J2000 and rate (degrees per day,
		/// negative for retrograde spin). IAU counts the meridian from the node of the equator on the Earth's
		/// equator; the model counts it from the node on the ecliptic, so the angle between the nodes is added.
		/// </summary>
		internal static UniformRotationModel Iau(double ra, double dec, double w0, double rate)
		{
			double inclination, node, shift;
			Equator(ra, dec, out inclination, out node, out shift);
			return new UniformRotationModel(360.0 / rate, w0 + shift, Astronomy.J2000, inclination, node);
		}

		// The equator's inclination and node as Pole gives them, and the angle (degrees) from that node to the
		// equator's node on the Earth's equator, where IAU counts the meridian from.
		static void Equator(double ra, double dec, out double inclination, out double node, out double shift)
		{
			Pole(ra, dec, out inclination, out node);
			Vector3D pole = EclipticDirection(ra, dec);
			Vector3D eclipticNode = new Vector3D(Math.Cos(node * Deg), Math.Sin(node * Deg), 0);
			Vector3D equatorNode = EclipticDirection(ra + 90, 0);
			shift = Math.Atan2(Vector3D.Dot(Vector3D.Cross(eclipticNode, equatorNode), pole), Vector3D.Dot(eclipticNode, equatorNode)) / Deg;
		}

		/// <summary>
		/// Moon on mean elements referred to the Laplace plane whose pole is (ra, dec), angles counted from that
		/// plane's ascending node on the J2000 Earth equator, at epoch J2000 (the convention of JPL's planetary
		/// satellite mean elements): a (km), e, argument of periapsis, mean anomaly, inclination, node (degrees),
		/// the mean longitude's rate (degrees a day), and the periods (years) of the argument of periapsis'
		/// advance and of the node's regression (0 where none is given; negative for a node that advances). Unless a rotation is given it turns once per orbit about
		/// its orbit's pole with its meridian 0 towards the planet.
		/// </summary>
		internal static BodyMath Moon(double a, double e, double periapsis, double meanAnomaly, double inclination, double node,
			double rate, double periapsisYears, double nodeYears, double ra, double dec, IBodyMath center,
			UniformRotationModel rotation = null)
		{
			double periapsisRate = periapsisYears == 0 ? 0 : 360.0 / (periapsisYears * 365.25);
			double nodeRate = nodeYears == 0 ? 0 : -360.0 / (nodeYears * 365.25);
			// The mean longitude runs at rate: node plus argument of latitude on a prograde orbit, node less it on
			// a retrograde one.
			double sense = inclination > 90 ? -1 : 1;
			var orbit = new EllipticalOrbit(a * (1 - e), e, inclination, node, periapsis, meanAnomaly,
				360.0 / (rate - sense * nodeRate - periapsisRate), Astronomy.J2000, nodeRate, periapsisRate);
			QuaternionD frame = QuaternionD.AngleAxis(-Obliquity, Vector3D.right) * QuaternionD.AngleAxis((ra + 90) * Deg, Vector3D.forward)
				* QuaternionD.AngleAxis((90 - dec) * Deg, Vector3D.right);
			if (rotation == null)
			{
				// The moon's rate about its orbit's pole, the node's motion projected on it.
				double spin = rate - nodeRate * (sense - Math.Cos(inclination * Deg));
				rotation = new OrbitRotation(360.0 / spin, new EllipticalOrbit(a, 0, inclination, node, periapsis, meanAnomaly,
					orbit.Period, Astronomy.J2000, nodeRate, periapsisRate), frame);
			}
			return new BodyMath(orbit, rotation, frame, center);
		}

		/// <summary>
		/// A spin whose equator and prime meridian are worked out at each date.
		/// </summary>
		abstract class DatedRotation : UniformRotationModel
		{
			protected DatedRotation(double period)
				: base(period, 0, Astronomy.J2000, 0, 0)
			{
			}

			// Inclination and node (degrees, on the ecliptic) of the equator at the date, and the prime
			// meridian's angle along it from that node.
			protected abstract void Equator(double jd, out double inclination, out double node, out double meridian);

			public override QuaternionD GetEquatorOrientation(double jd)
			{
				double inclination, node, meridian;
				Equator(jd, out inclination, out node, out meridian);
				return QuaternionD.AngleAxis(-inclination * Deg, Vector3D.right) * QuaternionD.AngleAxis(-node * Deg, Vector3D.up);
			}

			public override QuaternionD GetSpin(double jd)
			{
				double inclination, node, meridian;
				Equator(jd, out inclination, out node, out meridian);
				return QuaternionD.AngleAxis(-Math.PI - meridian * Deg, Vector3D.up);
			}
		}

		/// <summary>
		/// A moon's spin about the angular momentum of its orbit at the date, its prime meridian towards the
		/// planet; both follow the orbit's mean (circular) motion, so the spin turns with the orbit's node.
		/// </summary>
		class OrbitRotation : DatedRotation
		{
			EllipticalOrbit _mean;
			QuaternionD _frame;

			public OrbitRotation(double period, EllipticalOrbit mean, QuaternionD frame)
				: base(period)
			{
				_mean = mean;
				_frame = frame;
			}

			// The equator about the orbit's pole; the meridian faces the planet, opposite the moon's longitude.
			protected override void Equator(double jd, out double inclination, out double node, out double meridian)
			{
				Vector3D p = _frame * _mean.PositionAtTime(jd);
				Vector3D pole = Vector3D.Cross(p, _frame * _mean.PositionAtTime(jd + _mean.Period / 360)).normalized;
				inclination = Math.Acos(pole.z) / Deg;
				node = Math.Atan2(pole.y, pole.x) / Deg + 90;
				Vector3D x = new Vector3D(Math.Cos(node * Deg), Math.Sin(node * Deg), 0);
				meridian = Math.Atan2(Vector3D.Dot(p, Vector3D.Cross(pole, x)), Vector3D.Dot(p, x)) / Deg + 180;
			}
		}

		/// <summary>
		/// The Moon's IAU rotation model (Archinal et al.) with its periodic terms in E1 (the node of the Moon's
		/// orbit), E2 and E3, which tilt the pole about 1.5 degrees from the constant terms' place.
		/// </summary>
		class LunarRotation : DatedRotation
		{
			public LunarRotation()
				: base(360.0 / 13.17635815)
			{
			}

			protected override void Equator(double jd, out double inclination, out double node, out double meridian)
			{
				double d = jd - Astronomy.J2000, t = d / 36525;
				double e1 = (125.045 - 0.0529921 * d) * Deg, e2 = (250.089 - 0.1059842 * d) * Deg, e3 = (260.008 + 13.0120009 * d) * Deg;
				double ra = 269.9949 + 0.0031 * t - 3.8787 * Math.Sin(e1) - 0.1204 * Math.Sin(e2) + 0.0700 * Math.Sin(e3);
				double dec = 66.5392 + 0.0130 * t + 1.5419 * Math.Cos(e1) + 0.0239 * Math.Cos(e2) - 0.0278 * Math.Cos(e3);
				double w = 38.3213 + 13.17635815 * d + 3.5610 * Math.Sin(e1) + 0.1208 * Math.Sin(e2) - 0.0642 * Math.Sin(e3);
				double shift;
				PrimaryPlanets.Equator(ra, dec, out inclination, out node, out shift);
				meridian = w + shift;
			}
		}

		/// <summary>
		/// The Moon on its mean orbit, moved along the ecliptic by the largest periodic terms of its longitude
		/// that a Kepler orbit leaves out (Meeus, Astronomical Algorithms, ch. 47): the evection, the variation,
		/// the annual equation and the next five.
		/// </summary>
		class LunarOrbit : BodyMath
		{
			public LunarOrbit(EllipticalOrbit orbit, UniformRotationModel rotation)
				: base(orbit, rotation, BodyMath.EclipticFrame, earth)
			{
			}

			public override Vector3D GetPosition(double jd)
			{
				double t = (jd - Astronomy.J2000) / 36525;
				double elongation = (297.8501921 + 445267.1114034 * t) * Deg, sun = (357.5291092 + 35999.0502909 * t) * Deg;
				double anomaly = (134.9633964 + 477198.8675055 * t) * Deg;
				double shift = (1.274027 * Math.Sin(2 * elongation - anomaly) + 0.658314 * Math.Sin(2 * elongation)
					- 0.185116 * Math.Sin(sun) + 0.058793 * Math.Sin(2 * elongation - 2 * anomaly)
					+ 0.057066 * Math.Sin(2 * elongation - sun - anomaly) + 0.053322 * Math.Sin(2 * elongation + anomaly)
					+ 0.045758 * Math.Sin(2 * elongation - sun) - 0.040923 * Math.Sin(sun - anomaly)) * Deg;
				// Scene axes are (-x, z, -y) of the ecliptic's.
				Vector3D p = base.GetPosition(jd);
				return new Vector3D(p.x * Math.Cos(shift) - p.z * Math.Sin(shift), p.y, p.x * Math.Sin(shift) + p.z * Math.Cos(shift));
			}
		}

		/// <summary>
		/// The Earth's centre: the Earth-Moon barycentre's orbit less the Moon's share of its offset.
		/// </summary>
		class Geocentre : BodyMath
		{
			public Geocentre(EllipticalOrbit orbit, UniformRotationModel rotation)
				: base(orbit, rotation, BodyMath.EclipticFrame, sun)
			{
			}

			public override Vector3D GetPosition(double jd)
			{
				return base.GetPosition(jd) - MoonMassFraction * moon.GetPosition(jd);
			}
		}
	}
}
