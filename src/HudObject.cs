/*
 * Drives one planet's on-screen marker: a child "target" with a "caption" text, optional left and
 * right copies for stereo, or an entry in a shared point list. Construct runs first and caches
 * these children and the owner planet that later calls read. Each frame, FixUpdate fades the
 * marker as the planet grows on screen, colors it and any copies, and places them through the
 * camera manager's screen conversions. It also sets the caption's fade and offset.
 * UpdateVisibility switches the marker on or off only when its state differs.
 */
using Evrerel.Lib;
using UnityEngine;

public class HudObject : MonoBehaviour
{
    public void Construct(Planet owner)
    {
		usePoints = false;
		if (_hudTargetObject == null)
		{
			// Needs a child named "target"; these lookups run only while the cached fields are
			// empty.
			_hudTargetObject = transform.Find("target").gameObject;
		}
		if (_captionTransform == null)
		{
			_captionTransform = transform.Find ("target/caption");
			if (_captionTransform)
			{
				GameObject caption = _captionTransform.gameObject;
				_captionMaterial = caption.renderer.material;
				_caption = caption.GetComponent<TextMesh>();
				// Example: size 1, font size 20 and pixel scale 2 give 1 / 20 * 10 * 2 = 1.
				_caption.characterSize = _caption.characterSize / _caption.fontSize*10*Utils.PixelScale(1);
				// Base vertical offset, later used as the upper limit for the caption's position
				// in FixUpdate.
				_captionOffsetY = _captionTransform.localPosition.y;
			}
		}

		if (_caption != null)
		{
			_caption.text = Localization.Localize(name);
		}
		
		_owner = owner;
		
		if (usePoints)
		{
			// Index of the entry appended next to the three parallel lists; the entry starts fully
			// transparent and hidden.
			_pointIndex = PlanetLoader.Points.Count;
			PlanetLoader.Points.Add(_owner.LastPosition);
			Color color = _owner.TargetColor;
			color.a = 0;
			PlanetLoader.Colors.Add(new ColorByte(color));
			PlanetLoader.Sizes.Add(100000);
			if (_hudTargetObject)
			{
				_hudTargetObject.SetActive(false);
			}
			if (_hudTargetObjectL)
			{
				_hudTargetObjectL.SetActive(false);
				_hudTargetObjectR.SetActive(false);
			}
			_hidden = true;
		}
    }

	GameObject CloneTarget()
	{
		if (_hudTargetObject == null)
			return null;
		var result = (GameObject)Instantiate(_hudTargetObject);
		result.transform.parent = _hudTargetObject.transform.parent;
		// A copy of an inactive target is kept inactive too.
		if (!_hudTargetObject.activeSelf)
		{
			result.SetActive(false);
		}
		return result;
	}

	/// <summary>
	/// Makes the left and right HUD copies on separate layers for each eye; disabling destroys
	/// them. Enabling again while the copies exist keeps them.
	/// </summary>
	public void SetStereoModeTV(bool enabled)
	{
		{
			if (!usePoints)
			{
				if (enabled)
				{
					if (_hudTargetObject != null && _hudTargetObjectL == null)
					{
						_hudTargetObjectL = CloneTarget();
						_hudTargetObjectR = CloneTarget();
						_hudTargetObjectL.name = _hudTargetObject.name + "L";
						_hudTargetObjectR.name = _hudTargetObject.name + "R";
						_captionTransformL = _hudTargetObjectL.transform.Find ("caption");
						_captionTransformR = _hudTargetObjectR.transform.Find ("caption");
						Utils.SetLayerRecursively(_hudTargetObjectL, LayerMask.NameToLayer("HudL"));
						Utils.SetLayerRecursively(_hudTargetObjectR, LayerMask.NameToLayer("HudR"));
					}
				}
				else if (_hudTargetObject != null)
				{
					// Caption copies are cleared too, so FixUpdate skips them once the copies are
					// gone.
					_captionTransformL = null;
					_captionTransformR = null;
					Destroy(_hudTargetObjectL);
					_hudTargetObjectL = null;
					Destroy(_hudTargetObjectR);
					_hudTargetObjectR = null;
				}
			}
		}
	}

	Vector3 ConvertZ(Camera c, Vector3 v)
	{
		float near = c.nearClipPlane;
		float far = c.farClipPlane;
		
		// Maps z from -1..1 to near..far, capped at far - near; negative z gives -1. With near 1
		// and far 101, z 0.5 gives 76 and z 1 gives 100.
		float a = (far - near)/2;
		float b = (far + near)/2;
		
		if (v.z < 0)
		{
			v.z = -1;
		}
		else
		{
			v.z = a*v.z + b;

			float d = far - near;
			if (v.z > d)
				v.z = d;
		}
		return v;
	}
	
	public void UpdateVisibility(bool showTarget)
	{
		if (_hudTargetObject != null)
		{
			if (!usePoints)
			{
				if (_hudTargetObject.activeSelf != showTarget)
				{
					_hudTargetObject.SetActive(showTarget);
					if (_caption)
						_caption.gameObject.SetActive(_hudTargetObject.activeSelf);
					if (_hudTargetObjectL)
					{
						_hudTargetObjectL.SetActive(_hudTargetObject.activeSelf);
						_hudTargetObjectR.SetActive(_hudTargetObject.activeSelf);
					}
				}
			}
			else
			{
				// Point mode acts only on a change; either way the point's alpha goes to 0, and
				// FixUpdate writes a visible color only while the point is not hidden.
				if (_hidden == showTarget)
				{
					_hidden = !showTarget;
					Color color = _owner.TargetColor;
					color.a = 0;
					SolarSystem.Instance.pointsManager.hudPointsData.SetPointColor(_pointIndex, color);
				}
			}
		}
	}

