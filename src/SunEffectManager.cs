/*
 * Lazily created singleton that tracks which sun or star a surface effect follows, along with its
 * main color, glow color and blur flag, and tells listeners through two events. The Activate
 * methods enable the effect only when FeaturesAvailability.UseHighPerformanceStars is true and
 * otherwise force it off. SetSurfaceEffectParams takes the same arguments as ObjectChanged, so a
 * handler can pass them straight to a SunSurfaceEffect.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class SunEffectManager 
{
	#region Singleton
	static SunEffectManager _instance = null;
	#endregion

	#region Events
	public event Action<Transform, Color, Color, bool> ObjectChanged;
	public event Action<bool> EffectActive;
	#endregion
	
	#region Fields
	bool effectEnabled = false;
	#endregion
	
	#region Properties
	public Planet EffectPlanet 
	{
		get { return _effectPlanet; }
		private set { _effectPlanet = value; }
	}
	Planet _effectPlanet;
	
	public Transform CurrentTransform 
	{
		get { return _currentTransform; }
		private set { _currentTransform = value; }
	}
	Transform _currentTransform;

	public Color MainColor 
	{
		get { return _mainColor; }
		private set { _mainColor = value; }
	}
	Color _mainColor;

	public Color GlowColor 
	{
		get { return _glowColor; }
		private set { _glowColor = value; }
	}
	Color _glowColor;
	
	public bool BlurEnabled 
	{
		get { return _blurEnabled; }
		private set { _blurEnabled = value; }
	}
	bool _blurEnabled;
	
	public bool EffectEnabled 
	{
		get { return effectEnabled; }
		// EffectActive fires on every assignment, including repeats of the same value.
		private set 
		{
			effectEnabled = value;
			if (EffectActive != null) EffectActive(effectEnabled);
		}
	}
	#endregion
	
	#region Accessors
	public static SunEffectManager Instance 
	{
		get 
		{
			if (_instance == null) 
			{
				_instance = new SunEffectManager();
			}
			return _instance;
		}
	}
	#endregion
	
	#region Constructors && Destructors
	SunEffectManager ()
	{
		EffectEnabled = false;
		if (FeaturesAvailability.UseHighPerformanceStars) 
		{
			return;
		} else 
		{
			EffectEnabled = false;
		}
	}
	
	~SunEffectManager () 
	{
	}
	#endregion
	
	#region Public methods
	public void ActivateWithSun(Planet sun) 
	{
		if (FeaturesAvailability.UseHighPerformanceStars == false) 
		{
			EffectEnabled = false;
			return;
		}

		EffectEnabled = true;
		
		// ObjectChanged fires only when the target differs from the current one and a listener is
		// attached; with no listener only EffectPlanet changes and the colors stay as they were,
		// so passing the same planet later raises nothing.
		if (EffectPlanet != sun) {
			EffectPlanet = sun;
			if (ObjectChanged != null) 
			{
				Color mainColor = new Color(1f, 173 / 255f, 82 / 255f, 70 / 255f);
				MainColor = mainColor;
				GlowColor = mainColor;
				BlurEnabled = true;
				ObjectChanged(EffectPlanet.SurfaceTransform, mainColor, mainColor, BlurEnabled);
			}
		}
	}
	
	public void ActivateWithStar(Planet star) 
	{
		if (FeaturesAvailability.UseHighPerformanceStars == false) 
		{
			EffectEnabled = false;
			return;
		}

		EffectEnabled = true;
		
		if (EffectPlanet != star) {
			EffectPlanet = star;
			if (ObjectChanged != null) 
			{
				// Dividing by 4 also divides alpha, which is then set to a fixed value: a
				// TargetColor of (1, 0.8, 0.4, 1) gives a glow tint of (0.25, 0.2, 0.1) with that
				// alpha.
				Color tintColor = EffectPlanet.TargetColor / 4f;
				tintColor.a = 0.3019608f;
				MainColor = EffectPlanet.TargetColor;
				GlowColor = tintColor;
				BlurEnabled = false;
				ObjectChanged(EffectPlanet.SurfaceTransform, EffectPlanet.TargetColor, tintColor, BlurEnabled);
			}
		}
	}
	
	/// <summary>
	/// EffectPlanet is kept, so activating again with the same planet raises EffectActive but not
	/// ObjectChanged.
	/// </summary>
	public void Deactivate() 
	{
		EffectEnabled = false;
	}
	#endregion
	
	#region Static methods
	public static void SetSurfaceEffectParams(SunSurfaceEffect effect, Transform sunTransform, Color sunColor, Color glowTint, bool blurEnabled) 
	{
		effect.sunTransform = sunTransform;
		effect.sunColor = sunColor;
		effect.glowTint = glowTint;
		effect.enableBlur = blurEnabled;
	}
	#endregion
}
