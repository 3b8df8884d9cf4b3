// Stand-in for Zeptomoby.OrbitTools (the SGP4/SDP4 two-line-element propagator): reads a two-line element
// set and propagates it as a Kepler orbit with the secular drift Earth's oblateness (J2) gives the node and the
// perigee (the set's mean motion already holds the mean anomaly's), and the drag the set's first derivative
// of the mean motion gives. Positions are in the true-equator (TEME) frame, in Earth radii.
using System;
using System.Globalization;

namespace Zeptomoby.OrbitTools
{
	public class Julian
	{
		public double Date { get; private set; }

		// Day 1.0 is 0h on 1 January of the year.
		public Julian(int year, double dayOfYear)
		{
			long y = year + 4799;
			long jdn = 1 + 306 + 365 * y + y / 4 - y / 100 + y / 400 - 32045;
			Date = jdn - 0.5 + dayOfYear - 1.0;
		}
	}

	public class Vector
	{
		public double X, Y, Z;

		public Vector(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public void Mul(double factor)
		{
			X *= factor;
			Y *= factor;
			Z *= factor;
		}
	}

	public class Eci
	{
		public Vector Position { get; private set; }

		public Eci(Vector position)
		{
			Position = position;
		}

		public void SetUnitsKm()
		{
			Position.Mul(Orbit.EarthRadiusKm);
		}
	}

	public class Tle
	{
		public string Name { get; private set; }
		public string Line1 { get; private set; }
		public string Line2 { get; private set; }

		public Tle(string name, string line1, string line2)
		{
			Name = name;
			Line1 = line1;
			Line2 = line2;
		}

		internal double Field(string line, int column, int length)
		{
			return double.Parse(line.Substring(column - 1, length), NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}

	public class Orbit
	{
		internal const double EarthRadiusKm = 6378.135;
		const double Mu = 398600.8;
		const double J2 = 1.082616e-3;
		const double Deg = Math.PI / 180.0;

		readonly Tle _tle;
		readonly double _a, _e, _i, _node, _peri, _m0, _n, _nodeRate, _periRate, _decay;

		public Julian Epoch { get; private set; }
		public string SatNoradId { get; private set; }
		public TimeSpan Period { get; private set; }

		public Orbit(Tle tle)
		{
			_tle = tle;
			string l1 = tle.Line1, l2 = tle.Line2;
			int year = int.Parse(l1.Substring(18, 2), CultureInfo.InvariantCulture);
			Epoch = new Julian(year < 57 ? 2000 + year : 1900 + year, tle.Field(l1, 21, 12));
			SatNoradId = l1.Substring(2, 5).Trim();
			_i = tle.Field(l2, 9, 8) * Deg;
			_node = tle.Field(l2, 18, 8) * Deg;
			_e = tle.Field(l2, 27, 7) * 1e-7;
			_peri = tle.Field(l2, 35, 8) * Deg;
			_m0 = tle.Field(l2, 44, 8) * Deg;
			// Mean motion in radians per minute, and the semi-major axis it gives.
			_n = tle.Field(l2, 53, 11) * 2 * Math.PI / 1440.0;
			_a = Math.Pow(Mu / Math.Pow(_n / 60.0, 2), 1.0 / 3.0);
			Period = TimeSpan.FromMinutes(2 * Math.PI / _n);
			// Half the mean motion's first derivative, from revolutions per day squared.
			_decay = tle.Field(l1, 34, 10) * 2 * Math.PI / (1440.0 * 1440.0);

			double p = _a * (1 - _e * _e) / EarthRadiusKm;
			double k = 0.75 * _n * J2 / (p * p);
			double c = Math.Cos(_i);
			_nodeRate = -2 * k * c;
			_periRate = k * (5 * c * c - 1);
		}

		public Eci getPosition(double minutesSinceEpoch)
		{
			double t = minutesSinceEpoch;
			double m = _m0 + (_n + _decay * t) * t;
			double node = _node + _nodeRate * t;
			double peri = _peri + _periRate * t;

			double ea = m;
			for (int k = 0; k < 20; k++)
			{
				double d = (ea - _e * Math.Sin(ea) - m) / (1 - _e * Math.Cos(ea));
				ea -= d;
				if (Math.Abs(d) < 1e-12)
					break;
			}
			double x = (_a * (Math.Cos(ea) - _e)) / EarthRadiusKm;
			double y = (_a * Math.Sqrt(1 - _e * _e) * Math.Sin(ea)) / EarthRadiusKm;

			// Perifocal to equatorial: Rz(node) Rx(i) Rz(perigee).
			double cw = Math.Cos(peri), sw = Math.Sin(peri);
			double ci = Math.Cos(_i), si = Math.Sin(_i);
			double cn = Math.Cos(node), sn = Math.Sin(node);
			double px = x * cw - y * sw, py = x * sw + y * cw;
			double qy = py * ci, qz = py * si;
			return new Eci(new Vector(px * cn - qy * sn, px * sn + qy * cn, qz));
		}

		public void getTLEStrings(ref string line1, ref string line2)
		{
			line1 = _tle.Line1;
			line2 = _tle.Line2;
		}
	}
}
