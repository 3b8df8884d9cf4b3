using Evrerel.Lib;

namespace Evrerel.Space
{
	/// <summary>
	/// Position and spin of one body for a Julian date. Positions are relative to the parent body, in
	/// scene units (6400 km) and the mirrored J2000 ecliptic axes (-X, +Z, -Y); periods are in days, and
	/// an orbit period of 0 means the body does not orbit.
	/// </summary>
	public interface IBodyMath
	{
		Vector3D GetPosition(double jd);
		double GetOrbitPeriod();
		double GetOrbitSize();
		double GetRotationPeriod();
		bool HasRotation();
		QuaternionD GetEquatorOrientation(double jd);
		QuaternionD GetSpin(double jd);
		bool Validate(double jd);
		double GetMinValidDate();
		double GetMaxValidDate();
	}
}
