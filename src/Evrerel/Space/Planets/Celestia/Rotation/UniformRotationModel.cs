using System;
using Evrerel.Lib;

namespace Evrerel.Space.Planets.Celestia.Rotation
{
    /// <summary>
    /// A body's spin: its equator's orientation and the prime meridian's turn at a date. This base is a
    /// steady spin about a fixed pole: the equator is inclined by inclination to the ecliptic with its
    /// ascending node at ascendingNode (pole at ecliptic longitude node - 90, latitude 90 - inclination);
    /// the prime meridian turns once per period (days; negative turns backwards) from meridianOffset
    /// at epoch. Subclasses may work out the pole and meridian at each date instead. Angles are given in
    /// degrees; quaternions are in Celestia's right-handed frame.
    /// </summary>
    public class UniformRotationModel
    {
        protected const double Deg = Math.PI / 180.0;

        protected double _period, _offset, _epoch, _inclination, _node;

        public UniformRotationModel(double period, double meridianOffset, double epoch, double inclination, double ascendingNode)
        {
            _period = period;
            _offset = meridianOffset * Deg;
            _epoch = epoch;
            _inclination = inclination * Deg;
            _node = ascendingNode * Deg;
        }

        public double Period
        {
            get { return _period; }
        }

        public virtual QuaternionD GetEquatorOrientation(double jd)
        {
            return QuaternionD.AngleAxis(-_inclination, Vector3D.right) * QuaternionD.AngleAxis(-_node, Vector3D.up);
        }

        public virtual QuaternionD GetSpin(double jd)
        {
            double turns = (jd - _epoch) / _period;
            turns -= Math.Floor(turns);
            return QuaternionD.AngleAxis(-2 * Math.PI * (turns + 0.5) - _offset, Vector3D.up);
        }
    }
}
