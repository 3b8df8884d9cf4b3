/*
 * Drives one body of the simulated solar system: it places the body along its trajectory, orients
 * and scales it, picks mesh and texture detail from its size on screen, and runs its optional
 * rings, atmosphere, comet emitters, high-detail surface, interior and atlas views. Init or
 * ReinitStar store the body's data, then Construct or ReconstructStar find its child transforms
 * and SetMaterial builds the surface material. Move works out visibility and position and then
 * recurses into the children. MoveTarget recomputes camera distance, screen size, lighting and
 * blur, and Unity's per-frame Update chooses a texture size and requests textures from the shared
 * reference-counted TextureManager. In anaglyph stereo the surface, rings and atmosphere get
 * right-eye copies on layer 21 beside the left-eye originals on layer 20, and later updates mirror
 * state onto the copies when they exist.
 */
using System;
using System.Collections.Generic;
using SSystem;
using UnityEngine;
using Evrerel;
using Evrerel.Lib;
using Evrerel.SolarWalk;
using Evrerel.Space;
using Evrerel.Space.Planets;

using Math = System.Math;
using Object = UnityEngine.Object;

public class Planet : MonoBehaviour, IInfoObject
{
	/// <summary>
	/// Kept in the same order as TextureKind and sized to TEXTURE_COUNT. Each entry gives a
	/// material property name through TexturePropertyName and is also the kind string passed to
	/// PlanetUtils.GetTextureName.
	/// </summary>
	static string[] _textureString = new string[] { "Main", "Night", "Clouds", "Bump", "Gloss" };
	/// <summary>
	/// Unit scale and zero offset, applied in SetMaterial to the main texture and to the bump and
	/// gloss slots when the shader has them.
	/// </summary>
	static Vector2 _textureScaleVector = new Vector2(1f, 1f);
	static Vector2 _textureOffsetVector = new Vector2(0.0f, 0f);

	#region lod
	/// <summary>
	/// Every per-kind array below is indexed 0 to 4 by loops bounded by this constant, so it must
	/// match the length of _textureString.
	/// </summary>
	public const int TEXTURE_COUNT = 5;

	public Color OrbitColor;
	
	public Mesh[] MeshLods;
	public GameObject POIs;
	public enum TextureKind
	{
		Surface,
		Night,
		Clouds,
		Bump,
		Gloss
	}


	/// <summary>
	/// Screen-size thresholds for mesh detail. UpdateLod takes the index of the last threshold that
	/// PlanetScreenSize has reached: 0.1 reaches 0.05 but not 0.15, giving index 1, while anything
	/// under 0.015 gives -1, which hides the surface. LOD[0] and the last entry are also used as
	/// cut-offs for satellites, protos and orbit fading.
	/// </summary>
	public static float[] LOD = new float[4] { 0.015f, 0.05f, 0.15f, 0.25f };	// COOL =-)

	/// <summary>
	/// Pixel thresholds used by Update: the texture index rises while the planet's on-screen pixels
	/// exceed pixelFactor times the entry.
	/// </summary>
	public static int[] TexLOD = new int[4] { 256, 512, 1024, 2048 };	// COOL =-)
	/// <summary>
	/// Texture sizes requested from the texture manager and used as the size key for AddRef and
	/// RemoveRef, indexed by the chosen texture index.
	/// </summary>
	static int[] TextureDesiredSizes = new int[] { 256, 512, 1024, 2048 };
	
	public static float TARGET_SCREEN_SIZE = 0.5f;
	#endregion

	#region orbit
	/// <summary>
	/// Bounds for the orbit-size to camera-distance ratio in CalculateSelfVisibility. Below 0.5 a
	/// child fades linearly and reaches 0 at 0.2: a ratio of 0.35 gives 1 - 0.15 / 0.3 = 0.5. The
	/// upper fade applies only when _orbitDisappearMaxB is positive.
	/// </summary>
	private static float _orbitDisappearMinB = 0.5f, _orbitDisappearMin = 0.20f, _orbitDisappearMaxB = 0.0f, _orbitDisappearMax = 0.0f;
	#endregion

	#region surface
	/// <summary>
	/// Minimum PlanetScreenSize at which UpdateVisibilities may switch the high-detail surface on.
	/// </summary>
	public static float HiSurfaceLOD = 0.9f;

	/// <summary>
	/// The "Tilt" child, detached in Construct to sit beside this object. It carries the body's
	/// position (_lastPosition), rotation and scale, and the surface, rings, atmosphere, POIs and
	/// high-detail surface hang beneath it.
	/// </summary>
	private Transform _tiltTransform;
	private GameObject _tiltObject;
	public HudObject Hud;

	/// <summary>
	/// Multiplies the rotation period used for the clouds offset, so with 4 the clouds turn once
	/// every four rotation periods.
	/// </summary>
	public float CloudsRotationSpeedFactor = 4;
	/// <summary>
	/// Scales the camera distance beyond which Move lets a non-satellite orbit line fade in.
	/// </summary>
	public float FadeOrbitVisibilityCoef = 1;

	// для сопра

	public float camD;
	/// <summary>
	/// Base tail particle size and velocity; UpdateCometParameters multiplies both by coefSize.
	/// </summary>
	public float tailSizeO;
	public float tailVelocityO;
	public float tailSize;
	public float tailVelocity;
	/// <summary>
	/// UpdateCometParameters takes the log of the camera distance (camD) and passes it with these
	/// two tables to MathEx.Interpolate to get coefSize, which scales tail size and velocity.
	/// </summary>
	public float[] tailD;
	public float[] tailV;

	/// <summary>
	/// Two emitter sets: the plain pair is used outside orrery mode and the Orrery pair in it, and
	/// UpdateCometParameters enables one set at a time. Move also hides any body with a non-null
	/// pEm unless it is selected.
	/// </summary>
	public ParticleEmitter pEm;
	public ParticleEmitter pEmTail;
	public ParticleEmitter pEmOrrery;
	public ParticleEmitter pEmTailOrrery;
	public ParticleRenderer pRen;

	public GameObject smoke;
	public GameObject tail;
	public GameObject smokeOrrery;
	public GameObject tailOrrery;


	private Transform _cometSmokeTransform;

	/// <summary>
	/// A selected body keeps a tiny nonzero visibility, is exempt from the comet and dwarf hiding
	/// in Move, and drives the high-detail surface without a draw limit.
	/// </summary>
	public bool Selected = false;
	/// <summary>
	/// Created only by HiSurfaceConstruct for four named bodies when the device supports it; stays
	/// null otherwise, which HiSurfExists checks.
	/// </summary>
	private HiSurface _hiSurface;
	/// <summary>
	/// Layer index returned by HiSurface.AddLayer for clouds; -1 until such a layer is added.
	/// </summary>
	private int _cloudsLayerForHiSurface = -1;
	public Transform SurfaceTransform;
	private GameObject _surfaceTransformGameObject;

	/// <summary>
	/// Right-eye surface copy that exists only in anaglyph mode; every surface update checks it and
	/// mirrors onto it.
	/// </summary>
	private Transform _surfaceTransformRight;

	/// <summary>
	/// _orbitFade eases toward _orbitFadeTarget (0 or 1) in Move and scales the orbit line's alpha.
	/// </summary>
	private float _orbitFade = 1, _orbitFadeTarget = 1;
	public float MultOrbit = 1;
	public float BaseMultOrbit = 1;

	public bool ShowChild = true;

	/// <summary>
	/// Animated from 0 to 1 by the clip built in AnimateSurfaceRotationWithRotateQCoef; MoveTarget
	/// slerps the surface rotation from startQ to endQ by it.
	/// </summary>
	public float RotateQCoef = 0;
	public Quaternion startQ;
	public Quaternion endQ;
	public bool IsMainPlanet = false;
	public bool IsArtificialSatellite = false;
	public bool IsDwarfOrAsteroid = false;
	public bool IsStar = false;
	/// <summary>
	/// Filled by each child's Construct, which adds the child to its parent's Children.
	/// </summary>
	private List<Planet> _childrenPlanets = new List<Planet>();
	public string tle1, tle2;
	
	public Color CaptionColor;
	public Color TargetColor;
	public Color DetailColor;

	public float Radius;
	public float RealRadius;
	/// <summary>
	/// Range for the selected star's distance ratio: 0.5 maps to fully hidden and 1 to fully
	/// visible in CalculateSelfVisibility.
	/// </summary>
	private float _starD1 = 1, _starD2 = 0.5f;
	public Planet ParentPlanet = null;
	public float coefSize = 1;
	/// <summary>
	/// Replaced with coefSize * tailVelocityO whenever comet parameters are updated.
	/// </summary>
	public float tailVelocityCoef = -0.00611111f;

	public float RealRingsRadius;
	public float RingsRadius;
	private Transform _ringsTransform;
	private Renderer _ringsRenderer;
	/// <summary>
	/// Five ring materials, one per distance level; MoveTarget picks among them by how large the
	/// rings appear.
	/// </summary>
	private Material[] _ringsMaterial;
	private int _ringsMaterialIndex;
	private Shader _ringsShader;

	private Renderer _ringsRendererRight;
	private Material[] _ringsMaterialRight;

	/// <summary>
	/// Absolute rotations per second of simulated time, jdPerSecond / RotationPeriod. Set in
	/// MoveTarget and used to pick the blur level and to gate proto spawning.
	/// </summary>
	public float RotationPerSecond;

	/// <summary>
	/// Owned per-planet material; SetMaterial replaces it with a new instance and destroys the old
	/// one.
	/// </summary>
	public Material MainMaterial;
	public Material MainMaterialRight;

	/// <summary>
	/// Value from SolarSystem.GetCircleScreenSizeByDistance; Update multiplies it by the shorter
	/// screen side to get pixels, and it can exceed 1. Move sets it to 0 for hidden bodies.
	/// </summary>
	public float PlanetScreenSize = 0;
	public float LastCameraDistance = 0;
	private bool _isStereoAnaglyph = false;

	public GameObject raGroup;
	public GameObject atmFromSpace;
	public GameObject groundFromSpace;

	public Color AtmosphereColor;
	private Transform _atmosphereTransform;
	private Material _atmosphereMaterial;
	private Shader _atmosphereShader;

	private Material _atmosphereMaterialRight;
	private Transform _atmosphereTransformRight;

	/// <summary>
	/// _lastPosition is the body's scene position (parent position plus own offset);
	/// _lastMyPosition is the scaled offset from the parent alone.
	/// </summary>
	public Vector3 _lastPosition = new Vector3(0, 0, 0);
	public Vector3 _lastMyPosition = new Vector3(0, 0, 0);

	/// <summary>
	/// For stars, the alpha pushed to the star point cloud at StarIndex, so the point fades as the
	/// mesh appears.
	/// </summary>
	public float pointAlpha = 1.0f;
	public int StarIndex = -1;

	private Collider _surfaceCollider = null;
	#endregion

	#region surface_material
	public Color CloudsColor = Color.white;
	public float MultRadius=1;			// множитель для орбит (1 - реал)
	public float BaseGlobalMultiplier = 1;// множитель для орбит - искажение (изменение GlobalMultiplier понимается как изменение орбит)
	public float LocalMultiplier = 1;	// множитель для радиуса (искажения реальных размеров без влияния на орбиты)
	public float GlobalMultiplier = 1;		// множитель для орбит и для радиуса (глобальное изменение реального размера, не реального - (реальный тоже будет отличаться))
	/// <summary>
	/// Per kind, "current" is the texture on the material that holds a manager reference, and "new"
	/// is what Update last asked for; index -1 means none. SetPlanetTexture promotes new to
	/// current.
	/// </summary>
	string[] _currentTextureName = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
	int[] _currentTextureIndex = new int[]		{ -1,			-1,			-1,			-1,				-1,};
	private string[] _newTextureName =  new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
	private int[]	_newTextureIndex = new int[]		{ -1,	-1,	-1,	-1,	-1,};

	/// <summary>
	/// Last texture size index chosen; -1 makes the first Update request textures.
	/// </summary>
	private int _texIndex = -1;

	/// <summary>
	/// Current mesh level; -1 means no mesh level, which keeps the surface inactive.
	/// </summary>
	public int _currentLODIndex = -1;


	/// <summary>
	/// Entry 0 stays true; entries 1 to 4 are set by SetMaterial from whether the shader has that
	/// texture property.
	/// </summary>
	private bool[] _hasTexture		= new bool[]    {true,	false,			false,			false,			false,			};
	/// <summary>
	/// True while a requested texture was not yet available; CheckTextures keeps retrying those
	/// kinds.
	/// </summary>
	private bool[] _needTexture		= new bool[TEXTURE_COUNT];