	public Vector3 HudPosition {
		get {
			return this._lastHudPosition;
		}
	}

	/// <summary>
	/// Screen position from the last FixUpdate that reached the camera manager; HudPosition returns
	/// it.
	/// </summary>
	Vector3 _lastHudPosition;
	float _hudFadeTarget = 1;
	float _hudFade = 1;

	public void FixUpdate(float visibility)
	{
		if (_hudTargetObject != null && (_hidden == false))
		{
			float visibility_ = visibility;
			float screenSize = _owner.PlanetScreenSize;
			Color hudColor = _owner.TargetColor;
			
			// The marker fades out once the planet's screen size reaches Planet.LOD[0]; fading out
			// uses speed 2 and fading in uses 4, times deltaTime.
			_hudFadeTarget = (screenSize >= Planet.LOD [0]) ? 0 : 1;
			
			if (_hudFade != _hudFadeTarget)
			{
				float fadeSpeed = _hudFadeTarget != 1 ? 2 : 4;
				MathEx.go_to(ref _hudFade, _hudFadeTarget, fadeSpeed * Time.deltaTime);
			}
			
			visibility_ = visibility * _hudFade;

			Color fc = new Color(hudColor.r,hudColor.g,hudColor.b, visibility_  );
			_hudTargetObject.renderer.material.color = fc;
			
			if (_hudTargetObjectL)
			{
				_hudTargetObjectL.renderer.material.color = fc;
				_hudTargetObjectR.renderer.material.color = fc;
			}
			
			if (SolarSystem.Instance != null && SolarSystem.Instance.pointsManager != null && SolarSystem.Instance.pointsManager.hudPointsData != null)
			{
				// Stays -1 unless Construct registered a point.
				if (_pointIndex != -1)
				{
					var position = _owner.LastPosition;
					SolarSystem.Instance.pointsManager.hudPointsData.SetPointColor(_pointIndex, fc);
					SolarSystem.Instance.pointsManager.hudPointsData.SetPointPosition(_pointIndex, position);
				}

				var planetarium = SolarSystem.Instance.SolarCameraManager;
				// The main marker and the left and right copies each get their own camera's screen
				// position.
				_lastHudPosition = planetarium.MainToScreen(_owner.LastPosition);
				_hudTargetObject.transform.localPosition = _lastHudPosition;
				if (_hudTargetObjectL)
				{
					_hudTargetObjectL.transform.localPosition = planetarium.LeftToScreen(_owner.LastPosition);
					_hudTargetObjectR.transform.localPosition = planetarium.RightToScreen(_owner.LastPosition);
				}
			}
			
			if (_caption)
			{
				var captionVisibility = visibility;
				Color changingColor = _owner.CaptionColor;
				
				if (_owner.Selected)
				{
					// For a selected planet, the caption also fades along with the marker.
					captionVisibility = Mathf.Min(_hudFadeTarget,captionVisibility);
				}
				
				if ((!SolarSystem.Instance) || !SolarSystem.Instance.IsPlanetMode)
					captionVisibility = 0;
				
				MathEx.go_to(ref _captionFade, captionVisibility, 2 * Time.deltaTime);
				
				_captionMaterial.color = new Color(changingColor.r, changingColor.g, changingColor.b, changingColor.a*_captionFade);
				
				float captionOffsetY = _captionOffsetY;
				if (_owner.LODIndex >= 0)
				{
					float height = Screen.height;
					if (SolarSystem.Instance)
					{
						var planetarium = SolarSystem.Instance.SolarCameraManager;
						height = Mathf.Min(planetarium.HudCameraPixelHeight, planetarium.HudCameraPixelWidth);
					}
					// Keeps the caption below the planet's disk: screen size 0.2 at height 1000
					// gives -100, which is lower than a base of -20, so -100 wins.
					captionOffsetY = Mathf.Min(-screenSize*height/2, captionOffsetY);
				}
				_captionTransform.localPosition = Vector3.up*(captionOffsetY);

				if (_captionTransformL)
				{
					_captionTransformL.localPosition = Vector3.up*(captionOffsetY);
					_captionTransformR.localPosition = Vector3.up*(captionOffsetY);
				}
			}
		}
	}
	
	#region private fields
	
	GameObject _hudTargetObject;
	GameObject _hudTargetObjectL;
	GameObject _hudTargetObjectR;
	
	Transform _captionTransformL;
	Transform _captionTransformR;
	
	Planet _owner = null;
	
	bool _hidden = false;
	
	private TextMesh _caption;
	private Transform _captionTransform;
	private Material _captionMaterial;
	
	/// <summary>
	/// Eased toward the caption's target visibility at speed 2, times deltaTime.
	/// </summary>
	private float _captionFade;
	private float _captionOffsetY;
	
	#endregion
	
	public bool usePoints = true;
	
	int _pointIndex = -1;
}
