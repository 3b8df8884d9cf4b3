/*
 * Fades galaxy visuals with camera distance. UpdateFix derives StarsOpacity, KuiperOpacity,
 * AsteroidsOpacity and GalaxyParticlesOpacity for other code to read, tints the skybox faces under
 * "/Gala", and sets this renderer's alpha from distance and viewing angle, disabling the renderer
 * while that alpha is zero.
 */
using UnityEngine;
using Evrerel.Lib;
using Evrerel.Space;

public class GalaxyModel : MonoBehaviour
{
	const float _defaultParticleAlpha = 1.0f;
	const float _defaultGalaTextureAlpha = 0.5f;
	const float _galaxyDisplacement = 15000.0f;

	MeshRenderer[] _galaFaceRenderers = null;
	Color _skyboxColor = Color.black;

	/// <summary>
	/// StarsOpacity falls from 1 to 0 as the camera's distance from the origin goes from this value
	/// to this value plus _showHidePath.
	/// </summary>
	float _hideStarsCamDistance = 1e11f;
	float _showGalaxyCamDistance = 2e11f; // hides if below
	float _showHidePath = 2e12f;

	public float StarsOpacity = 0.0f, AsteroidsOpacity = 0.0f, GalaxyParticlesOpacity = 0.0f, KuiperOpacity = 0.0f;

	float _colorCoef = 0.3f;
	float _minDotProduct = 0.05f;
	float _maxDotProduct = 0.25f;

	public static readonly Vector3 SunPos = AstroConstants.GalaxyRotation * (new Vector3(-_galaxyDisplacement * AstroConstants.StarDistance, 0, 0));
	
	public void DropGalaFaceRenderers()
	{
		_galaFaceRenderers = null;
	}

	/// <summary>
	/// Face renderers under "/Gala" are looked up once and cached; DropGalaFaceRenderers forces a
	/// new lookup. The first child must have a MeshRenderer, because its color is the base tint.
	/// </summary>
	void SetGalaxySkyboxAlpha(float alpha)
	{
		if (_galaFaceRenderers == null)
		{
			GameObject galaObj = GameObject.Find("/Gala");
			if (galaObj == null)
				return;

			Transform tr = galaObj.transform;

			int ccount = tr.childCount;
			_galaFaceRenderers = new MeshRenderer[ccount];

			for (int i = 0; i < ccount; i++)
				_galaFaceRenderers[i] = tr.GetChild(i).GetComponent<MeshRenderer>();

			_skyboxColor = _galaFaceRenderers[0].material.color;
		}

		// Alpha scales the color, not its transparency: alpha 1 gives 0.3 of the base tint, and
		// alpha 0 gives black.
		Color newClr = _skyboxColor * alpha * _colorCoef;
		newClr.a = 1.0f;

		foreach (var r in _galaFaceRenderers)
			r.material.color = newClr;
	}
	
	public float GetAngleFadeForTexture(Vector3 cameraPosition, Vector3 fwd)
	{
		var dot = Mathf.Abs(Vector3.Dot(cameraPosition, fwd));
		return MathEx.RemapToRange(dot, _minDotProduct, _maxDotProduct, 0, 1);
	}

	void Start()
	{
		transform.localRotation = AstroConstants.GalaxyRotation * Quaternion.AngleAxis(100, Vector3.up) * Quaternion.AngleAxis(-90, Vector3.right);
		// Scale works out to 1e-3 times the vector, and position to SunPos times 1e-9.
		transform.localScale = 10.0e-5f * 10 * new Vector3(1.5f, 1.4f, 1.5f);
		transform.position = SunPos * 10.0e-11f * 10;
	}
	
	public void UpdateFix(Vector3 cameraPosition, float PSS, Vector3 sunPos, Vector3 jupiterPos)
	{
		// Example: a camera at distance 1.1e12 gives (1.1e12 - 1e11) / 2e12 = 0.5.
		float alpha2 = 1.0f - Mathf.Clamp(cameraPosition.magnitude - _hideStarsCamDistance, 0, _showHidePath) / (_showHidePath);
		this.StarsOpacity = alpha2 * 1;
		
		SetGalaxySkyboxAlpha(alpha2);
		var angleFade = GetAngleFadeForTexture((cameraPosition - 10 * SunPos).normalized, transform.forward);

		// smooth fading for background
		var bgFade = 1.0f;

		// PSS 0.05 gives 0.5 here; the second term gives 0.5 at 1.5e8 from the sun and 1 within
		// 7.5e7, and the smaller of the two wins.
		var gfFade = 1.0f - Mathf.Clamp01(10 * PSS);
		var dist = 15.0e6f;
		var x = Vector3.Distance(cameraPosition, sunPos);
		
		var gfFade2 = Mathf.Clamp01(5 * dist / x);
		gfFade = Mathf.Min(gfFade, gfFade2);
		
		this.KuiperOpacity = StarsOpacity * bgFade * gfFade;

		// Skipped when jupiterPos is zero, which leaves the previous value; otherwise opacity is 1
		// up to four Jupiter distances from the sun and 0 beyond sixteen.
		if (jupiterPos != Vector3.zero)
		{
			var x1 = Vector3.Distance(cameraPosition, sunPos);
			var a = 4 * Vector3.Distance(jupiterPos, sunPos);
			var d = 3 * a;
			this.AsteroidsOpacity = 1 - Mathf.Clamp(x1 - a, 0, d) / d;
			this.AsteroidsOpacity *= bgFade * gfFade;
		}

		// Rises from 0 at distance 2e11 to 1 at 2.2e12.
		float alpha = Mathf.Clamp((cameraPosition.magnitude - _showGalaxyCamDistance), 0, _showHidePath) / (_showHidePath);
		this.GalaxyParticlesOpacity = alpha * 1;
		
		var color = renderer.material.color;
		// bump coficient
		color.a = Mathf.Max((angleFade - 0.1f)*0.5f*alpha*alpha, 0);
		renderer.material.color = color;
		var visible = (color.a > 0.0f);
		if (renderer.enabled != visible)
			renderer.enabled = visible;
	}

	public void OnDestroy()
	{
	}

	~GalaxyModel()
	{
	}
}
