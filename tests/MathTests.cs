/*
 * Checks numeric and text helpers on their own: SplineD against the function it samples,
 * SmoothFloat easing over engine frames, QuaternionD rotation and its cast to the engine
 * quaternion, and wrapping in Strings.AlignText. Parallel runs are turned off for the whole
 * assembly because tests reset and step the shared static Engine and Input.
 */
using System;
using Evrerel.Lib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class MathTests
	{
		[Fact]
		public void SplineDPassesThroughItsPointsAndStaysCloseBetween()
		{
			Func<double, Vector3D> f = x => new Vector3D(Math.Sin(x) + 2, x * x + 1, 1);
			var spline = new SplineD { CalcVal = x => f(x), Step = 1 };
			// These x values are whole multiples of Step, so the spline must return f itself
			// there.
			foreach (var x in new[] { 0.0, 1.0, 3.0 })
				Assert.True((spline.GetValue(x) - f(x)).magnitude < 1e-9);
			// Between those points the error may be at most 0.2% of f's length.
			foreach (var x in new[] { 0.3, 2.5, 4.75 })
				Assert.True((spline.GetValue(x) - f(x)).magnitude < 2e-3 * f(x).magnitude);
		}

		[Fact]
		public void SplineDKeepsItsSegmentStepWhenTheErrorNeverPasses()
		{
			// x is linear, which the spline follows exactly; y = x^4 keeps the midpoint error high
			// down to the smallest step.
			var spline = new SplineD { CalcVal = x => new Vector3D(1000 * x + 1, x * x * x * x, 1), Step = 1 };
			// 0.00390625 is 1 halved eight times; the expected x is 1000 / 256 + 1 = 4.90625,
			// checked to 6 decimals.
			Assert.Equal(1000 * 0.00390625 + 1, spline.GetValue(0.00390625).x, 6);
		}

		[Fact]
		public void SplineDFollowsANewStep()
		{
			Func<double, Vector3D> f = x => new Vector3D(x * x + 1, 2, 1);
			var spline = new SplineD { CalcVal = x => f(x), Step = 1 };
			// This first call samples with step 1, so the value at 1.3 must still agree with f
			// after the step changes.
			spline.GetValue(2.3);
			spline.Step = 0.5;
			Assert.True((spline.GetValue(1.3) - f(1.3)).magnitude < 1e-9);
		}

		[Fact]
		public void SmoothFloatEasesToItsTargetWithinItsDuration()
		{
			Engine.Reset();
			var value = new SmoothFloat(new HermiteSpline(0.8f, 0.7f, 0.9f));
			value.Target = 10f;
			value.Update();
			// After 24 frames the value must be strictly between start and target; after 30 more
			// frames it must be at 10 and complete.
			Engine.Run(24);
			float halfway = value.Current;
			Assert.InRange(halfway, 0.5f, 9.5f);
			Engine.Run(30);
			Assert.Equal(10f, value.Current, 3);
			Assert.True(value.IsComplete);
		}

		[Fact]
		public void QuaternionDRotatesAVectorAboutAnAxis()
		{
			// A quarter turn about up takes (1, 0, 0) to (0, 0, -1).
			var q = QuaternionD.AngleAxis(Math.PI / 2, Vector3D.up);
			var v = q * new Vector3D(1, 0, 0);
			Assert.True((v - new Vector3D(0, 0, -1)).magnitude < 1e-12);
			var back = (Quaternion)q * Vector3.right;
			Assert.True((back - new Vector3(0, 0, -1)).magnitude < 1e-6);
		}

		[Fact]
		public void AlignTextWrapsAtTheLastSpaceOrNewline()
		{
			int lines;
			// The break replaces the space after "ab", and lines counts the two resulting lines.
			Assert.Equal("ab\ncd ef", Strings.AlignText("ab cd ef", 5, out lines));
			Assert.Equal(2, lines);
			Assert.Equal("one\ntwo three", Strings.AlignText("one\ntwo three", 12, out lines));
			// A word with no space is cut hard after 5 characters.
			Assert.Equal("abcde\nfg", Strings.AlignText("abcdefg", 5, out lines));
		}
	}
}
