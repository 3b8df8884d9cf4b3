using Evrerel.Lib;

namespace Evrerel.Space.Planets.Celestia.Rotation
{
    /// <summary>
    /// Uniform spin whose pole precesses: the equator's node moves back one turn per precession period
    /// (days; 0 keeps it fixed).
    /// </summary>
    public class PrecessingRotationModel : UniformRotationModel
    {
        double _precessionPeriod;

        public PrecessingRotationModel(double period, double meridianOffset, double epoch, double inclination,
            double ascendingNode, double precessionPeriod)
            : base(period, meridianOffset, epoch, inclination, ascendingNode)
        {
            _precessionPeriod = precessionPeriod;
        }

        public override QuaternionD GetEquatorOrientation(double jd)
        {
            double node = _node;
            if (_precessionPeriod != 0)
                node -= 2 * System.Math.PI * (jd - _epoch) / _precessionPeriod;
            return QuaternionD.AngleAxis(-_inclination, Vector3D.right) * QuaternionD.AngleAxis(-node, Vector3D.up);
        }
    }
}
