using System;
using Evrerel.Lib;

namespace Evrerel.Space.Planets.Celestia
{
    /// <summary>
    /// Kepler orbit from pericentre distance (km), eccentricity, and angles in degrees referred to the
    /// J2000 ecliptic. Node and periapsis may turn at a steady rate (degrees per day). Positions are
    /// ecliptic x, y, z in km.
    /// </summary>
    public class EllipticalOrbit
    {
        const double Deg = Math.PI / 180.0;

        double _pericenter, _eccentricity, _inclination, _node, _argOfPeriapsis, _meanAnomaly, _period, _epoch;
        double _nodeRate, _periapsisRate;

        public EllipticalOrbit(double pericenterDistance, double eccentricity, double inclination, double ascendingNode,
            double argOfPeriapsis, double meanAnomalyAtEpoch, double period, double epoch,
            double nodeRate = 0, double periapsisRate = 0)
        {
            _pericenter = pericenterDistance;
            _eccentricity = eccentricity;
            _inclination = inclination * Deg;
            _node = ascendingNode * Deg;
            _argOfPeriapsis = argOfPeriapsis * Deg;
            _meanAnomaly = meanAnomalyAtEpoch * Deg;
            _period = period;
            _epoch = epoch;
            _nodeRate = nodeRate * Deg;
            _periapsisRate = periapsisRate * Deg;
        }

        public double Period
        {
            get { return _period; }
        }

        public double SemiMajorAxis
        {
            get { return _pericenter / (1 - _eccentricity); }
        }

        /// <summary>
        /// Eccentric anomaly for mean anomaly m (radians), by Newton's method from Danby's start,
        /// which converges for every e below 1.
        /// </summary>
        public static double SolveKepler(double m, double e)
        {
            m = Math.IEEERemainder(m, 2 * Math.PI);
            double ea = m + 0.85 * e * Math.Sign(Math.Sin(m));
            for (int i = 0; i < 50; i++)
            {
                double d = (ea - e * Math.Sin(ea) - m) / (1 - e * Math.Cos(ea));
                ea -= d;
                if (Math.Abs(d) < 1e-13)
                    break;
            }
            return ea;
        }

        public Vector3D PositionAtTime(double jd)
        {
            double t = jd - _epoch;
            double e = _eccentricity;
            double a = SemiMajorAxis;
            double ea = SolveKepler(_meanAnomaly + 2 * Math.PI * t / _period, e);
            double x = a * (Math.Cos(ea) - e);
            double y = a * Math.Sqrt(1 - e * e) * Math.Sin(ea);

            // Rz(node) Rx(inclination) Rz(argument of periapsis).
            double w = _argOfPeriapsis + _periapsisRate * t;
            double n = _node + _nodeRate * t;
            double px = x * Math.Cos(w) - y * Math.Sin(w);
            double py = x * Math.Sin(w) + y * Math.Cos(w);
            double qy = py * Math.Cos(_inclination);
            double qz = py * Math.Sin(_inclination);
            return new Vector3D(px * Math.Cos(n) - qy * Math.Sin(n), px * Math.Sin(n) + qy * Math.Cos(n), qz);
        }
    }
}
