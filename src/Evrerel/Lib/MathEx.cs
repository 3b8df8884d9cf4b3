using System;
using UnityEngine;

namespace Evrerel.Lib
{
	public static class MathEx
	{
		// Steps v toward target by at most maxStep.
		public static void go_to(ref float v, float target, float maxStep)
		{
			if (v < target)
				v = Mathf.Min(v + maxStep, target);
			else if (v > target)
				v = Mathf.Max(v - maxStep, target);
		}

		// x modulo m, never negative.
		public static double Remainder(double x, double m)
		{
			double r = x % m;
			return r < 0 ? r + m : r;
		}

		// An angle in radians brought into [0, 2π).
		public static float CircleRemainder(float angle)
		{
			return (float)Remainder(angle, 2 * Math.PI);
		}

		// Maps v from [inMin, inMax] onto [outMin, outMax], clamped to the ends.
		public static float RemapToRange(float v, float inMin, float inMax, float outMin, float outMax)
		{
			if (inMax == inMin)
				return outMin;
			return Mathf.Lerp(outMin, outMax, Mathf.Clamp01((v - inMin) / (inMax - inMin)));
		}

		// Piecewise-linear value at x of the curve through (xs[i], ys[i]); flat beyond the ends.
		public static float Interpolate(float x, float[] xs, float[] ys)
		{
			if (x <= xs[0])
				return ys[0];
			for (int i = 1; i < xs.Length; i++)
				if (x <= xs[i])
					return Mathf.Lerp(ys[i - 1], ys[i], (x - xs[i - 1]) / (xs[i] - xs[i - 1]));
			return ys[xs.Length - 1];
		}

		// Longitude and latitude in degrees to a point on a planet's unit sphere, as
		// Planet.RotateToPOI turns it: y is up, longitude 0 looks along +x and grows toward +z.
		public static Vector3 LonLatDegToDecart(float lon, float lat)
		{
			float lo = lon * Mathf.Deg2Rad, la = lat * Mathf.Deg2Rad;
			return new Vector3(Mathf.Cos(lo) * Mathf.Cos(la), Mathf.Sin(la), Mathf.Sin(lo) * Mathf.Cos(la));
		}

		// Longitude and latitude, in radians, of a camera position as CameraManager's alpha and
		// theta give it: longitude 0 looks along +z and grows toward -x.
		public static void DecartToLonLatRad(Vector3D v, out double lon, out double lat)
		{
			double len = Vector3D.Magnitude(v);
			lat = len == 0 ? 0 : Math.Asin(Math.Max(-1, Math.Min(1, v.y / len)));
			lon = Math.Atan2(-v.x, v.z);
		}

		/// <summary>
		/// The two points where lines from the eye touch the sphere (centre, radius), as offsets
		/// from the centre, in the plane through the eye, the centre and the world's up direction.
		/// </summary>
		public static Vector3[] CircleTangent(Vector3 eye, Vector3 center, float radius, float radius2)
		{
			Vector3 d = eye - center;
			float dist = d.magnitude;
			Vector3 n = d / dist;
			Vector3 side = Vector3.Cross(n, Vector3.up);
			if (side.sqrMagnitude < 1e-8f)
				side = Vector3.Cross(n, Vector3.right);
			side.Normalize();
			float along = radius2 / dist;
			float across = Mathf.Sqrt(Mathf.Max(0, radius2 - along * along));
			return new[] { n * along + side * across, n * along - side * across };
		}
	}
}
