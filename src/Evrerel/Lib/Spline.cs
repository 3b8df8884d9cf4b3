using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Lib
{
    /// <summary>
    /// Single-precision twin of SplineD: interpolates a Vector3 function over a double argument with
    /// cubic Hermite segments, halving the step per segment until the midpoint error is under 0.1 percent.
    /// </summary>
    public class Spline
    {
        private struct SplinePoint
        {
            public Vector3 val;
            public Vector3 dir;
        }

        double _step;
        double _lastStep;
        int _stepLevel;
        SplinePoint _lastSplineT0;
        SplinePoint _lastSplineT1;
        bool _firstCall = true;
        long _lastSplineN = -1;
        /// <summary>
        /// Once the cache holds more than this many entries it is cleared completely rather than
        /// trimmed.
        /// </summary>
        static int _hashLimit = 5000;
        /// <summary>
        /// Keyed by grid index and step level, since the same index means a different argument at
        /// each halving level.
        /// </summary>
        Dictionary<KeyValuePair<long, int>, SplinePoint> _hashPositions = 
            new Dictionary<KeyValuePair<long, int>, SplinePoint>();

        public double Step
        {
            get
            {
                return _step;
            }
            // Setting the step resets the refinement level, but the current segment is only
            // recomputed when the next call lands in a new segment.
            set
            {
                _step = value;
                _lastStep = _step;
                _stepLevel = 1;
            }
        }

        /// <summary>
        /// Hermite basis on t in [0,1]; tangents are per unit argument, so dt scales them to the
        /// segment length. At t = 0.5 each value gets weight 0.5 and the tangent terms are +dt/8
        /// and -dt/8.
        /// </summary>
        static Vector3 GetHermiteInternal(SplinePoint t0, SplinePoint t1, double t, double dt)
        {
            double t2 = t * t;
            double t3 = t2 * t;
            double tt0 = 3.0 * t2 - 2.0 * t3;
            double tt1 = 1.0 - tt0;
            double tm0 = (t3 - 2.0 * t2 + t) * dt;
            double tm1 = (t3 - t2) * dt;
            Vector3 result = new Vector3();
            result +=
                 (float)tt1 * t0.val +
                 (float)tt0 * t1.val +
                 (float)tm0 * t0.dir +
                 (float)tm1 * t1.dir;
            return result;
        }

        public delegate Vector3 CalcValDelegate(double arg);
        public delegate string GetNameDelegate();

        public CalcValDelegate CalcVal;
        public GetNameDelegate GetName;

        /// <summary>
        /// Points are stored with a zero tangent; callers fill in a central difference from
        /// neighbours. Cache hits therefore always return a zero tangent.
        /// </summary>
        SplinePoint FindSplinePoint(long ijd)
        {
            KeyValuePair<long, int> key = new KeyValuePair<long, int>(ijd, _stepLevel);

            if (_hashPositions.ContainsKey(key))
                    return _hashPositions[key];

            if (_hashPositions.Count > _hashLimit)
                _hashPositions.Clear();

            SplinePoint value = new SplinePoint();
            // Uses _lastStep, so the cached argument matches the step level in the key.
            value.val = CalcVal(ijd * _lastStep);
            _hashPositions.Add(key, value);
            return value;
        }

        public Vector3 GetValue(double jd)
        {
            // A zero step would divide by zero, so the value at argument 0 is returned for every
            // input.
            if (_step == 0)
                    return FindSplinePoint(0).val;
            double ijd = jd / _lastStep;
            long n = (long)Math.Floor(ijd);
            double t = ijd - n;
            // Refinement runs only when the argument crosses into another segment; within the same
            // segment the stored endpoints are reused with the new t.
            if (_firstCall || (_lastSplineN != n))
            {
                _firstCall = false;
                _lastStep = _step;
                _stepLevel = 1;
                // Always tries at least five levels unless the error passes earlier; past level 5
                // it keeps halving only while the step is at least 0.01.
                while ((_stepLevel <= 5) || (_lastStep >= 0.01))
                {
                    ijd = jd / _lastStep;
                    n = (long)Math.Floor(ijd);
                    t = ijd - n;
                    _lastSplineN = n;
                    _lastSplineT0 = FindSplinePoint(n);
                    _lastSplineT1 = FindSplinePoint(n + 1);
                    if (_lastSplineT0.dir == Vector3.zero)
                    {
                        SplinePoint splineX = FindSplinePoint(n - 1);
                        // Central difference: (P[n+1] - P[n-1]) / (2 * step).
                        _lastSplineT0.dir = (float)(0.5 / _lastStep) * (_lastSplineT1.val - splineX.val);
                    }
                    if (_lastSplineT1.dir == Vector3.zero)
                    {
                        SplinePoint splineX = FindSplinePoint(n + 2);
                        _lastSplineT1.dir = (float)(0.5 / _lastStep) * (splineX.val - _lastSplineT0.val);
                    }
                    Vector3 splineVal = GetHermiteInternal(_lastSplineT0, _lastSplineT1, 0.5, _lastStep);
                    // The exact midpoint is compared with the spline midpoint to estimate error.
                    Vector3 realVal = CalcVal((n + 0.5) * _lastStep);
                    Vector3 delta = realVal - splineVal;
                    // Relative error per axis; the small addend avoids division by zero when a
                    // coordinate is zero.
                    delta.x = delta.x / (Math.Abs(realVal.x) + 0.000005f);
                    delta.y = delta.y / (Math.Abs(realVal.y) + 0.000005f);
                    delta.z = delta.z / (Math.Abs(realVal.z) + 0.000005f);

                    double err =
                        Math.Max(
                            Math.Max(
                                Math.Abs(delta.x),
                                Math.Abs(delta.y)
                            ),
                            Math.Abs(delta.z)
                        );
                    if (err < 1.0 / 1000)
                        break;
                    _lastStep /= 2;
                    _stepLevel++;
                }
            }
            // If the loop ended without passing, the last refined segment is used anyway.
            return GetHermiteInternal(_lastSplineT0, _lastSplineT1, t, _lastStep);
        }
    }
}
