/*
 * Describes a body fixed at the position given to the constructor, with no rotation and identity
 * orientation at every date.
 */
using UnityEngine;
using Evrerel.Lib;
using Evrerel.Space.Planets.Celestia;

public class StarBodyMath : Evrerel.Space.IBodyMath
{
    private Vector3D position;

    public StarBodyMath(Vector3 pos)
    {
        // Widened from the float vector to doubles; the precision is still that of the float
        // input.
        position = (Vector3D)pos;
    }

    public bool HasRotation()
    {
        return false;
    }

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
        return this.position;
    }

    /// <summary>
    /// A zero orbit period here, and a rotation period of double.MaxValue below, match a body that
    /// neither moves nor spins.
    /// </summary>
    public double GetOrbitPeriod()
    {
        return 0;
    }

    public double GetOrbitSize()
    {
        return 1;
    }

    public double GetRotationPeriod()
    {
        return double.MaxValue;
    }
}