	public static TextureManager tManager = TextureManager.Instance;

	public string ShaderString = "Surface/Planet";
	public string ShaderStringFor3DAnaglyph = string.Empty;
	public float _atmosphereThicknessRatio = 6;

	/// <summary>
	/// Starts nonzero so checks against 0 treat the body as visible until Move first stores a
	/// combined visibility.
	/// </summary>
	private float _lastCombinedVisibility = 1.1f;

	private bool _hasLightPos, _hasSunDirection;
	/// <summary>
	/// 0 when sharp, 1 or 2 under faster rotation; any nonzero value strips bump and gloss from the
	/// shader.
	/// </summary>
	private int _currentBlurIndex;
	private bool _blurIndexChanged = false;
	private bool _materialChanged = false;
	#endregion

	#region planet_interior
	public string TextureBaseName;
	/// <summary>
	/// Proto spawn timer. The first limit is tiny so the first burst comes almost at once; after
	/// each burst Update sets a new random limit between 1.0 and 1.35 seconds.
	/// </summary>
	private float timeProtoLimit = 0.001f;
	public bool HasProtos;
	public Transform protosTransform;

	private float timeProto = 0.0f;

	private ProtoStorage protoStorage;
	PlanetInterior planetInterior = new PlanetInterior();
	#endregion

	#region trajectory
	private PlanetTrajectory _trajectory;
	#endregion

	#region atlas
	public Boolean IsAtlasOnTarget = false;
	public PlanetAtlas atlas;
	public PlanetTrajectory TrajectoryBookmarkSafe;
	public string POIName = "Mendeleev";
	public Vector3 POIloc = Vector3.forward;
	string title;
	public float latAngle;
	public float lonAngle;
	public int POIIndex;
	#endregion

	public float maxJDPerSecond = 300;
	/// <summary>
	/// Overwritten to 1.8 in Construct when vertex programs are supported and to 1.3 in
	/// HiSurfaceConstruct; read through MinCameraDistanceToPlanet.
	/// </summary>
	public float minCameraDistanceToPlanet = 0.05f;

	/// <summary>
	/// Report if surface (not interior and not hi-surface) is active or planet is at interior
	/// </summary>
	public bool IsAnySurfaceVisible
	{
		get
		{
			// activeSelf is toggled by SetSurfaceActivity, which turns it off while the interior
			// is shown, hence the second check.
			return gameObject.activeSelf || planetInterior.IsVisible();
		}
	}

	public float MinCameraDistanceToPlanet
	{
		// In a planetarium launch, natural bodies cap the minimum at 2.0: a stored 1.8 stays 1.8,
		// a larger value drops to 2.0.
		get { return (ExternalFunctions.PlanetariumLaunch() && !this.IsArtificialSatellite) ? Mathf.Min(2.0f, minCameraDistanceToPlanet) : minCameraDistanceToPlanet; }
	}

	public Transform TiltTransform
	{
		get { return _tiltTransform; }
	}

	public PlanetTrajectory Trajectory
	{
		get { return _trajectory; }
		set
		{
			_trajectory = value;
			// Attaches the "Line" child's GLLine to the new trajectory, as Construct does, so the
			// orbit line keeps rendering.
			Transform lineTransform = gameObject.transform.Find("Line");
			if (lineTransform != null)
				_trajectory.OrbitRenderer = lineTransform.gameObject.GetComponent<GLLine>();
		}
	}

	public void GetCurrentTLE(ref string tle1, ref string tle2)
	{
		tle1 = this.tle1;
		tle2 = this.tle2;
	}

	/// <summary>
	/// Aims a satellite's tilt at where it will be one hundredth of an orbit later, with "up"
	/// toward the parent; only while it has a mesh level or is selected.
	/// </summary>
	public void RotateArt(Vector3 delta, double jd)
	{
		if (!IsArtificialSatellite)
			return;

		if (LODIndex >= 0 || Selected)
		{
			// Points from the satellite's last position to the parent's surface position.
			Vector3 up = ParentPlanet.SurfaceTransform.position - _lastPosition;
			// Same scaling as the body's positions, then offset to the parent's surface position
			// so target and satellite share a frame.
			Vector3 target = _trajectory.GetSplinedPosition(jd + _trajectory.OrbitPeriod / 100.0) * LocalMultiplier * GlobalMultiplier
				+ ParentPlanet.SurfaceTransform.position;
			_tiltTransform.LookAt(target, up);
		}
	}

	/// <summary>
	/// Maps a kind index to its shader property: 0 gives "_MainTex", 3 gives "_BumpTex".
	/// </summary>
	static string TexturePropertyName(int kind)
	{
		return "_" + _textureString[kind] + "Tex";
	}

	// при размытии (быстром вращении) bump и gloss не используются
	string StripDetailTextures(string shaderName)
	{
		// Only the first "Bump" and "Gloss" are cut, and only while blurred: "Surface/PlanetBump"
		// with blur 1 becomes "Surface/Planet".
		if (_currentBlurIndex != 0)
		{
			if (shaderName.Contains("Bump"))
				shaderName = shaderName.Remove(shaderName.IndexOf("Bump"), 4);
			if (shaderName.Contains("Gloss"))
				shaderName = shaderName.Remove(shaderName.IndexOf("Gloss"), 5);
		}
		return shaderName;
	}

	/// <summary>
	/// Splits the surface material into left and right eye copies using the "_L" and "_R" shader
	/// variants. It needs _surfaceTransformRight to exist, which SetStereoModeAnaglyph ensures
	/// first.
	/// </summary>
	public void UpdateMaterialsForAnaglyph()
	{
		string shaderName;
		if (ShaderStringFor3DAnaglyph.Length > 0)
		{
			shaderName = ShaderStringFor3DAnaglyph;
			// The true flag keeps SetMaterial from calling back into this method.
			SetMaterial(shaderName, true);
		}
		else
		{
			shaderName = MainMaterial.shader.name;
		}

		shaderName = StripDetailTextures(shaderName);

		// The copy is taken before the shader swap so both eyes start with the same properties and
		// textures.
		MainMaterialRight = new Material(MainMaterial);
		MainMaterial.shader = Shader.Find(shaderName + "_L");
		MainMaterialRight.shader = Shader.Find(shaderName + "_R");

		for (int i = 0; i < TEXTURE_COUNT; i++)
		{
			if (_hasTexture[i])
				MainMaterialRight.SetTexture(TexturePropertyName(i), MainMaterial.GetTexture(TexturePropertyName(i)));
		}

		_surfaceTransformRight.renderer.sharedMaterial = MainMaterialRight;
	}

	/// <summary>
	/// Restores the single-eye shader. _isStereoAnaglyph is already false here, so the SetMaterial
	/// call does not route back into the anaglyph path.
	/// </summary>
	public void UpdateMaterialsFromAnaglyph()
	{
		string shaderName = StripDetailTextures(ShaderString);

		if (ShaderStringFor3DAnaglyph.Length > 0)
			SetMaterial(shaderName, false);

		MainMaterial.shader = Shader.Find(shaderName);
		_surfaceTransformGameObject.renderer.sharedMaterial = MainMaterial;
	}

	/// <summary>
	/// Builds a fresh material from the named shader, records which texture kinds and lighting
	/// properties it has, and carries over textures the old material also had. It then sets
	/// _materialChanged so the next Update requests textures for every kind. If the shader is
	/// missing it logs and returns with the old material kept, though _materialChanged is still
	/// set.
	/// </summary>
	public void SetMaterial(string currentShaderString, bool stopUpdateMaterials)
	{
		_materialChanged = true;

		// A non-star named "sun" re-picks its texture base on every call, depending on the
		// high-performance star flag and stereo mode.
		if (name == "sun" && !IsStar)
			TextureBaseName = (FeaturesAvailability.UseHighPerformanceStars && !_isStereoAnaglyph) ? "SunA" : "Sun";

		// Default texture base: "Sun" for stars, the raw name for satellites, otherwise the name
		// capitalized, so "mars" becomes "Mars".
		if (string.IsNullOrEmpty(TextureBaseName))
		{
			if (IsStar)
				TextureBaseName = "Sun";
			else
				TextureBaseName = IsArtificialSatellite ? name : char.ToUpper(name[0]) + name.Substring(1);
		}

		Material oldMaterial = MainMaterial;
		Shader shader = Shader.Find(currentShaderString);
		if (shader == null)
		{
			Debug.LogError("Shader < " + currentShaderString + " > not found for planet < " + name + " > ");
			return;
		}

		MainMaterial = new Material(shader);
		_hasLightPos = MainMaterial.HasProperty("_LightPos");
		_hasSunDirection = MainMaterial.HasProperty("_SunDirection");

		// Starts at 1 so the main texture kind always counts as present.
		for (int i = 1; i < TEXTURE_COUNT; i++)
			_hasTexture[i] = MainMaterial.HasProperty(TexturePropertyName(i));

		if (oldMaterial)
		{
			for (int i = 0; i < TEXTURE_COUNT; i++)
			{
				if (!_hasTexture[i])
					continue;

				string propertyName = TexturePropertyName(i);
				if (oldMaterial.HasProperty(propertyName))
				{
					MainMaterial.SetTexture(propertyName, oldMaterial.GetTexture(propertyName));
				}
				else
				{
					// The old material had no such slot, so this kind is marked as holding nothing
					// and the next request treats it as new.
					_currentTextureName[i] = string.Empty;
					_currentTextureIndex[i] = -1;
				}
			}
		}
		DestroyObject(oldMaterial);

		if (SurfaceTransform != null)
			_surfaceTransformGameObject.renderer.sharedMaterial = MainMaterial;

		MainMaterial.mainTextureScale = _textureScaleVector;
		MainMaterial.mainTextureOffset = _textureOffsetVector;

		if (_hasTexture[(int)TextureKind.Clouds])
			MainMaterial.SetColor("_CloudsCol", CloudsColor);

		if (_hasTexture[(int)TextureKind.Bump])
		{
			MainMaterial.SetTextureScale("_BumpTex", _textureScaleVector);
			MainMaterial.SetTextureOffset("_BumpTex", _textureOffsetVector);
		}

		if (_hasTexture[(int)TextureKind.Gloss])
		{
			MainMaterial.SetTextureScale("_GlossTex", _textureScaleVector);
			MainMaterial.SetTextureOffset("_GlossTex", _textureOffsetVector);
		}

		if (MainMaterial.HasProperty("_Color"))
			MainMaterial.color = TargetColor;

		// Darker tint from TargetColor: (0.8, 0.6, 0.5) gives (0.7, 0.3, 0.2), each channel
		// clamped at 0.
		if (MainMaterial.HasProperty("_BackColor"))
		{
			Color backColor = Color.white;
			backColor.r = Mathf.Clamp01(TargetColor.r - 0.1f);
			backColor.g = Mathf.Clamp01(TargetColor.g - 0.3f);
			backColor.b = Mathf.Clamp01(TargetColor.b - 0.3f);
			MainMaterial.SetColor("_BackColor", backColor);
		}

		// The stop flag is how UpdateMaterialsForAnaglyph keeps this from recursing.
		if (_isStereoAnaglyph && !stopUpdateMaterials)
			UpdateMaterialsForAnaglyph();
	}

