/*
 * Approximates a vector function of one double, supplied through CalcVal, with cubic Hermite
 * segments between samples taken at integer multiples of a step. GetValue finds the segment
 * holding its argument. On the first call, or when the segment index changes, it halves the step
 * until the segment midpoint agrees with CalcVal within a relative error of 0.001 per axis or the
 * refinement limit is hit. Later calls inside that segment only evaluate the stored cubic. Samples
 * are cached by index and refinement level, and setting Step discards both the cache and the
 * stored segment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Lib
{
    public class SplineD
    {
        /// <summary>
        /// val is CalcVal at the sample. dir is the tangent per unit of argument; FindSplinePoint
        /// leaves it zero, so GetValue estimates it from neighbouring samples.
        /// </summary>
        private struct SplinePointD
        {
            public Vector3D val;
            public Vector3D dir;
        }

        double _step;
        /// <summary>
        /// The step the stored segment was built with, which is _step halved zero or more times.
        /// </summary>
        double _lastStep;
        /// <summary>
        /// 1 for the base step, plus one for each halving; it is part of the cache key.
        /// </summary>
        int _stepLevel;
        SplinePointD _lastSplineT0;
        SplinePointD _lastSplineT1;
        bool _firstCall = true;
        /// <summary>
        /// Index of the stored segment, counted in units of _lastStep.
        /// </summary>
        long _lastSplineN = -1;
        /// <summary>
        /// Once the cache grows past this many entries it is emptied completely, not trimmed.
        /// </summary>
        static int _hashLimit = 5000;
        /// <summary>
        /// Keys pair a sample index with a level, because the same index stands for a different
        /// argument at each step size.
        /// </summary>
        Dictionary<KeyValuePair<long, int>, SplinePointD> _hashPositions = 
            new Dictionary<KeyValuePair<long, int>, SplinePointD>();

        public double Step
        {
            get
            {
                return _step;
            }
            // Setting the step resets the refinement level and drops the points and segment
            // computed at the old step, so the next call builds its segment anew.
            set
            {
                _step = value;
                _lastStep = _step;
                _stepLevel = 1;
                _hashPositions.Clear();
                _firstCall = true;
            }
        }

        /// <summary>
        /// Evaluates the cubic Hermite basis at t in [0,1]. Tangents are scaled by dt because dir
        /// is per unit of argument while t spans one segment of length dt. At t = 0 this gives
        /// t0.val and at t = 1 it gives t1.val; at t = 0.5 the value weights are 0.5 each and the
        /// tangent weights are +0.125·dt and −0.125·dt.
        /// </summary>
        static Vector3D GetHermiteInternal(SplinePointD t0, SplinePointD t1, double t, double dt)
        {
            double t2 = t * t;
            double t3 = t2 * t;
            double tt0 = 3.0 * t2 - 2.0 * t3;
            double tt1 = 1.0 - tt0;
            double tm0 = (t3 - 2.0 * t2 + t) * dt;
            double tm1 = (t3 - t2) * dt;
            Vector3D result = new Vector3D();
            result +=
                 tt1 * t0.val +
                 tt0 * t1.val +
                 tm0 * t0.dir +
                 tm1 * t1.dir;
            return result;
        }

        public delegate Vector3D CalcValDelegate(double arg);
        public delegate string GetNameDelegate();

        /// <summary>
        /// GetValue reaches this through FindSplinePoint, so it must be assigned before the first
        /// GetValue.
        /// </summary>
        public CalcValDelegate CalcVal;
        public GetNameDelegate GetName;

        /// <summary>
        /// Returns the cached sample for this index at the current level, or computes CalcVal(ijd ·
        /// _lastStep) and caches it. The clear runs before the add, so the new entry survives.
        /// </summary>
        SplinePointD FindSplinePoint(long ijd)
        {
            KeyValuePair<long, int> key = new KeyValuePair<long, int>(ijd, _stepLevel);

            if (_hashPositions.ContainsKey(key))
                    return _hashPositions[key];

            if (_hashPositions.Count > _hashLimit)
                _hashPositions.Clear();

            SplinePointD value = new SplinePointD();
            value.val = CalcVal(ijd * _lastStep);
            _hashPositions.Add(key, value);
            return value;
        }

        public Vector3D GetValue(double jd)
        {
            // With a zero step there is no segment grid, and every argument returns the sample at
            // 0.
            if (_step == 0)
                    return FindSplinePoint(0).val;
            // Example: Step = 1 and jd = 2.3 give n = 2 and t = 0.3, the segment between samples
            // at 2 and 3.
            double ijd = jd / _lastStep;
            long n = (long)Math.Floor(ijd);
            double t = ijd - n;
            // n here uses the refined step of the stored segment, so staying inside that segment
            // skips the rebuild.
            if (_firstCall || (_lastSplineN != n))
            {
                _firstCall = false;
                // Each rebuild starts again from the base step, so the refinement chosen for one
                // segment does not carry over to the next.
                _lastStep = _step;
                _stepLevel = 1;
                // Halving goes past level 5 until the step falls below 0.01. With Step = 1 and the
                // error staying high, the loop stops at level 7 with step 0.015625.
                while ((_stepLevel <= 5) || (_lastStep >= 0.01))
                {
                    ijd = jd / _lastStep;
                    n = (long)Math.Floor(ijd);
                    t = ijd - n;
                    _lastSplineN = n;
                    _lastSplineT0 = FindSplinePoint(n);
                    _lastSplineT1 = FindSplinePoint(n + 1);
                    // A zero tangent means none was supplied. The central difference (val[n+1] −
                    // val[n−1]) / (2·step) is used instead.
                    if (_lastSplineT0.dir == Vector3D.zero)
                    {
                        SplinePointD neighbour = FindSplinePoint(n - 1);
                        // Only the stored copy gets the tangent, because the dictionary returns
                        // structs by value; the cached sample keeps a zero dir.
                        _lastSplineT0.dir = 0.5 * (_lastSplineT1.val - neighbour.val) / _lastStep;
                    }
                    if (_lastSplineT1.dir == Vector3D.zero)
                    {
                        SplinePointD neighbour = FindSplinePoint(n + 2);
                        _lastSplineT1.dir = 0.5 * (neighbour.val - _lastSplineT0.val) / _lastStep;
                    }
                    // The segment is judged at its midpoint against a direct CalcVal there.
                    Vector3D splineVal = GetHermiteInternal(_lastSplineT0, _lastSplineT1, 0.5, _lastStep);
                    Vector3D realVal = CalcVal((n + 0.5) * _lastStep);
                    Vector3D delta = realVal - splineVal;
                    // Dividing by the true component makes the error relative. The 0.000005 keeps
                    // components near zero from dividing by zero. Example: true x = 100 and spline
                    // x = 100.05 give about 0.0005, which passes.
                    delta.x = delta.x / (Math.Abs(realVal.x) + 0.000005);
                    delta.y = delta.y / (Math.Abs(realVal.y) + 0.000005);
                    delta.z = delta.z / (Math.Abs(realVal.z) + 0.000005);

                    double err =
                        Math.Max(
                            Math.Max(
                                Math.Abs(delta.x),
                                Math.Abs(delta.y)
                            ),
                            Math.Abs(delta.z)
                        );
                    // The last level the loop allows keeps its step, so the segment is used with the
                    // step it was built at.
                    if (err < 1.0 / 1000 || (_stepLevel >= 5 && _lastStep / 2 < 0.01))
                        break;
                    // The next pass recomputes n and t on the finer grid; for example, jd = 2.3 at
                    // step 0.5 gives n = 4 and t = 0.6.
                    _lastStep /= 2;
                    _stepLevel++;
                }
            }
            // Inside a stored segment only the Hermite evaluation runs, with no call to CalcVal.
            return GetHermiteInternal(_lastSplineT0, _lastSplineT1, t, _lastStep);
        }
    }
}
