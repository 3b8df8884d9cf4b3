using Evrerel.Lib;
using Evrerel.Space.Planets.Celestia;
using Evrerel.Space.Planets.Celestia.Rotation;

namespace Evrerel.Space
{
	/// <summary>
	/// A body on a Kepler orbit about its parent (center) with a rotation model. The frame turns the
	/// orbit's reference plane into the J2000 ecliptic. Without an orbit the body stays at its parent
	/// (orbit period 0); without a rotation model it has none.
	/// </summary>
	public class BodyMath : IBodyMath
	{
		public const double KmPerUnit = 6400.0;

		public static readonly QuaternionD EclipticFrame = QuaternionD.identity;

		EllipticalOrbit _orbit;
		UniformRotationModel _rotation;
		QuaternionD _frame;
		IBodyMath _center;

		public BodyMath(EllipticalOrbit orbit, UniformRotationModel rotation, QuaternionD frame, IBodyMath center)
		{
			_orbit = orbit;
			_rotation = rotation;
			_frame = frame;
			_center = center;
		}

		protected BodyMath(BodyMath body)
			: this(body._orbit, body._rotation, body._frame, body._center)
		{
		}

		public virtual Vector3D GetPosition(double jd)
		{
			if (_orbit == null)
				return Vector3D.zero;
			Vector3D p = _frame * _orbit.PositionAtTime(jd);
			return new Vector3D(-p.x, p.z, -p.y) / KmPerUnit;
		}

		public double GetOrbitPeriod()
		{
			return _orbit == null ? 0 : _orbit.Period;
		}

		public double GetOrbitSize()
		{
			return _orbit == null ? 0 : _orbit.SemiMajorAxis / KmPerUnit;
		}

		public double GetRotationPeriod()
		{
			return _rotation.Period;
		}

		public bool HasRotation()
		{
			return _rotation != null;
		}

		public QuaternionD GetEquatorOrientation(double jd)
		{
			return _rotation.GetEquatorOrientation(jd);
		}

		public QuaternionD GetSpin(double jd)
		{
			return _rotation.GetSpin(jd);
		}

		public bool Validate(double jd)
		{
			return jd >= GetMinValidDate() && jd <= GetMaxValidDate();
		}

		public double GetMinValidDate()
		{
			return 1721423.77016;
		}

		public double GetMaxValidDate()
		{
			return 4277795.0;
		}
	}
}
