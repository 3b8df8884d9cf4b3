/*
 * Turns a vector toward a goal by easing a rotation from identity to _targetRotation along a
 * HermiteSpline and applying it to a start vector. SmoothRotate takes the present vector as the
 * new start and folds any unfinished turn into the new rotation. Update then restarts the spline,
 * so SmoothRotate must be called before Update.
 */
using UnityEngine;

public class Vector3Rotator
{
    HermiteSpline _spline;

    Vector3 _startVector;

    Quaternion _targetRotation = Quaternion.identity;

    public Vector3Rotator(HermiteSpline spline)
    {
        _spline = spline;
    }

    public void Reset()
    {
        _spline.Reset();
    }

    public void SmoothRotate(Quaternion q)
    {
        _startVector = CurrentVector;
        if (IsComplete)
        {
            _targetRotation = q;
        }
        else
        {
            // Example: halfway through a 90-degree turn, a new 10-degree turn about the same axis
            // leaves about 55 degrees to go from the present vector.
            _targetRotation = q * Quaternion.Slerp(Quaternion.identity, _targetRotation, 1f - _spline.GetValue());
        }
    }


    public void Rotate(Quaternion q)
    {
        _startVector = q * _startVector;
    }

    public void Update()
    {
        _spline.Change();
    }

    public bool IsComplete { get { return !_spline.IsActive; } }

    public Quaternion CurrentRotation { get { return Quaternion.Slerp(Quaternion.identity, _targetRotation, _spline.GetValue()); } }

    public Quaternion TargetRotation { get { return _targetRotation; } set { _targetRotation = value; } }

    public Vector3 TargetVector { get { return _targetRotation * _startVector; } }

    public Vector3 CurrentVector
    {
        get
        {
            return Quaternion.Slerp(Quaternion.identity, _targetRotation, _spline.GetValue()) * _startVector;
        }
        set
        {
            _startVector = value; 
            _targetRotation = Quaternion.Slerp(Quaternion.identity, _targetRotation, 1f - _spline.GetValue());
        }
    }

    public Vector3 StartVector { get { return _startVector; } set { _startVector = value; } }
}
