/*
 * Eases a float from a start value to a target along a HermiteSpline: Current is start + (target -
 * start) x spline value, so start 2 and target 5 at value 0.5 give 3.5. Setting Target captures
 * Current as the new start; Update then restarts the spline.
 */
using UnityEngine;

public class SmoothFloat
{
    public HermiteSpline _spline;

    float _target;

    float _start;

    public SmoothFloat(HermiteSpline spline)
    {
        _spline = spline;
    }


    public bool IsComplete { get { return !_spline.IsActive; } }

    public float Target 
    { 
        get
        {
            return _target;
        }
        set
        {
            _start = Current;
            _target = value; 
        }
    }

    public float Current
    {
        get
        {
            return _start + (_target - _start) * _spline.GetValue();
        }
        set
        {
            _start = value;
        }
    }

    public float Start 
    { 
        get
        { 
            return _start; 
        }
        set
        {
            _start = value; 
        }
    }

    public void Update()
    {
        _spline.Change();
    }

    public void Reset()
    {
        _spline.Reset();
    }
}
