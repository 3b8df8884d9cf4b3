using UnityEngine;

namespace Evrerel.Lib
{
    /// <summary>
    /// Single-precision face of SplineD: interpolates a Vector3 function over a double argument with
    /// the same refining cubic Hermite segments.
    /// </summary>
    public class Spline
    {
        public delegate Vector3 CalcValDelegate(double arg);
        public delegate string GetNameDelegate();

        public CalcValDelegate CalcVal;
        public GetNameDelegate GetName;

        readonly SplineD _spline = new SplineD();

        public Spline()
        {
            _spline.CalcVal = arg => CalcVal(arg);
        }

        public double Step
        {
            get { return _spline.Step; }
            set { _spline.Step = value; }
        }

        public Vector3 GetValue(double jd)
        {
            return (Vector3)_spline.GetValue(jd);
        }
    }
}