	/// <summary>
	/// Returns false while any kind the shader uses is pending or empty on the material. An
	/// inactive object receives no Update, so it polls CheckTextures itself in that case.
	/// </summary>
	public bool TexturesPrepared()
	{
		for (int i = 0; i < TEXTURE_COUNT; i++)
		{
			if (_hasTexture[i] && (_needTexture[i] || MainMaterial.GetTexture(TexturePropertyName(i)) == null))
			{
				if (!gameObject.activeInHierarchy)
					CheckTextures();
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Retries pending kinds with GetTextureSimple; on success SetPlanetTexture adds the new
	/// reference and releases the previous one. Runs from Update, OnEnable and TexturesPrepared.
	/// </summary>
	private void CheckTextures()
	{
		for (int i = 0; i < TEXTURE_COUNT; i++)
		{
			if (_hasTexture[i] && _needTexture[i] && _newTextureName[i] != null && _newTextureIndex[i] != -1)
			{
				Texture texture = tManager.GetTextureSimple(_newTextureName[i], TextureDesiredSizes[_newTextureIndex[i]]);
				if (texture != null)
					SetPlanetTexture(texture, i, true);
			}
		}
	}

	~Planet()
	{
	}

	/// <summary>
	/// Releases the applied texture's reference, or when none was applied the still-pending
	/// request, then clears every texture slot on the material.
	/// </summary>
	void OnDestroy()
	{
		for (int i = 0; i < TEXTURE_COUNT; i++)
		{
			if (!string.IsNullOrEmpty(_currentTextureName[i]) && _currentTextureIndex[i] != -1)
				tManager.RemoveRef(_currentTextureName[i], TextureDesiredSizes[_currentTextureIndex[i]]);
			else if (_needTexture[i] && !string.IsNullOrEmpty(_newTextureName[i]) && _newTextureIndex[i] != -1)
				tManager.RemoveRef(_newTextureName[i], TextureDesiredSizes[_newTextureIndex[i]]);

			MainMaterial.SetTexture(TexturePropertyName(i), null);
		}
	}

	void OnEnable()
	{
		CheckTextures();
	}

	/// <summary>
	/// isNative means the texture came from the texture manager and is reference-counted. The new
	/// reference is added before the old one is released, so a texture kept across sizes is never
	/// dropped to zero references in between. Built-in textures add no reference, but still release
	/// the manager texture they replace.
	/// </summary>
	private void SetPlanetTexture(Texture t, int i, bool isNative)
	{
		if (isNative)
			tManager.AddRef(_newTextureName[i], TextureDesiredSizes[_newTextureIndex[i]]);

		MainMaterial.SetTexture(TexturePropertyName(i), t);
		_surfaceTransformGameObject.renderer.sharedMaterial = MainMaterial;

		if (_surfaceTransformRight)
		{
			MainMaterialRight.SetTexture(TexturePropertyName(i), t);
			_surfaceTransformRight.renderer.sharedMaterial = MainMaterialRight;
		}

		_needTexture[i] = false;

		if (_currentTextureName[i] != null && _currentTextureIndex[i] != -1)
			tManager.RemoveRef(_currentTextureName[i], TextureDesiredSizes[_currentTextureIndex[i]]);

		_currentTextureName[i] = _newTextureName[i];
		_currentTextureIndex[i] = _newTextureIndex[i];
	}

	/// <summary>
	/// Per frame: keep the high-detail surface's camera data current, switch shaders on a blur
	/// change, choose a texture size from screen pixels, request textures, retry pending ones, then
	/// spawn protos and refresh the atlas.
	/// </summary>
	void Update()
	{
		if (SurfaceTransform == null)
			return;

		if (HiSurfActive)
		{
			// Camera and light are filled in the first time a SolarSystem instance exists.
			if (_hiSurface.objCamera == null && SolarSystem.Instance)
			{
				_hiSurface.objCamera = SolarSystem.Instance.SolarCameraManager.MainCamera.camera;
				_hiSurface.objLight = SolarSystem.Instance.sun.gameObject.transform;
			}

			// Distance in planet radii: a camera 3 units from a body of Radius 1.5 gives 2.
			_hiSurface.distanceValue = (_tiltTransform.position - _hiSurface.objCamera.transform.position).magnitude / Radius;

			// While time runs and the body isn't selected, tile detail is limited to level 3.
			if (Selected || TimeMachineManager.JDPerSec == 0)
				_hiSurface.ResetDrawLevelLimit();
			else
				_hiSurface.SetDrawLevelLimit(3);
		}

		// Swaps to the stripped or full shader; SetMaterial then sets _materialChanged so textures
		// are re-requested below.
		if (_blurIndexChanged)
		{
			string shaderName = StripDetailTextures(ShaderString);
			if (shaderName != MainMaterial.shader.name)
				SetMaterial(shaderName, false);
		}

		// выбор размера текстуры по размеру планеты на экране
		float screenPixels = PlanetScreenSize * Mathf.Min(Screen.height, Screen.width);
		float pixelFactor = Evrerel.Device.IsTablet ? 1f : 1.5f;
		int texIndex = 0;
		while (texIndex < TexLOD.Length && screenPixels > pixelFactor * TexLOD[texIndex])
			texIndex++;

		// Passing every threshold leaves the index one past the end, so it is clamped to the
		// largest size.
		if (texIndex == TexLOD.Length)
			texIndex = TexLOD.Length - 1;

		// Without vertex programs the smallest size is used; when max-size textures aren't
		// allowed, 2048 drops to 1024.
		if (!FeaturesAvailability.SupportVertexProgram)
			texIndex = 0;
		else if (!FeaturesAvailability.AllowMaxSizeTextures && texIndex == 3)
			texIndex = 2;

		// Re-requests only when the size, blur or material changed; otherwise only CheckTextures
		// below runs.
		if (texIndex != _texIndex || _blurIndexChanged || _materialChanged)
		{
			_texIndex = texIndex;
			_blurIndexChanged = false;

			for (int i = 0; i < TEXTURE_COUNT; i++)
			{
				if (!_hasTexture[i])
					continue;

				Texture2D builtInTexture;
				// PlanetUtils.GetTextureName gives either a built-in texture, which is applied
				// without a manager reference, or a manager name; a null name means the body has
				// no texture of that kind.
				_newTextureName[i] = PlanetUtils.GetTextureName(TextureBaseName, _textureString[i], BlurIndex, out builtInTexture);

				if (builtInTexture != null)
				{
					SetPlanetTexture(builtInTexture, i, false);
					continue;
				}

				// A kind with no texture for this body is skipped; the later kinds are still
				// requested.
				if (_newTextureName[i] == null)
					continue;

				// Requests at the size chosen this frame; textureChanged below compares both name
				// and size with what is applied.
				_newTextureIndex[i] = _texIndex;

				bool textureChanged = _newTextureName[i] != _currentTextureName[i] || _newTextureIndex[i] != _currentTextureIndex[i];
				// A material change forces a request even for unchanged names, since the new
				// material only copied textures for kinds the old one had.
				if (_materialChanged || (textureChanged && _newTextureName[i] != null && _newTextureIndex[i] != -1))
				{
					Texture texture = tManager.GetTexture(_newTextureName[i], TextureDesiredSizes[_newTextureIndex[i]], null);
					if (texture != null)
						SetPlanetTexture(texture, i, true);
					else
						_needTexture[i] = true;
				}
			}

			_materialChanged = false;
		}

		CheckTextures();

		// Protos spawn only while the surface is shown in planet mode, the planet is large on
		// screen and rotating slowly.
		if (HasProtos && _surfaceTransformGameObject.activeSelf && SolarSystem.PlanetModeOn && PlanetScreenSize > 0.15f)
		{
			timeProto += Time.deltaTime;
			if (timeProto > timeProtoLimit && RotationPerSecond < 0.5f && PlanetScreenSize > LOD[0])
			{
				// Next(1, 4) gives 1 to 3 protos per burst, tinted 90% body colour and 10% detail
				// colour.
				int protoCount = SolarSystem.rnd.Next(1, 4);
				Color protoColor = 0.9f * TargetColor + 0.1f * DetailColor;
				for (int i = 0; i < protoCount; i++)
					protoStorage.ActivateProto(protoColor, protosTransform.transform);

				timeProto = 0.0f;
				timeProtoLimit = (float)SolarSystem.rnd.NextDouble() * 0.35f + 1.0f;
			}
		}

		if (atlas != null && IsAtlasOnTarget)
			atlas.UpdatePOIItems();
	}

	/// <summary>
	/// Instantiates and activates the prefab and returns its Planet component, or null when no
	/// prefab is given.
	/// </summary>
	public static Planet CreatePlanet(Object prefab)
	{
		if (prefab == null)
			return null;
		GameObject planetObject = (GameObject)GameObject.Instantiate(prefab);
		planetObject.SetActive(true);
		return planetObject.GetComponent<Planet>();
	}

	/// <summary>
	/// IsArtificialSatellite must already be set, since it picks the HUD prefab. Construct runs
	/// before SetMaterial, which assigns the material to the surface object Construct finds, and
	/// HiSurfaceConstruct comes last because it reads the _hasTexture flags SetMaterial sets.
	/// </summary>
	public void Init(Planet parent, String objectName, IBodyMath objectMath, float radius, Color allColor, Color atmosphereColor, float multRadius, float multOrbit, Boolean trajectory)
	{
		if (objectName != "pluto_b")
		{
			string prefabName = "HUD/" + (!IsArtificialSatellite ? "PlanetHUD" : "ASatHUD");
			GameObject hudObject = (GameObject)GameObject.Instantiate(Resources.Load(prefabName, typeof(GameObject)));
			this.Hud = hudObject.GetComponent<HudObject>();
			hudObject.name = objectName;
			hudObject.transform.parent = GameObject.Find("/hud").transform;

		}

		ParentPlanet = parent;
		AtmosphereColor = atmosphereColor;
		OrbitColor = allColor;
		CaptionColor = allColor;
		TargetColor = allColor;
		Radius = radius;
		RealRadius = radius;
		MultRadius = multRadius;
		MultOrbit = multOrbit;

		_trajectory = new PlanetTrajectory(objectName, objectMath, trajectory);

		name = objectName;
		if (parent != null)
		{
			// Children become siblings of the parent's object rather than nested in it; Move
			// places them from the parent's _lastPosition instead.
			gameObject.transform.parent = parent.gameObject.transform.parent;
		}
		else if (GameObject.Find("/planets") != null)
		{
			gameObject.transform.parent = GameObject.Find("/planets").transform;
		}
		else
		{
			gameObject.transform.parent = GameObject.Find("SolarAnimator/planets").transform;
		}

		// The object name must be set first: Construct and SetMaterial branch on it.
		Construct();
		SetMaterial(ShaderString, false);

		if (SurfaceTransform != null)
			HiSurfaceConstruct();
	}

	// at runtime the destroying object named "SomveNameX" is kept alive and this name is reassigned to the new object
	// so we need resetting method
	public void ReinitStar(Planet parent, String objectName, IBodyMath objectMath, float radius, Color allColor, Color atmosphereColor, float multRadius, float multOrbit, Boolean trajectory)
	{
		// Reuses the existing HUD, expects a non-null parent and calls ReconstructStar rather than
		// Construct, which would add this body to the parent's Children a second time.
		Hud.name = objectName;

		ParentPlanet = parent;
		AtmosphereColor = atmosphereColor;
		OrbitColor = allColor;
		CaptionColor = allColor;
		TargetColor = allColor;
		Radius = radius;
		RealRadius = radius;
		MultRadius = multRadius;
		MultOrbit = multOrbit;

		_trajectory = new PlanetTrajectory(objectName, objectMath, trajectory);

		name = objectName;
		
		gameObject.transform.parent = parent.gameObject.transform.parent;

		ReconstructStar();
		SetMaterial(ShaderString, false);
	}

	/// <summary>
	/// Builds the detailed atmosphere only for "earth", only when the feature is on, none exists
	/// yet and stereo anaglyph is off. Runs from Construct and when anaglyph is switched off.
	/// </summary>
	void CreateAtmosphere()
	{
		if (name != "earth")
			return;

		if (FeaturesAvailability.DrawEarthAtmosphere == false)
			return;

		if (raGroup != null) return;

		if (_isStereoAnaglyph) return;

		Object RealAtmosphere = Resources.Load("RealAtmosphere");
		raGroup = (GameObject)GameObject.Instantiate(RealAtmosphere);
		RealAtmosphere = null;

		raGroup.transform.parent = _tiltTransform;

		atmFromSpace = raGroup.transform.FindChild("AtmFromSpace").gameObject;
		groundFromSpace = raGroup.transform.FindChild("GroundFromSpace").gameObject;
		raGroup.SetActive(true);
		atmFromSpace.SetActive(true);
		groundFromSpace.SetActive(true);

		raGroup.transform.localPosition = Vector3.zero;
		raGroup.transform.localRotation = Quaternion.identity;
		raGroup.transform.localScale = Vector3.one;

		// Once the detailed atmosphere exists, the simple "Atmosphere" child (and its right-eye
		// copy) is destroyed and nulled, so MoveTarget's atmosphere code skips it.
		if (_atmosphereTransform)
		{
			_atmosphereTransform.gameObject.SetActive(false);
			Destroy(_atmosphereTransform.gameObject);
			_atmosphereTransform = null;

			if (_atmosphereTransformRight)
			{
				_atmosphereTransformRight.gameObject.SetActive(false);
				Destroy(_atmosphereTransformRight.gameObject);
				_atmosphereTransformRight = null;
			}

		}

	}

	/// <summary>
	/// Tears down the detailed atmosphere and resets the thickness ratio to its default of 6.
	/// </summary>
	void DestroyAtmosphere()
	{
		if (raGroup != null)
		{
			raGroup.SetActive(false);
			atmFromSpace.SetActive(false);
			groundFromSpace.SetActive(false);

			Destroy(atmFromSpace);
			atmFromSpace = null;

			Destroy(groundFromSpace);
			groundFromSpace = null;

			Destroy(raGroup);
			raGroup = null;

			Debug.Log("DESTROY ATMOSPHERE");

			_atmosphereThicknessRatio = 6;
		}
	}

	/// <summary>
	/// Write-only: toggles the detailed atmosphere parts when they exist, then recomputes
	/// visibilities.
	/// </summary>
	public bool ActiveAtmosphere
	{
		set
		{
			if (atmFromSpace != null && value != atmFromSpace.activeSelf)
				atmFromSpace.SetActive(value);
			if (groundFromSpace != null && value != groundFromSpace.activeSelf)
				groundFromSpace.SetActive(value);

			UpdateVisibilities();
		}
	}

	/// <summary>
	/// Adds a tiled high-detail surface for four named bodies on capable devices. It is created
	/// inactive; UpdateVisibilities switches it on. Earth gets one more detail level, a water mask
	/// and its own tile shader; a clouds layer is added when the material has clouds.
	/// </summary>
	public void HiSurfaceConstruct()
	{
		if (this.name == "earth" || this.name == "mars" || this.name == "moon" || this.name == "venus")
		{
			if (FeaturesAvailability.HiSurfaceCapable == false)
				return;

			GameObject hiSurfaceObject = new GameObject();
			hiSurfaceObject.SetActive(false);
			_hiSurface = hiSurfaceObject.AddComponent<HiSurface>();

			// Earth uses level 5 and the other three use 4; prefixPart is passed through to
			// HiSurface.Init as 5.
			int lod = this.name == "earth" ? 5 : 4;
			int prefixPart = 5;

			string textureBaseName = char.ToUpper(this.name[0]) + this.name.Substring(1);
			_hiSurface.Init(textureBaseName, lod, prefixPart);

			List<string> surfaceTexturesNames = new List<string>();

			if (_hasTexture[(int)TextureKind.Surface])
				surfaceTexturesNames.Add("_MainTex");
			if (_hasTexture[(int)TextureKind.Bump])
				surfaceTexturesNames.Add("_BumpTex");
			if (_hasTexture[(int)TextureKind.Night])
				surfaceTexturesNames.Add("_NightTex");
			// только для Земли

			if (this.name == "earth")
			{
				surfaceTexturesNames.Add("_WatermaskTex");
			}

			string shaderName = "Surface/PlanetBump";

			if (this.name == "earth")
				shaderName = "TileShader/DayNightBumpWater";

			_hiSurface.AddLayer(surfaceTexturesNames, shaderName, "MainSurface");

			if (_hasTexture[(int)TextureKind.Clouds])
			{
				List<string> cloudsTextureNames = new List<string>();
				cloudsTextureNames.Add("_CloudsTex");
			
				_cloudsLayerForHiSurface = _hiSurface.AddLayer(cloudsTextureNames, "TileShader/Clouds", "CloudsSurface");
				_hiSurface.SetColorForLayer(_cloudsLayerForHiSurface, CloudsColor);
			}

 			// Parented under the tilt so it shares the body's position, rotation and radius scale.
 			hiSurfaceObject.transform.parent = _tiltTransform;
			minCameraDistanceToPlanet = 1.3f;
		}
	}

	/// <summary>
	/// Registers with the parent, finds the tilt, surface, atmosphere, comet smoke and rings
	/// children, scales the tilt to Radius, builds ring materials, sets the mesh and HUD, and hooks
	/// up the orbit line, proto storage and atmosphere.
	/// </summary>
	public void Construct()
	{
		if (this._trajectory == null)
			this._trajectory = new PlanetTrajectory(this.name, new DefaultBodyMath(), true);

		if (ParentPlanet != null)
			ParentPlanet.Children.Add(this);

		// A body counts as main when it has no parent, orbits the sun, or is the sun.
		IsMainPlanet = ParentPlanet == null || ParentPlanet.name == "sun" || this.name == "sun";

		_tiltTransform = this.gameObject.transform.Find("Tilt");

		if (_tiltTransform != null)
		{
			_tiltObject = _tiltTransform.gameObject;

			// Detached to sit beside this object under the same parent and renamed, e.g.
			// "Tiltmars", so each body's tilt has its own name.
			_tiltTransform.parent = gameObject.transform.parent;
			_tiltObject.name = "Tilt" + this.name;

			// surface
			SurfaceTransform = _tiltTransform.Find("Surface");
			_surfaceTransformGameObject = SurfaceTransform.gameObject;
			// Only these four bodies get an atlas and a POIs container under the tilt.
			if (this.name == "moon" || this.name == "mars" || this.name == "venus" || this.name == "earth")
			{
				atlas = new PlanetAtlas();
				atlas.LoadAtlas(this);

				POIs = new GameObject();
				POIs.name = "POIs";
				POIs.transform.parent = _tiltTransform;
			}
		}

		// May be lowered later to 1.3 by HiSurfaceConstruct.
		if (FeaturesAvailability.SupportVertexProgram)
			minCameraDistanceToPlanet = 1.8f;

		if (SurfaceTransform != null)
		{
			_surfaceCollider = _surfaceTransformGameObject.GetComponent<Collider>();
			// Falls back to a collider on the tilt object when the surface has none.
			if (_surfaceCollider == null)
			{
				_surfaceCollider = _tiltObject.GetComponent<Collider>();
			}

			// The surface mesh is unit-sized; the tilt's scale gives it the body's Radius.
			_tiltTransform.localScale = new Vector3(Radius, Radius, Radius);
			if (POIs) POIs.transform.localScale = SurfaceTransform.localScale;

			_atmosphereTransform = _tiltTransform.Find("Atmosphere");
			_cometSmokeTransform = _tiltTransform.Find("CometSmoke");

			if (_atmosphereTransform != null)
			{
				_atmosphereMaterial = _atmosphereTransform.gameObject.GetComponent<MeshRenderer>().material;
				_atmosphereMaterial.color = AtmosphereColor;
			}

			// rings
			_ringsTransform = _tiltTransform.Find("Rings");
			if (_ringsTransform != null)
			{
				_ringsRenderer = _ringsTransform.GetComponent<MeshRenderer>();
				// Five clones of the ring material: slot i takes "RingsTextures/<name>Rings<i>" as
				// its second texture and "RingsTextures/Shadow<i>" as its main texture.
				_ringsMaterial = new Material[5];

				for (int i = 0; i != _ringsMaterial.Length; i++)
				{
					Material mat = new Material(_ringsRenderer.material);
					Texture diffTex = (Texture)Resources.Load("RingsTextures/" + this.name + "Rings" + i, typeof(Texture));
					mat.SetTexture("_SecondTex", diffTex);
					diffTex = (Texture)Resources.Load("RingsTextures/Shadow" + i, typeof(Texture));
					mat.mainTexture = diffTex;
					_ringsMaterial[i] = mat;
				}

				_ringsMaterialIndex = 0;
				_ringsRenderer.material = _ringsMaterial[_ringsMaterialIndex];
			}

			UpdateMesh();
		}

		if (Hud != null)
			Hud.Construct(this);

		Transform mainLineTransform = gameObject.transform.Find("Line");
		if (mainLineTransform != null)
		{
			_trajectory.OrbitRenderer = mainLineTransform.gameObject.GetComponent<GLLine>();
		}

		if (HasProtos)
			protoStorage = ProtoStorage.FindOrCreateStorage();

		CreateAtmosphere();
		planetInterior.ownerPlanet = this;
	}

	/// <summary>
	/// Reapplies radius, atmosphere colour, mesh and HUD using the child transforms found by the
	/// earlier Construct.
	/// </summary>
	public void ReconstructStar()
	{
		_tiltTransform.localScale = new Vector3(Radius, Radius, Radius);


		if (_atmosphereTransform != null)
		{
			_atmosphereMaterial = _atmosphereTransform.gameObject.GetComponent<MeshRenderer>().material;
			_atmosphereMaterial.color = AtmosphereColor;
		}

		UpdateMesh();

		if (Hud != null)
			Hud.Construct(this);

	}

	/// <summary>
	/// No-op when the mode is unchanged. Turning it on creates the right-eye copies on first use
	/// and moves left to layer 20 and right to 21; turning it off destroys the copies, restores
	/// shaders and layer 0, and rebuilds the detailed atmosphere.
	/// </summary>
	public void SetStereoModeAnaglyph(bool enabled)
	{
		{
			if (_isStereoAnaglyph == enabled) return;
			_isStereoAnaglyph = enabled;

			if (SurfaceTransform == null) return;

			if (IsAnySurfaceVisible)
			{
				// The detailed atmosphere is shown only outside anaglyph mode.
				ActiveAtmosphere = !_isStereoAnaglyph;
			}

			if (_isStereoAnaglyph)
			{
				// The surface copy is built once and then reused until anaglyph is turned off.
				if (_surfaceTransformRight == null)
				{
					GameObject copy = (GameObject)GameObject.Instantiate(_surfaceTransformGameObject);
					_surfaceTransformRight = copy.transform;
					_surfaceTransformRight.parent = SurfaceTransform.parent;
					_surfaceTransformRight.position = SurfaceTransform.position;
					_surfaceTransformRight.localRotation = SurfaceTransform.localRotation;
				}
				_surfaceTransformRight.gameObject.SetActive(_surfaceTransformGameObject.activeSelf);
				SurfaceTransform.gameObject.layer = 20;
				_surfaceTransformRight.gameObject.layer = 21;

				UpdateMaterialsForAnaglyph();

				// rings
				if (_ringsTransform != null)
				{
					// Keeps the base rings shader so turning anaglyph off can restore it after the
					// "_L" swap.
					_ringsShader = _ringsMaterial[0].shader;

					if (_ringsRendererRight == null)
					{
						_ringsRendererRight = (Renderer)Instantiate(_ringsRenderer);
						_ringsRendererRight.gameObject.transform.parent = _ringsRenderer.gameObject.transform.parent;
						_ringsRendererRight.gameObject.transform.position = _ringsRenderer.gameObject.transform.position;
						_ringsRendererRight.gameObject.transform.rotation = _ringsRenderer.gameObject.transform.rotation;
						_ringsRendererRight.gameObject.transform.localScale = _ringsRenderer.gameObject.transform.localScale;
					}

					_ringsRendererRight.gameObject.SetActive(_ringsRenderer.gameObject.activeSelf);

					// Right-eye ring materials are rebuilt from the left ones on each enable, so
					// they match the current textures.
					if (_ringsMaterialRight == null)
						_ringsMaterialRight = new Material[5] { null, null, null, null, null };


					for (int i = 0; i != _ringsMaterial.Length; i++)
					{
						_ringsMaterialRight[i] = new Material(_ringsMaterial[i]);

						_ringsMaterial[i].shader = Shader.Find(_ringsShader.name + "_L");
						_ringsMaterialRight[i].shader = Shader.Find(_ringsShader.name + "_R");
					}

					_ringsRenderer.material = _ringsMaterial[_ringsMaterialIndex];
					_ringsRendererRight.material = _ringsMaterialRight[_ringsMaterialIndex];

					_ringsRenderer.gameObject.layer = 20;
					_ringsRendererRight.gameObject.layer = 21;
				}
				// atmosphere
				if (_atmosphereTransform != null)
				{
					_atmosphereShader = _atmosphereMaterial.shader;

					if (_atmosphereTransformRight == null)
					{
						_atmosphereTransformRight = ((GameObject)Instantiate(_atmosphereTransform.gameObject)).transform;
						_atmosphereTransformRight.parent = _atmosphereTransform.parent;

						_atmosphereMaterialRight = new Material(_atmosphereMaterial);
						_atmosphereTransformRight.gameObject.renderer.material = _atmosphereMaterialRight;
					}

					_atmosphereTransformRight.gameObject.SetActive(_atmosphereTransform.gameObject.activeSelf);

					_atmosphereMaterial.shader = Shader.Find(_atmosphereShader.name + "_L");
					_atmosphereMaterialRight.shader = Shader.Find(_atmosphereShader.name + "_R");
					_atmosphereMaterialRight.color = AtmosphereColor;

					_atmosphereTransform.gameObject.layer = 20;
					_atmosphereTransformRight.gameObject.layer = 21;
					_atmosphereTransformRight.position = _atmosphereTransform.position;
					_atmosphereTransformRight.rotation = _atmosphereTransform.rotation;
				}
				// The detailed atmosphere is never used in anaglyph, matching CreateAtmosphere's
				// early return.
				DestroyAtmosphere();
			}
			else
			{
				// _surfaceTransformRight
				if (_surfaceTransformRight != null)
				{
					_surfaceTransformRight.gameObject.SetActive(false);
					Destroy(_surfaceTransformRight.gameObject);

					// The right material goes with its copy, and the left material then gets its
					// single-eye shader back.
					Destroy(MainMaterialRight);

					UpdateMaterialsFromAnaglyph();

					_surfaceTransformRight = null;

					_surfaceTransformGameObject.layer = 0;
				}
				// rings
				if (_ringsRendererRight != null)
				{
					_ringsRendererRight.gameObject.SetActive(false);
					Destroy(_ringsRendererRight.gameObject);
					_ringsRendererRight = null;
					_ringsTransform.gameObject.layer = 0;

					for (int i = 0; i != _ringsMaterial.Length; i++)
					{
						_ringsMaterial[i].shader = _ringsShader;
					}
					_ringsRenderer.material = _ringsMaterial[_ringsMaterialIndex];
				}
				// atmosphere
				if (_atmosphereTransformRight != null)
				{
					_atmosphereTransformRight.gameObject.SetActive(false);
					Destroy(_atmosphereTransformRight.gameObject);
					_atmosphereTransformRight = null;

					_atmosphereMaterial.shader = _atmosphereShader;
					_atmosphereTransform.gameObject.layer = 0;
				}
				CreateAtmosphere();
			}
			UpdateMesh();
		}
	}
	// used for 3D HDTV mode
	public void SetStereoModeTV(bool enabled)
	{
		if (Hud != null)
			Hud.SetStereoModeTV(enabled);
	}

	public List<Planet> Children
	{
		get { return _childrenPlanets; }
	}

	public bool HasRings
	{
		get
		{
			return _ringsTransform != null;
		}
	}

	public float OrbitSize
	{
		get
		{
			return _trajectory.OrbitSize;
		}
	}

	/// <summary>
	/// The valid date range is narrowed by one on each side: valid 100 to 200 gives 101 to 199.
	/// </summary>
	public double MinValidDate
	{
		get { return _trajectory.ObjectMath.GetMinValidDate() + 1; }
	}
	public double MaxValidDate
	{
		get { return _trajectory.ObjectMath.GetMaxValidDate() - 1; }
	}

	/// <summary>
	/// Places the simple atmosphere sprite as a disc at the planet's silhouette, seen from the
	/// camera. The tangent circle lies d0 = R² / D from the centre toward the camera with radius h0
	/// = √(R² − d0²). R = 1 at D = 2 gives d0 = 0.5 and h0 ≈ 0.866. Returns at once when the camera
	/// distance is not positive.
	/// </summary>
	void PlaceAtmosphere(float shift, Vector3 cameraPosition)
	{
		float Dcam = LastCameraDistance;
		if (Dcam <= 0) return;

		float d0 = Radius * Radius / Dcam;
		float h0 = Mathf.Sqrt(Radius * Radius - d0 * d0);

		// True distance from camera to atmosphere closest point
		float d = LastCameraDistance - d0;

		float R = _tiltTransform.localScale.x;
		// By similar triangles the silhouette cone, cut a further shift toward the camera, has
		// radius h0 (d − shift) / d, divided by the tilt scale since the sprite sits under the
		// tilt. With d = 1.5, shift 0.2 and R = 1: 0.866 × 1.3 / 1.5 ≈ 0.75.
		float newScaleMagnitude = h0 * (d - shift) / (d * R);
		Vector3 hitDirection = (LastPosition - cameraPosition).normalized;

		// Ellipsoid shape - atmosphere
		_atmosphereTransform.localScale = new Vector3(newScaleMagnitude, newScaleMagnitude, newScaleMagnitude);
		_atmosphereTransform.position = LastPosition - hitDirection * (d0 + shift);
		// Turns the mesh's local Y axis along the camera-to-planet direction.
		_atmosphereTransform.rotation = Quaternion.LookRotation(hitDirection) * Quaternion.AngleAxis(90, Vector3.right);

		// WORKAROUND: Sprites/Planet_Differential.shader(Atmosphere) is black for PlanetScreenSize > 5.99449730515
		// Hide if 5 is right size
		bool needActivation = PlanetScreenSize <= 5;
		if (_atmosphereTransform.gameObject.activeSelf != needActivation)
			_atmosphereTransform.gameObject.SetActive(needActivation);
	}

	/// <summary>
	/// Fraction of a turn since J2000, negated, in (-1, 0]: 10.25 past J2000 with rp 4 gives
	/// 2.5625, so -0.5625.
	/// </summary>
	float GetRotation(double jd, double rp)
	{
		double rot = (jd - Evrerel.Space.Planets.Celestia.Astronomy.J2000) / rp;
		rot = rot - Math.Floor(rot);
		return (float)(rot) * -1.0f;
	}

	public Vector3 LastPosition
	{
		get
		{
			return _lastPosition;
		}
	}

	public Vector3 LastMyPosition
	{
		get
		{
			return _lastMyPosition;
		}
	}

	public void UpdatePosition(double jd, Planet selectedPlanet)
	{
		// Walks up from the selected body to its first ancestor whose parent is null or the sun;
		// selectedPlanet must not be null.
		Planet firstParentValidPlanet = selectedPlanet;
		while (firstParentValidPlanet.ParentPlanet != null && firstParentValidPlanet.ParentPlanet.name != "sun")
		{
			firstParentValidPlanet = firstParentValidPlanet.ParentPlanet;
		}
		// Every position is shifted by minus that ancestor's own scaled offset from its parent.
		UpdatePositionRecursive(jd, -firstParentValidPlanet.GetRealPositionByJD(jd));
	}

	/// <summary>
	/// Recomputes the parent chain first (including each ancestor's orbit data) so this body is
	/// placed from a freshly computed parent position.
	/// </summary>
	private void UpdatePositionRecursive(double jd, Vector3 shift)
	{
		_trajectory.CalculateOrbitData(jd);
		_lastMyPosition = _trajectory.NearestOrbitPoint * LocalMultiplier * GlobalMultiplier;

		if (ParentPlanet == null)
		{
			_lastPosition = shift + _lastMyPosition;
			return;
		}

		ParentPlanet.UpdatePositionRecursive(jd, shift);
		_lastPosition = ParentPlanet._lastPosition + _lastMyPosition;
	}

	public Vector3 GetRealPositionByJD(double jd)
	{
		_trajectory.CalculateOrbitData(jd);
		return _trajectory.NearestOrbitPoint * LocalMultiplier * GlobalMultiplier;
	}

	void SetSurfaceActivity(bool activeSurface)
	{
		// While the interior is on, the surface stays off but the tilt stays active so the
		// interior can show.
		activeSurface &= !planetInterior.IsInteriorOn;

		if (gameObject.activeSelf != activeSurface)
		{
			gameObject.SetActive(activeSurface);
			if(_tiltObject)
				_tiltObject.SetActive(activeSurface || planetInterior.IsInteriorOn);

			if (groundFromSpace != null)
				groundFromSpace.SetActive((activeSurface || planetInterior.IsInteriorOn) && !States.IsAnaglyphDisplayMode);
			if (atmFromSpace != null)
				atmFromSpace.SetActive((activeSurface || planetInterior.IsInteriorOn) && !States.IsAnaglyphDisplayMode);
		}

		if (SurfaceTransform != null)
		{
			if (_surfaceTransformGameObject.activeInHierarchy != activeSurface)
			{
				_surfaceTransformGameObject.SetActive(activeSurface);
				if (_surfaceTransformRight)
					_surfaceTransformRight.gameObject.SetActive(activeSurface);
			}
		}

		if (_ringsTransform != null && _ringsTransform.gameObject.activeInHierarchy != activeSurface)
		{
			_ringsTransform.gameObject.SetActive(activeSurface);
			if (_ringsRendererRight)
				_ringsRendererRight.gameObject.SetActive(activeSurface);
		}

		if (_atmosphereTransform != null && _atmosphereTransform.gameObject.activeInHierarchy != activeSurface)
		{
			_atmosphereTransform.gameObject.SetActive(activeSurface);
			if (_atmosphereTransformRight != null && _atmosphereTransformRight.gameObject.activeInHierarchy != activeSurface)
			{
				_atmosphereTransformRight.gameObject.SetActive(activeSurface);
			}
		}
	}

	public void UpdateVisibilities()
	{
		// The surface is on only when the body is visible and has a mesh level; satellites also go
		// off under half of LOD[0] (0.0075).
		bool activeSurface = (_lastCombinedVisibility != 0.0f) && LODIndex != -1;

		if (IsArtificialSatellite && PlanetScreenSize <= LOD[0] / 2)
			activeSurface = false;

		SetSurfaceActivity(activeSurface);

		if (HiSurfExists && !planetInterior.IsInteriorOn)
		{

			// The high-detail surface needs a large enough, unblurred, visible, non-anaglyph body
			// that PlanetUtils reports as having tiles.
			_hiSurface.gameObject.SetActive(
				(PlanetScreenSize >= HiSurfaceLOD) &&  PlanetUtils.HasHiSurface(name) &&
				BlurIndex == 0 && activeSurface && _lastCombinedVisibility != 0.0f && !_isStereoAnaglyph);

			bool ready = _hiSurface.IsReady;

			bool showLowSurface = !_hiSurface.gameObject.activeSelf || !_hiSurface.IsReady;

			// Until the high-detail surface is ready it is kept at a tenth of its scale and the
			// low surface stays shown.
			if (ready)
			{
				_hiSurface.transform.localScale = new Vector3(1, 1, 1);
			}
			else
			{
				_hiSurface.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			}

			if (_surfaceTransformGameObject.activeSelf != showLowSurface)
				_surfaceTransformGameObject.SetActive(showLowSurface);
		}
		else if (HiSurfExists && planetInterior.IsInteriorOn)
		{
			_hiSurface.gameObject.SetActive(false);
		}

		if (Hud != null)
			Hud.UpdateVisibility(_lastCombinedVisibility != 0);

		if (_atmosphereTransform != null)
		{
			Color atmoColor = _atmosphereTransform.renderer.material.color;

			// Atmosphere alpha falls as the body grows on screen: size 0.3 gives 0.7, and 1 or
			// more gives 0.
			float alpha = Mathf.Clamp01(1 - PlanetScreenSize);

			if (atmoColor.a != alpha)
			{
				atmoColor.a = alpha;
				_atmosphereTransform.renderer.material.color = atmoColor;
			}

			if (_atmosphereTransformRight != null)
			{
				if (_atmosphereTransformRight.renderer.material.color.a != alpha)
					_atmosphereTransformRight.renderer.material.color = atmoColor;
			}
		}
	}

	/// <summary>
	/// Moves a visible body by delta: the tilt goes to the new _lastPosition and this object is
	/// shifted by the same amount.
	/// </summary>
	public void AddDeltaPosition(Vector3 delta)
	{
		if (_lastCombinedVisibility == 0)
			return;

		_lastPosition += delta;

		if (_tiltObject != null)
			_tiltTransform.localPosition = _lastPosition;

		gameObject.transform.localPosition = gameObject.transform.localPosition + delta;
	}

	public void UpdateCometParameters(bool on)
	{
		// Emitter sets are switched only when the enabled flags disagree with the mode, to avoid
		// toggling every call.
		if (on)
		{
            bool isOrrery = SolarSystem.Instance.StateInViewModeAnimation == SolarSystem.State.OrreryMode;
            if (pEmOrrery.enabled != isOrrery || pEm.enabled != !isOrrery)
            {
                pEmOrrery.enabled = isOrrery;
                pEmTailOrrery.enabled = isOrrery;
                smokeOrrery.SetActive(isOrrery);
                tailOrrery.SetActive(isOrrery);

                pEm.enabled = !isOrrery;
                pEmTail.enabled = !isOrrery;
                smoke.SetActive(!isOrrery);
                tail.SetActive(!isOrrery);
            }

			// In orrery mode the distance is divided by MultRadius before the log, and the orrery
			// tail is scaled back up by MultRadius.
			camD = SolarSystem.Instance.SolarCameraManager.Distance;
			if (isOrrery)
				camD /= MultRadius;
			camD = Mathf.Log(camD);

			coefSize = MathEx.Interpolate(camD, tailD, tailV);

			pEmTail.maxSize = pEmTail.minSize = coefSize * tailSizeO;
            pEmTailOrrery.maxSize = pEmTailOrrery.minSize = coefSize * tailSizeO * MultRadius;
        
            tailVelocityCoef = coefSize * tailVelocityO;
		}
		else 
		{
            if (pEm.enabled || pEmOrrery.enabled)
            {
                pEmOrrery.enabled = false;
                pEmTailOrrery.enabled = false;
                smokeOrrery.SetActive(false);
                tailOrrery.SetActive(false);

                pEm.enabled = false;
                pEmTail.enabled = false;
                smoke.SetActive(false);
                tail.SetActive(false);
            }
		}
	}

	/// <summary>
	/// Update the planet's rotation relative the Sun's light to reflect the current date and time
	/// </summary>
	public void UpdateRotation(double jd)
	{
		// A selected star spins 0.04 degrees per call about its up axis; other bodies take the
		// trajectory's rotation for the date.
		if (this.SurfaceTransform != null)
		{
			if (IsStar && Selected)
			{
				_tiltTransform.localRotation = Quaternion.AngleAxis(0.04f, Vector3.up) * _tiltTransform.localRotation;
			}
			else
			{
				_tiltTransform.localRotation = _trajectory.GetLocalRotation(jd);
			}

			if (_surfaceTransformRight)
				_surfaceTransformRight.localRotation = this.SurfaceTransform.localRotation;

		}
	}

	/// <summary>
	/// Computes this body's visibility and position from parentPosition, fades its orbit line,
	/// updates mesh level and visibilities, then moves its children from the new _lastPosition.
	/// UpdateLod must precede UpdateVisibilities, which reads LODIndex.
	/// </summary>
	public void Move(double jd, double maxJdPerSecond, float initialVisibility, float thetaVisibility, Vector3 parentPosition, Vector3 cameraPosition)
	{
		float combinedVisibility = 0;

		// spec
		if (!_trajectory.IsValid(jd) || ((pEm != null || IsDwarfOrAsteroid) && !Selected))
		{
			// Out-of-range dates, and comets or dwarfs that aren't selected, are hidden along with
			// the children they pass visibility to.
			initialVisibility = 0;
		}

		_trajectory.UpdateOrbitVisibility(maxJdPerSecond);

		// spec
		combinedVisibility = initialVisibility * _trajectory.OrbitAlphaInv;

		// Pluto follows its parent's orbit alpha rather than its own.
		if (this == SolarSystem.Instance.pluto)
		{
			combinedVisibility = initialVisibility * ParentPlanet.Trajectory.OrbitAlphaInv;
		}

		_lastCombinedVisibility = combinedVisibility;

		// normal
		if (initialVisibility != 0)
		{
			// spec
			if (this.tail != null)
			{
				UpdateCometParameters(true);
			}

			_trajectory.CalculateOrbitData(jd);
			_lastMyPosition = _trajectory.NearestOrbitPoint * LocalMultiplier * GlobalMultiplier;
			_lastPosition = parentPosition + _lastMyPosition;

			gameObject.transform.localPosition = parentPosition;
			if (_tiltTransform)
			{
				_tiltTransform.localPosition = _lastPosition;
			}
		}
		else
		{
			// spec
			if (this.tail != null)
			{
				UpdateCometParameters(false);
			}

			// Zero screen size sends the mesh level to -1 so the surface hides; the position
			// reuses the last orbit point without recomputing it.
			PlanetScreenSize = 0;
			_lastMyPosition = _trajectory.NearestOrbitPoint * LocalMultiplier * GlobalMultiplier;
			_lastPosition = parentPosition + _lastMyPosition;
		}

		// normal
		if (combinedVisibility != 0 && SurfaceTransform != null && _tiltObject.activeInHierarchy)
		{
			if (IsStar && Selected)
			{
				_tiltTransform.localRotation = Quaternion.AngleAxis(0.04f, Vector3.up) * _tiltTransform.localRotation;
			}
			else
			{
				_tiltTransform.localRotation = _trajectory.GetLocalRotation(jd);
			}
			if (_surfaceTransformRight)
				_surfaceTransformRight.localRotation = this.SurfaceTransform.localRotation;
		}

		// spec orbit
		if (initialVisibility != 0 && _trajectory.OrbitRenderer != null)
		{

			// Face-on orbits stay visible and edge-on ones fade: an angle of 30 degrees to the
			// normal gives (90 − 30) / 90 ≈ 0.67, and 150 folds to 30.
			Vector3 cam2Sun = SolarSystem.Instance.SolarCameraManager.MainCameraTransform.forward;
			Vector3 normal = _trajectory.Normal;
			float angle = Vector3.Angle(cam2Sun, normal);
			if (angle > 90)
				angle = 180 - angle;
			thetaVisibility = (90 - angle) / 90;

			float orbitVisibility = initialVisibility;
			// spec
			if (IsArtificialSatellite)
			{
				// A satellite's orbit fades out once the parent's screen size over 8 exceeds the
				// last LOD threshold, i.e. the parent spans more than 2.0.
				float localSize = ParentPlanet.PlanetScreenSize / 8.0f;

				if (localSize > LOD[LOD.Length - 1] && _orbitFadeTarget != 0)
				{
					_orbitFadeTarget = 0;
				}
				else if (localSize <= LOD[LOD.Length - 1] && _orbitFadeTarget != 1)
				{
					_orbitFadeTarget = 1;
				}
			}
			else
			{
				if (this.tail != null)
				{
					thetaVisibility = 1;
				}
				orbitVisibility *= thetaVisibility;

				// Distance scale is orbit size / 170 times FadeOrbitVisibilityCoef, and times
				// MultOrbit when the shown radius is enlarged.
				float orbitDisappearDist = (_trajectory.OrbitSize / 170);
				orbitDisappearDist *= FadeOrbitVisibilityCoef;

				if (RealRadius != this.Radius)
					orbitDisappearDist *= this.MultOrbit;

				if (SolarSystem.CurrentPlanet == null)
				{
					_orbitFadeTarget = 1;
				}
				else
				{
					// The orbit shows only when the camera is beyond that distance, the body is
					// small and the current planet is under 0.6.
					_orbitFadeTarget = (this.LastCameraDistance > orbitDisappearDist && PlanetScreenSize < LOD[LOD.Length - 1]
						&& SolarSystem.CurrentPlanet.PlanetScreenSize < 0.6f) ? 1 : 0;
				}
			}

			// Fade step of 2 per second, ten times faster while the scene animates.
			float _orbitFadeSpeedParam = 2f * Time.deltaTime;
			if (SolarSystem.IsAnimating)
				_orbitFadeSpeedParam *= 10f;
			MathEx.go_to(ref _orbitFade, _orbitFadeTarget, _orbitFadeSpeedParam);
			orbitVisibility *= _orbitFade;

			// Even at OrbitAlphaInv 0 the line keeps half its visibility: 0.8 then gives alpha
			// factor 0.4.
			float visibilityOrbitInv = orbitVisibility * (0.5f + 0.5f * _trajectory.OrbitAlphaInv);
			_trajectory.OrbitRenderer.color = new Color(OrbitColor.r, OrbitColor.g, OrbitColor.b, OrbitColor.a * visibilityOrbitInv);
			_trajectory.OrbitRenderer.gameObject.transform.localScale = Vector3.one * LocalMultiplier * GlobalMultiplier;
		}

		// Runs even for hidden bodies so the trajectory can act on zero visibility.
		_trajectory.UpdateOrbitRenderer(initialVisibility);

		UpdateLod();

		UpdateVisibilities();

		// Children go last so they are placed from this body's fresh _lastPosition.
		MoveChildren(jd, maxJdPerSecond, initialVisibility, combinedVisibility, thetaVisibility, cameraPosition);
	}

	/// <summary>
	/// The LODIndex setter clamps to the last mesh, so a body at 0.25 or more gets index 3 or the
	/// top available mesh.
	/// </summary>
	private void UpdateLod()
	{
		if (this.SurfaceTransform == null)
		{
			LODIndex = -1;
			return;
		}

		int diffLod = LOD.Length - 1;

		for (int i = 0; i < LOD.Length; i++)
		{
			if (PlanetScreenSize < LOD[i])
			{
				diffLod = i - 1;
				break;
			}
		}

		LODIndex = diffLod;
	}

	private void MoveChildren(double jd, double maxJdPerSecond, float initialVisibility, float combinedVisibility, float thetaVisibility, Vector3 cameraPosition)
	{
		// Tiny offset avoids dividing by zero in CalculateSelfVisibility when the camera sits on
		// the body.
		float cam2parentD = 0.0000001f + Vector3.Distance(cameraPosition, _lastPosition);

		for (int i = 0; i != Children.Count; i++)
		{
			Planet p = Children[i];

			if (!NeedToMoveChild(p))
				continue;

			float childVisibility = ChildVisibility(p, initialVisibility, combinedVisibility, cameraPosition, cam2parentD);

			p.Move(jd, maxJdPerSecond, childVisibility, thetaVisibility, _lastPosition, cameraPosition);
		}
	}

	/// <summary>
	/// Under the sun, a star child moves only when nothing is selected, it is the selected one, or
	/// the current planet is 0.01 or less on screen; any other child always moves.
	/// </summary>
	private bool NeedToMoveChild(Planet child)
	{
		if (this != SolarSystem.Instance.sun)
			return true;
		if (!child.IsStar)
			return true;

		var cp = SolarSystem.CurrentPlanet;
		return (cp == null || cp == child || cp.PlanetScreenSize <= 0.01f);
	}

	// spec
	private float ChildVisibility(Planet child, float initialVisibility, float combinedVisibility, Vector3 cameraPosition, float cameraDistance)
	{
		// Pluto takes the parent's initial visibility unfaded.
		if (child == SolarSystem.Instance.pluto)
		{
			return initialVisibility;
		}

		return combinedVisibility * child.CalculateSelfVisibility(cameraPosition, cameraDistance);
	}

	/// <summary>
	/// Stars are hidden unless selected, and a selected star's visibility also drives its point
	/// alpha. Other bodies vanish when their orbit fits inside the parent's radius or the parent
	/// hides children; otherwise they fade with the orbit's apparent size.
	/// </summary>
	private float CalculateSelfVisibility(Vector3 cameraPosition, float cam2parentD)
	{
		float selfVisibility = 1;

		// The orbit is enlarged as much as the body's shown radius: Radius 10 over RealRadius 1
		// compares ten times the orbit with the parent's radius. Satellites use LocalMultiplier.
		float realK = (!IsArtificialSatellite) ? Radius / RealRadius : LocalMultiplier;

		if (IsStar)
		{
			if (!Selected)
			{
				selfVisibility = 0;
				if (pointAlpha != 1.0f)
				{
					pointAlpha = 1.0f;
					SolarSystem.Instance.pointsManager.starsPointsData.SetPointAlpha(StarIndex, 1.0f);
				}
			}
			else
			{
				// Ratio of sun distance to camera distance, remapped from 0.5–1 to 0–1; the point
				// alpha is its complement.
				Vector3 Ds = SolarSystem.Instance.sun.LastPosition - LastPosition;
				Vector3 Dc = cameraPosition - LastPosition;
				float cosine = Ds.magnitude / Dc.magnitude;
				selfVisibility = MathEx.RemapToRange(cosine, _starD2, _starD1, 0f, 1f);
				if (pointAlpha != 1.0f - selfVisibility)
				{
					pointAlpha = 1.0f - selfVisibility;
					SolarSystem.Instance.pointsManager.starsPointsData.SetPointAlpha(StarIndex, pointAlpha);
				}
			}
		}
		else if (realK * this._trajectory.OrbitSize <= ParentPlanet.Radius || !ParentPlanet.ShowChild)
		{
			selfVisibility = 0;
		}
		else
		{
			// Orbit size scaled and multiplied by the camera's inverse tangent, then divided by
			// the camera-to-parent distance.
			float _orbitDistanceDivMinCamDist = SolarSystem.Instance.SolarCameraManager.InverseTangent * this._trajectory.OrbitSize * LocalMultiplier * GlobalMultiplier / cam2parentD;
		
			if (_orbitDisappearMinB > 0 && _orbitDistanceDivMinCamDist < _orbitDisappearMinB)
			{
				selfVisibility = Mathf.Clamp01(1 - (_orbitDisappearMinB - _orbitDistanceDivMinCamDist) / (_orbitDisappearMinB - _orbitDisappearMin));
			}
			else if (_orbitDisappearMaxB > 0 && _orbitDistanceDivMinCamDist > _orbitDisappearMaxB)
			{
				selfVisibility = Mathf.Clamp01(1 - (_orbitDistanceDivMinCamDist - _orbitDisappearMaxB) / (_orbitDisappearMax - _orbitDisappearMaxB));
			}
		}

		if (Selected)
		{
			// A selected body never reaches exactly 0, so checks against 0 keep treating it as
			// visible.
			selfVisibility = Mathf.Max(0.00001f, selfVisibility);
		}

		return selfVisibility;
	}

	public void RotatePlanetInInfo(Quaternion q)
	{
		// Mirrors the rotation onto the active high-detail surface and the POIs.
		SurfaceTransform.rotation = q;
		if (HiSurfActive)
			_hiSurface.transform.rotation = this.SurfaceTransform.rotation;

		if (POIs)
			POIs.transform.rotation = SurfaceTransform.rotation;
	}

	public void UpdateMesh()
	{
		if (this.SurfaceTransform == null)
			return;
		MeshFilter mf = _surfaceTransformGameObject.GetComponent<MeshFilter>();
		// At -1 the mesh is left as is; the surface is hidden elsewhere.
		if (LODIndex != -1)
		{
			mf.sharedMesh = MeshLods[LODIndex];

			if (_surfaceTransformRight)
				_surfaceTransformRight.gameObject.GetComponent<MeshFilter>().sharedMesh = MeshLods[LODIndex];
		}
	}

	/// <summary>
	/// -1 is ignored; a real change sets a flag that Update consumes to switch shaders and
	/// textures.
	/// </summary>
	public int BlurIndex
	{
		get { return _currentBlurIndex; }
		set
		{
			if (value != -1 && _currentBlurIndex != value)
			{
				_blurIndexChanged = true;
				_currentBlurIndex = value;
			}
		}
	}

	public int LODIndex
	{
		set
		{
			// Values above the last mesh are clamped; -1 passes through. Only a real change swaps
			// the mesh.
			if (value > MeshLods.Length - 1)
				value = MeshLods.Length - 1;

			if (_currentLODIndex != value)
			{
				_currentLODIndex = value;
				UpdateMesh();
			}
		}
		get { return _currentLODIndex; }
	}

	#region IInfoObject Members

	/// <summary>
	/// Stars use "star_&lt;index&gt;_", e.g. index 7 gives "star_7_"; other bodies use their object
	/// name.
	/// </summary>
	public string InfoName
	{
		get
		{
			if (IsStar)
			{
				return "star_" + StarIndex + "_";
			}
			else {
				return name;
			}
		}
	}

	#endregion

	/// <summary>
	/// Distance, rotation rate and screen size are always recomputed, but an invisible body returns
	/// before updating its HUD, children, lighting, rings and atmosphere.
	/// </summary>
	public void MoveTarget(double jd, double jdPerSecond, Vector3 sunPosition, Vector3 cameraPosition)
	{
		LastCameraDistance = 0.0000001f + Vector3.Distance(cameraPosition, _lastPosition);
		// E.g. jdPerSecond 2 with period 1 gives 2, so blur level 1; under 0.5, or any satellite,
		// gives 0; 5 or more gives 2.
		RotationPerSecond = Mathf.Abs((float)(jdPerSecond / _trajectory.RotationPeriod));
		PlanetScreenSize = SolarSystem.GetCircleScreenSizeByDistance(Radius, LastCameraDistance);

		if (_lastCombinedVisibility == 0)
			return;

		if (Hud != null)
			Hud.FixUpdate(_lastCombinedVisibility);

		for (int i = 0; i != Children.Count; i++)
		{
			Planet p = Children[i];
			p.MoveTarget(jd, jdPerSecond, sunPosition, cameraPosition);
		}

		if (Radius == 0 || SurfaceTransform == null)
			return;

		if (_hasTexture[(int)TextureKind.Clouds])
			CloudsOffset = GetRotation(jd, _trajectory.ObjectMath.GetRotationPeriod() * CloudsRotationSpeedFactor);

		BlurIndex = (RotationPerSecond < 0.5f || IsArtificialSatellite) ?
			0 : ((RotationPerSecond < 5.0f) ? 1 : 2);

		if (_surfaceTransformGameObject.activeSelf || HiSurfActive || planetInterior.IsInteriorOn)
		{
			planetInterior.CloseIfNeeded();

			// While the info rotation animation plays for the current planet, the surface follows
			// the animated RotateQCoef.
			if (SolarSystem.CurrentPlanet == this && 
				SolarSystem.Instance._solarAnimator.animation.IsPlaying("rotate_planet_in_info"))
			{
				SurfaceTransform.localRotation = Quaternion.Slerp(startQ, endQ, RotateQCoef);
				if (POIs)
					POIs.transform.localRotation = SurfaceTransform.localRotation;
			}
			planetInterior.Rotate();

			if (HiSurfActive)
				_hiSurface.transform.rotation = this.SurfaceTransform.rotation;

			_tiltTransform.localScale = Vector3.one * Radius;
			if (POIs) POIs.transform.localScale = SurfaceTransform.localScale;
			if (_surfaceTransformRight) _surfaceTransformRight.localScale = SurfaceTransform.localScale;

			// set sun direction
			if (_hasLightPos)
			{
				// Sun direction in the surface's local space, sent with w = 1 to the surface
				// material and w = 0 to the high-detail surface.
				Vector3 newLight = SurfaceTransform.InverseTransformDirection((sunPosition - SurfaceTransform.position).normalized);
				Vector4 lightPos = new Vector4(newLight.x, newLight.y, newLight.z, 1.0f);
				if (_hasLightPos)
				{
					_surfaceTransformGameObject.renderer.sharedMaterial.SetVector("_LightPos", lightPos);
					if (_surfaceTransformRight)
						_surfaceTransformRight.renderer.sharedMaterial.SetVector("_LightPos", lightPos);
				}
				if (HiSurfActive)
				{
					lightPos.w = 0.0f;
					_hiSurface.SetLightDir(lightPos);
				}
			}

			if (_hasSunDirection)
			{
				Vector3 sunDirection = SurfaceTransform.InverseTransformPoint(sunPosition).normalized;
				// Packs the local sun direction into 0–1 colour channels with x and y negated: (1,
				// 0, 0) becomes (0, 0.5, 0.5, 0.5).
				Color lightDir = new Color(0.5f - 0.5f * sunDirection.x, 0.5f - 0.5f * sunDirection.y, 0.5f + 0.5f * sunDirection.z, 0.5f);
				_surfaceTransformGameObject.renderer.sharedMaterial.SetColor("_SunDirection", lightDir);
				if (_surfaceTransformRight)
					_surfaceTransformRight.gameObject.renderer.sharedMaterial.SetColor("_SunDirection", lightDir);

				if (HiSurfActive)
				{
					_hiSurface.SetSunDirection(lightDir);
				}
			}

			// set rings values
			if (_ringsTransform != null)
			{
				if (!_ringsTransform.gameObject.activeSelf)
				{
					_ringsTransform.gameObject.SetActive(true);
					if (_ringsRendererRight)
						_ringsRendererRight.gameObject.SetActive(true);
				}

				// Rings that look smaller use a higher material index: a ratio of 5 gives log2(5)
				// ≈ 2.32, so index 2, clamped to 0–4.
				float distToScreenSize = LastCameraDistance / SolarSystem.Instance.SolarCameraManager.InverseTangent / RingsRadius;
				int newMaterialIndex = (int)Mathf.Clamp(Mathf.Log(Mathf.Ceil(distToScreenSize), 2), 0f, _ringsMaterial.Length - 1);
				if (_ringsMaterialIndex != newMaterialIndex)
				{
					_ringsMaterialIndex = newMaterialIndex;
					_ringsRenderer.material = _ringsMaterial[_ringsMaterialIndex];
					if (_ringsRendererRight)
						_ringsRendererRight.material = _ringsMaterialRight[_ringsMaterialIndex];
				}

				Vector3 sunLocalPosition = SurfaceTransform.InverseTransformPoint(sunPosition);
				// Ring rotation follows the sun's azimuth about the surface's up axis plus 180
				// degrees; the texture stretch is 1.5 times the tangent of the sun's elevation, at
				// least 0.1, so 45 degrees gives 1.5.
				float rot = Mathf.Atan2(sunLocalPosition.x, sunLocalPosition.z) * Mathf.Rad2Deg + 180f;
				float texOffset = Mathf.Max(0.1f, Mathf.Abs(sunLocalPosition.y) / Mathf.Sqrt(sunLocalPosition.z * sunLocalPosition.z + sunLocalPosition.x * sunLocalPosition.x) * 1.5f);

				_ringsTransform.localRotation = SurfaceTransform.localRotation * Quaternion.AngleAxis(rot, Vector3.up);

				_ringsRenderer.material.mainTextureScale = new Vector2(1f, texOffset);
				_ringsRenderer.material.color = new Color(texOffset + 0.3f, texOffset + 0.3f, texOffset + 0.3f, 1f);
				if (_ringsRendererRight)
				{
					_ringsRendererRight.gameObject.transform.localRotation = _ringsTransform.localRotation;
					_ringsRendererRight.gameObject.transform.position = _ringsTransform.position;
					_ringsRendererRight.gameObject.transform.localScale = _ringsTransform.localScale;

					_ringsRendererRight.material.mainTextureScale = _ringsRenderer.material.mainTextureScale;
					_ringsRendererRight.material.color = _ringsRenderer.material.color;
				}
			}

			// set atmosphere values
			if (_atmosphereTransform != null)
			{
				PlaceAtmosphere(Radius * 0.2f, cameraPosition);

				// With ratio 6 and screen size 0.5: scale 3 and offset 0.5 − 1.5 = −1; below 1/6
				// the scale stays 1 and the offset 0. A ratio of 0 uses a fixed scale of 2.
				float diffLod = Mathf.Max(1.0f, _atmosphereThicknessRatio * PlanetScreenSize);
				float multFactor = (_atmosphereThicknessRatio != 0) ? diffLod : 2f;
				float offset = (_atmosphereThicknessRatio != 0) ? 0.5f - 0.5f * diffLod : 0f;

				_atmosphereMaterial.mainTextureScale = new Vector2(1f, multFactor);
				_atmosphereMaterial.mainTextureOffset = new Vector3(1f, offset);

				if (_cometSmokeTransform != null)
				{
					_cometSmokeTransform.rotation = _atmosphereTransform.rotation;
					_cometSmokeTransform.position = _atmosphereTransform.position;
					_cometSmokeTransform.localScale = _atmosphereTransform.localScale * 0.8f;

				}
				// update atmosphere
				if (_atmosphereTransformRight)
				{
					_atmosphereTransformRight.rotation = _atmosphereTransform.rotation;
					_atmosphereTransformRight.position = _atmosphereTransform.position;
					_atmosphereTransformRight.localScale = _atmosphereTransform.localScale;

					_atmosphereMaterialRight.mainTextureScale = _atmosphereMaterial.mainTextureScale;
					_atmosphereMaterialRight.mainTextureOffset = _atmosphereMaterial.mainTextureOffset;
				}

			}
		}
	}

	/// <summary>
	/// The local scale is divided by Radius because the rings sit under the tilt, which is scaled
	/// by Radius: real 2, multiplier 3, Radius 1.5 gives RingsRadius 6 and scale 2.
	/// </summary>
	public void UpdateRings(float _multRadiusLocal)
	{
		if (HasRings)
		{
			RingsRadius = RealRingsRadius * _multRadiusLocal;
			_multRadiusLocal /= Radius;
			_ringsTransform.localScale = new Vector3(_multRadiusLocal, _multRadiusLocal, _multRadiusLocal);
		}
	}

	/// <summary>
	/// Recursive screen picking among visible bodies whose HUD is in front of the camera.
	/// Candidates must be within 30 units of the point and are ranked by squared distance over
	/// visibility: 20 units at visibility 0.5 ranks as 800. An invisible body skips its children
	/// too.
	/// </summary>
	public void FindClosest(Vector2 screenPoint, ref Planet bestPlanet, ref float bestDistance)
	{
		if (_lastCombinedVisibility == 0.0f)
		{
			return;
		}
		if (Hud != null)
		{
			Vector3 hudPos = Hud.HudPosition;
			if (hudPos.z > 0)
			{
				Vector2 subtractVector = screenPoint;
				subtractVector.x -= (Hud.HudPosition.x);
				subtractVector.y -= (Hud.HudPosition.y);
				float dist = subtractVector.sqrMagnitude;
				float distVis = dist / _lastCombinedVisibility;
				if (dist < _sqrSelectionDistance && distVis < bestDistance)
				{
					bestDistance = distVis;
					bestPlanet = this;
				}
			}
		}
		foreach (Planet child in _childrenPlanets)
		{
			child.FindClosest(screenPoint, ref bestPlanet, ref bestDistance);
		}
	}

	/// <summary>
	/// Squared so it compares directly with sqrMagnitude.
	/// </summary>
	static float _sqrSelectionDistance = 30 * 30;

	/// <summary>
	/// Returns the lowest value from this body and its non-satellite descendants, with that body's
	/// flare position; 1 when none gives a lower value. A body without a parent contributes no
	/// value of its own.
	/// </summary>
	public float SunIntersection(Vector3 sunPosition, Vector3 cameraPosition, float sunDistance, float sunRadius, ref Vector3 flarePosition)
	{
		if (_lastCombinedVisibility == 0.0f)
		{
			return 1;
		}
		float best = 1;

		if (this.ParentPlanet != null)
			best = PlanetUtils.CalculateSunIntersection(this.Radius, LastPosition, sunPosition, cameraPosition, sunDistance, sunRadius, ref flarePosition);

		foreach (Planet child in _childrenPlanets)
		{
			if (child.IsArtificialSatellite)
				continue;
			Vector3 childFlarePosition = new Vector3();
			float childBest = child.SunIntersection(sunPosition, cameraPosition, sunDistance, sunRadius, ref childFlarePosition);
			if (childBest < best)
			{
				best = childBest;
				flarePosition = childFlarePosition;
			}
		}
		return best;
	}

	/// <summary>
	/// Takes the value from GetRotation, in (-1, 0]; the high-detail clouds layer gets it as
	/// degrees.
	/// </summary>
	public float CloudsOffset
	{
		set
		{
			Vector2 cloudsOffset = new Vector2(value, 0);
			if (HiSurfActive)
			{
				_hiSurface.SetAngleRotForLayer(cloudsOffset.x * 360, _cloudsLayerForHiSurface);
			}
			_surfaceTransformGameObject.renderer.sharedMaterial.SetTextureOffset("_CloudsTex", cloudsOffset);
			if (_surfaceTransformRight)
				_surfaceTransformRight.gameObject.renderer.sharedMaterial.SetTextureOffset("_CloudsTex", cloudsOffset);
		}
	}

	public bool HiSurfExists
	{
		get { return _hiSurface != null; }
	}

	public bool HiSurfActive
	{
		get { return HiSurfExists && _hiSurface.gameObject.activeInHierarchy; }
	}

	public bool HiSurfAvailable
	{
		get { return HiSurfExists && PlanetUtils.HasHiSurface(name); }
	}

	/// <summary>
	/// Misses when the body is invisible or its HUD is behind the camera; otherwise raycasts its
	/// collider up to 1e10.
	/// </summary>
	public bool ColliderHitTest(Ray ray, ref RaycastHit hit)
	{
		if (_lastCombinedVisibility == 0 || (Hud != null && Hud.HudPosition.z < 0))
		{
			return false;
		}
		if (_surfaceCollider != null)
		{

			return _surfaceCollider.Raycast(ray, out hit, 1e10f);
		}
		return false;
	}

	/// <summary>
	/// Opening rotates the surface first; PostRotatePlanet then starts the interior animation.
	/// Closing sets endQ to the current rotation so PostRotatePlanet does not jump.
	/// </summary>
	public void ShowInterior(bool on)
	{
		if (on == planetInterior.IsInteriorOnTarget)
			return;

		if (on)
		{
			planetInterior.IsInteriorOnTarget = true;

			// Cancels the tilt, then turns the body by a yaw taken from the camera's Alpha angle.
			Quaternion q = Quaternion.Inverse(_tiltTransform.localRotation) * 
				Quaternion.Euler(10, 400 - SolarSystem.Instance.SolarCameraManager.Alpha * Mathf.Rad2Deg, 10);

			AnimateSurfaceRotationWithRotateQCoef(q, 0);
		}
		else
		{
			planetInterior.IsInteriorOnTarget = false;
			endQ = this.SurfaceTransform.localRotation;
			LaunchInteriorAnimation(false);
		}
	}

	/// <summary>
	/// Opening uses the same rotation as the interior; closing refreshes the POI items.
	/// </summary>
	public void ShowAtlas(bool on)
	{
		if (on == IsAtlasOnTarget)
			return;

		if (on)
		{
			this.IsAtlasOnTarget = true;

			Quaternion q = Quaternion.Inverse(_tiltTransform.localRotation) * 
				Quaternion.Euler(10, 400 - SolarSystem.Instance.SolarCameraManager.Alpha * Mathf.Rad2Deg, 10);

			AnimateSurfaceRotationWithRotateQCoef(q, 0);
		}
		else
		{
			this.IsAtlasOnTarget = false;
			atlas.UpdatePOIItems();
		}
	}

	/// <summary>
	/// Duration is the rotation angle / 90 seconds, at least minTime: 45 degrees with minTime 0
	/// takes 0.5 s. The curve binds to "planets/&lt;name&gt;", so the object must sit under
	/// "planets" with this name, as Init arranges.
	/// </summary>
	public void AnimateSurfaceRotationWithRotateQCoef(Quaternion targetQ, float minTime)
	{
		startQ = this.SurfaceTransform.localRotation;
		this.endQ = targetQ;

		AnimationClip clip = new AnimationClip();
		float start = 0;
		// Shared by interior, atlas, POI and close rotations: each one restarts the same named
		// animation.
		float end = Mathf.Max(Quaternion.Angle(startQ, endQ) / 90, minTime);
		this.RotateQCoef = 0;
		// Drives RotateQCoef from 0 to 1; MoveTarget does the slerp.
		clip.SetCurve("planets/" + name, typeof(Planet), "RotateQCoef", AnimationCurve.EaseInOut(start, 0f, end, 1f));

		const string rotateAnimName = "rotate_planet_in_info";

		SolarAnimator.AddEvent(clip, end + 0.1f, "StopAnimation", rotateAnimName);
		SolarSystem.Instance._solarAnimator.PlayAnimation(rotateAnimName, 2, clip, WrapMode.ClampForever);
	}

	#region interior
	public void InteriorClosed()
	{
		planetInterior.Close();
		UpdateVisibilities();
	}

	/// <summary>
	/// Snaps the surface and POIs to endQ, then starts the interior if it is still wanted.
	/// </summary>
	public void PostRotatePlanet()
	{
		this.SurfaceTransform.localRotation = this.endQ;

		if (POIs)
			POIs.transform.localRotation = SurfaceTransform.localRotation;

		if (planetInterior.IsInteriorOnTarget)
		{
			LaunchInteriorAnimation(true);
		}
	}

	public void LaunchInteriorAnimation(bool on)
	{
		planetInterior.LaunchAnimation(on);
	}
	#endregion

	/// <summary>
	/// Rotates back to identity over at least 2 seconds and closes the interior and atlas.
	/// </summary>
	public void CloseInfo()
	{
		AnimateSurfaceRotationWithRotateQCoef(Quaternion.identity, 2.0f);

		if (planetInterior.IsInteriorOnTarget)
		{
			planetInterior.IsInteriorOnTarget = false;
			LaunchInteriorAnimation(false);
		}

		ShowAtlas(false);
	}

	/// <summary>
	/// Turns the feature toward the camera, then picks a camera distance at which the feature
	/// appears one screen unit wide and animates the camera there.
	/// </summary>
	public void RotateToPOI(int index)
	{
		// The index is passed straight to the atlas; there is no range check here.
		FeatureData FD = atlas.GetFeatureDataByIndex(index);
		atlas.SetSelectedFeature(FD);

		Vector3 direction = SolarSystem.Instance.SolarCameraManager.MainPosition - this.SurfaceTransform.position;
		direction.y = 0f;
		direction.Normalize();
		Vector3 axis = new Vector3(direction.z, 0f, -direction.x);

		AnimateSurfaceRotationWithRotateQCoef(
			  Quaternion.Inverse(_tiltTransform.localRotation)
			* Quaternion.AngleAxis(FD.lat - 3f, axis)
			* Quaternion.AngleAxis(FD.lon - 90f - SolarSystem.Instance.SolarCameraManager.Alpha * Mathf.Rad2Deg, Vector3.up),
			2);

		// Опять поделив поровну - полу-кособокое решение на глаз - не претендует на полный формализм :(

		float lat = FD.lat;
		// cosLat cancels in the width below unless the cap applies, so the width is half of
		// drawSize times Radius.
		float mySizeDeg = FD.drawSize;

		float angleLat = lat * Mathf.Deg2Rad; // angle - latitude
		mySizeDeg /= 2;

		// cosinus, не меньше 0.001
		float cosLat = Mathf.Max(Mathf.Abs(Mathf.Cos(angleLat)), 0.001f);

		float angleAngularSize = mySizeDeg; //angle - mySizeDeg

		float earthDistance2Angle = angleAngularSize / (2 * cosLat);

		if (2 * earthDistance2Angle > 180 * Mathf.Deg2Rad)
			earthDistance2Angle = 90 * Mathf.Deg2Rad;

		// E.g. drawSize 0.4 at latitude 60: 0.2 / (2 × 0.5) = 0.2, then 2 × 0.2 × Radius × 0.5 =
		// 0.2 × Radius.
		float earthDistance2 = 2 * earthDistance2Angle * Radius * cosLat;

		float finalSize = 1;
		float overRadius = (earthDistance2);

		float limDistance1 = SolarSystem.Instance.SolarCameraManager.MinDistance - Radius;
		float limDistance2 = SolarSystem.Instance.SolarCameraManager.MaxDistance - Radius;
		
		// Bisection between the camera's min and max distances above the surface. If the feature
		// looks larger than 1, the camera is too close and the lower bound moves out; 60 halvings
		// leave a negligible interval.
		for (int i = 0; i < 60; i++)
		{
			float est = (limDistance1 + limDistance2) / 2;
			float render = SolarSystem.GetCircleScreenSizeByDistancePOI(overRadius, est);
			if (render > finalSize)
				limDistance1 = est;
			else
				limDistance2 = est;
		}

		float distanceSurface = (limDistance1 + limDistance2) / 2;

		// Converted back to a distance from the centre.
		distanceSurface = Radius + distanceSurface;

		SolarSystem.Instance._solarAnimator.CameraInfoAnimation(SolarSystem.Instance, distanceSurface);


	}

	//********* Get Info

	public string objectTag {
		// Lowercases the first letter: "Mars" gives "mars". An empty name throws.
		get
		{
			return this.name.Substring(0, 1).ToLower() + this.name.Substring(1);
		}
	}

	/// <summary>
	/// Localized name, cached on first read.
	/// </summary>
	public string Title
	{
		get
		{
			if (this.title == null)
				this.title = Localization.Localize(this.name);

			return this.title;
		}
		set
		{
			// Ignores the value: any assignment clears the cache so the next read localizes again.
			this.title = null;
		}
	}

	public string ParentName
	{
		get
		{
			// A parent named "pluto_b" is reported as "sun"; no parent gives an empty string.
			return ((ParentPlanet != null) ?
				(ParentPlanet.name == "pluto_b") ? "sun" : ParentPlanet.name : string.Empty);
		}
	}

	public bool AtlasAvailability
	{
		get
		{
			return this.atlas != null;
		}
    }

    private string Capitalize(string s)
    {
        return s.Substring(0, 1).ToUpper() + s.Substring(1);
    }

	/// <summary>
	/// Satellites report their tag without its first three characters; dwarfs, comets and other
	/// bodies report the capitalized tag or name plus category words.
	/// </summary>
	public string[] GetFactsIdentifiers()
	{
		if (IsArtificialSatellite)
		{
			return new string[] { objectTag.Substring(3), "Satellites" };
		}
		else if (IsDwarfOrAsteroid)
		{
            return new string[] { Capitalize(objectTag), "Dwarf", "Asteroids" };
		}
		else if (this.tail != null)
		{
			return new string[] { Capitalize(objectTag), "Comets" };
		}
		return new string[] { Capitalize(this.name) };
	}

	public string GetFiguresKind()
	{
		return string.Empty;
	}

	/// <summary>
	/// E.g. key "mass" for "mars" looks up "mass_TAG_VALUE_mars"; a result equal to the lookup key
	/// is treated as no entry and gives null.
	/// </summary>
	public string GetValueForKey(string key)
	{
		string field = key + "_TAG_VALUE_" + objectTag;
		
		string result = Localization.Localize(field);
		
		if (field != result)
		{
			return result;
		}
		return null;
	}
	
	/// <summary>
	/// Satellites use the raw name; every other body uses the name with its first letter
	/// capitalized.
	/// </summary>
	public string galleryTag
	{
		get
		{
			if (IsMainPlanet)
				return this.name.Substring(0, 1).ToUpper() + this.name.Substring(1);
			else if (IsArtificialSatellite)
				return name;
			return this.name.Substring(0, 1).ToUpper() + this.name.Substring(1);
		}
	}
}
