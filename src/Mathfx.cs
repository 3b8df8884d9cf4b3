using System;
using UnityEngine;

public static class Mathfx
{
	/// <summary>
	/// Turns a rotation from a right-handed frame into the engine's left-handed one (x mirrored) and
	/// conjugates it, so a body-to-world rotation built in the right-handed convention comes out.
	/// </summary>
	public static Quaternion Rh2LhAndConjugate(Quaternion q)
	{
		return new Quaternion(-q.x, q.y, q.z, q.w);
	}

	/// <summary>
	/// angle moved by whole turns (radians) to lie closest to reference.
	/// </summary>
	public static float FindNearestAngle(float reference, float angle)
	{
		float turn = 2 * Mathf.PI;
		return angle + turn * Mathf.Round((reference - angle) / turn);
	}

	/// <summary>
	/// Uniform in [min, max).
	/// </summary>
	public static float RandomNumber(System.Random rnd, float min, float max)
	{
		return min + (float)rnd.NextDouble() * (max - min);
	}
}
