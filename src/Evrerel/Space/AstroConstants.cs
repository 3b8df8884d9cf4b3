using UnityEngine;

namespace Evrerel.Space
{
	/// <summary>
	/// Scene constants (scene unit 6400 km, axes the mirrored J2000 ecliptic).
	/// </summary>
	public static class AstroConstants
	{
		const float AU = 149597870.7f / 6400f;

		// Star catalogue coordinates are parsecs along the mirrored J2000 equator (-X, +Z, -Y); tilting them
		// by the obliquity gives scene axes, the same step the satellites' equatorial positions take.
		public static readonly Quaternion GalaToScreen = Quaternion.AngleAxis(-23.4392911f, Vector3.right);
		// Catalogue coordinates arrive multiplied by 10, so one tenth of a parsec in scene units.
		public const float GalaLabelToScreenCoef = 3.0856776e13f / 6400f / 10f;
		public const float GalaStarToScreenCoef = GalaLabelToScreenCoef;

		// Galaxy model frame to scene: x from the Sun towards the galactic centre, y the north galactic pole.
		public static readonly Quaternion GalaxyRotation = new Quaternion(-0.33419627f, -0.57690449f, -0.37382134f, 0.64478808f);
		// The galaxy model is 8e12 units (its fog disc) for a radius of 50,000 light years; the Sun lies
		// 26,000 light years from the centre, which is 15000 of these.
		public const float StarDistance = 8.0e12f / 50000f * 26000f / 15000f;

		// Mean of Mars' and Jupiter's distances weighted 2:1, as SolarSystem scales the belt from them.
		public const float AsteroidBeltRadius = (2 * 1.5237f + 5.2029f) / 3 * AU;
		public const float KuiperBeltRadius = 42f * AU;
		// Twice Neptune's distance, as SolarSystem scales the Kuiper belt from it.
		public const float KuiperBeltRadiusForScale = 2 * 30.07f * AU;
	}
}
