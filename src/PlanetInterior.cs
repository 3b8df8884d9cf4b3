/*
 * Shows a cut-away interior model for its owner planet and animates it open and shut.
 * LaunchAnimation builds the model from a Resources prefab on first use, gives its shell the
 * planet's MainMaterial and plays one clip forward to open or backward to close. CloseIfNeeded,
 * polled, tears it down once a backward play reaches the start. Rotate keeps it aligned with the
 * surface.
 */
using UnityEngine;

public class PlanetInterior {
	public const string _interiorAnimationName = "Default Take";
	private Transform _interiorTransform;
	private Animation _interiorAnimation;
	private GameObject _interior;
	private GameObject _interiorOuter;
	private GameObject _interiorOuterSector;
	private int _interiorOuterMaterialIndex = -1;
	public bool IsInteriorOn;
	public bool IsInteriorOnTarget;
	public Planet ownerPlanet;
	
	/// <summary>
	/// Builds only for an open request while IsInteriorOnTarget is set; a close before any build
	/// and a missing prefab both return silently.
	/// </summary>
	public void LaunchAnimation(bool on)
	{
		if (_interiorAnimation == null) {
			if (on && !IsInteriorOnTarget)
				return;
		}

		if (!on && _interiorAnimation == null)
			return;

		if (_interior == null)
		{
			string name = char.ToUpper(ownerPlanet.name[0]) + ownerPlanet.name.Substring(1);

			UnityEngine.Object prefab = Resources.Load ("PlanetSection/" + ownerPlanet.name + "/dissection");
			if (prefab == null)
			{
				return;
			}
			_interior = (GameObject)UnityEngine.Object.Instantiate (prefab);
			_interiorTransform = _interior.transform;
			_interiorTransform.parent = ownerPlanet.TiltTransform;
			_interiorTransform.localPosition = Vector3.zero;
			_interiorTransform.localScale = ownerPlanet.SurfaceTransform.localScale;
			_interiorTransform.localRotation = ownerPlanet.SurfaceTransform.localRotation;

			_interiorOuter = _interior.transform.FindChild (name).gameObject;
			_interiorOuterSector = _interior.transform.FindChild (name + "_Outer_Sector").gameObject;

			// Only the first material whose name contains "Outer" is swapped; the array is
			// assigned back for the swap to take effect.
			Material[] mats = _interiorOuter.renderer.materials;
			for (int i = 0; i < mats.Length; i++)
			if (mats[i].name.Contains ("Outer")) {
				_interiorOuterMaterialIndex = i; 
				break;
			}

			mats[_interiorOuterMaterialIndex] = ownerPlanet.MainMaterial;
			_interiorOuter.renderer.materials = mats;
			_interiorOuterSector.renderer.material = ownerPlanet.MainMaterial;
			_interiorAnimation = _interior.GetComponent<Animation>();
			// Playing, sampling at time 0 and stopping pose the model at its first frame.
			_interiorAnimation.wrapMode = WrapMode.Once;
			_interiorAnimation.Play();
			_interiorAnimation[_interiorAnimationName].normalizedTime = 0.0f;
			_interiorAnimation.Sample();
			_interiorAnimation.Stop();
		}

		if (on)
		{
			IsInteriorOn = true;
			ownerPlanet.UpdateVisibilities ();
		}
		else if (_interiorAnimation && !_interiorAnimation.isPlaying) 
		{
			// A stopped clip restarts from the end, so speed -1 plays back to the start; mid-play
			// it reverses from the current time.
			_interiorAnimation[_interiorAnimationName].normalizedTime = 1.0f;
		}
		AnimationClip anim = _interiorAnimation.GetClip(_interiorAnimationName);
		anim.wrapMode = WrapMode.Once;
		_interiorAnimation[_interiorAnimationName].speed = !on ? -1 : 1;
		_interiorAnimation.Play(_interiorAnimationName);
	}
	
	public void CloseIfNeeded()
	{
		if (IsInteriorOn && _interiorAnimation != null && _interiorAnimation[_interiorAnimationName].speed < 0.0f && _interiorAnimation[_interiorAnimationName].normalizedTime <= 0.0f)
		{
			Close();
		}
	}
	
	public void Rotate()
	{
		if (_interiorTransform != null)
		{
			_interiorTransform.rotation = ownerPlanet.SurfaceTransform.rotation;
		}
	}
	
	/// <summary>
	/// The next open builds the model anew.
	/// </summary>
	public void Close()
	{
		_interiorAnimation[_interiorAnimationName].normalizedTime = 0.0f;
		_interiorAnimation[_interiorAnimationName].speed = 1.0f;
		_interiorAnimation.Sample();
		_interiorAnimation.Stop(_interiorAnimationName);
		IsInteriorOn = false;
		
		MonoBehaviour.DestroyObject(_interior);
		_interior = null;
		_interiorOuter = null;
		_interiorTransform = null;
		_interiorOuterSector = null;

		ownerPlanet.UpdateVisibilities ();
	}

	public bool IsVisible() { return _interiorOuter != null; }
}
