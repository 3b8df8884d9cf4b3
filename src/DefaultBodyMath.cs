/*
 * Gives a body that sits at the origin with identity orientation and spin, and unit orbit period,
 * orbit size and rotation period, whatever date is asked.
 */
using UnityEngine;
using Evrerel.Lib;
using Evrerel.Space.Planets.Celestia;

public class DefaultBodyMath : Evrerel.Space.IBodyMath
{
    public DefaultBodyMath()
    {
    }
    public bool HasRotation()
    {
        return true;
    }

    /// <summary>
    /// Accepts every date, even outside the range that GetMinValidDate and GetMaxValidDate report.
    /// </summary>
    public bool Validate(double jd)
    {
        return true;
    }

    public double GetMaxValidDate()
    {
        return 4277795.0;
    }

    public double GetMinValidDate()
    {
        return 1721423.77016;
    }

    /// <summary>
    /// Virtual, so a subclass can supply a real orientation while keeping the fixed rest.
    /// </summary>
    public virtual QuaternionD GetEquatorOrientation(double jd)
    {
        return QuaternionD.identity;
    }

    public virtual QuaternionD GetSpin(double jd)
    {
        return QuaternionD.identity;
    }

    public Vector3D GetPosition(double jd)
    {
        return Vector3D.zero;
    }

    public double GetOrbitPeriod()
    {
        return 1;
    }

    public double GetOrbitSize()
    {
        return 1;
    }

    public double GetRotationPeriod()
    {
        return 1;
    }
}
