/*
 * Runs the interactive solar-system view as a Unity component. Awake and Start load the bodies,
 * the two reusable star slots and the particle layers, then select a body and restore the saved
 * view. Touch, mouse and wheel overrides turn gestures into eased targets for camera rotation,
 * zoom, swirl and planet rotation, and each Update applies them. Update also moves the bodies,
 * keeps the camera clear of other planets and finishes view-mode and info transitions once their
 * named clips stop. The static Instance is shared state, and the static accessors return defaults
 * while it is null. The view state is saved as line-based text to player preferences and bookmark
 * files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

using Evrerel;
using Evrerel.Interface;
using Evrerel.Lib;
using Evrerel.Space;
using SSystem;
using Platform;

/// <summary>
/// The overrides of OnBegin, OnClick, OnMove, OnMove2, OnWheel, OnMoveRight, OnSlide and OnEnd are
/// this class's input entry points. All camera pose changes go through SolarCameraManager's alpha,
/// theta, distance, up and rotation values.
/// </summary>
public class SolarSystem : Evrerel.Interface.Control
{
	/// <summary>
	/// ProportionalMode and OrreryMode are the two resting states, and IsPlanetMode is true only
	/// for them. TurnOrreryOn, TurnOrreryOff, InfoAppear and InfoDisappear are transitions that
	/// Update ends once the matching clip on the solar animator stops playing. InfoScreen is
	/// reached only from InfoAppear.
	/// </summary>
	public enum State
	{
		ProportionalMode,
		OrreryMode,
		TurnOrreryOn,
		TurnOrreryOff,
		InfoScreen,
		InfoDisappear,
		InfoAppear
	}
	
    // In kilometers
    public const float SOLAR_SYSTEM_SIZE = 1.5E7f;

    /// <summary>
    /// MIN_ANGLE_SPEED is the floor that a fling's auto-rotation decays toward in Update. It is
    /// also the step, in degrees, of each iteration of the collision push-out loops in
    /// AvoidCameraCollisions.
    /// </summary>
    private const float MIN_ANGLE_SPEED = 0.1f;
    /// <summary>
    /// Upper bound of the per-frame auto-rotation angle that OnSlide maps a fling speed onto.
    /// </summary>
    private const float MAX_ANGLE_SPEED = 7;
    private const float BREAK_K = 2;

    /// <summary>
    /// AddPlanet fills this list depth-first from the sun, with each parent before its children.
    /// Name lookups scan it in order and take the first match.
    /// </summary>
    public List<Planet> AllPlanets = new List<Planet>();
    /// <summary>
    /// Holds the star bodies created by LoadNamedStars, at most two. Selecting another star swaps
    /// the two slots and reloads one of them, so no new bodies are created.
    /// </summary>
    public List<Planet> AllStars = new List<Planet>();

    private bool _showCraters = true;

    public bool HiEarthExists = true;

	/// <summary>
	/// Recomputed on every Update: true while the solar animator plays any clip or the camera
	/// animator is pending.
	/// </summary>
	public static bool IsAnimating = false;
	/// <summary>
	/// Set in Awake and OnEnableImplEvrerel, and cleared in OnDisableImplEvrerel and OnDestroy.
	/// Most static members check it for null, but SetSinglePlanetMode and the screen-size helpers
	/// dereference it directly, so they need a live instance.
	/// </summary>
	public static SolarSystem Instance = null;
	public static System.Random rnd = new System.Random();

	/// <summary>
	/// Show3dScene stores the requested scene name here just before it loads "SceneBlank".
	/// </summary>
	public static string currentSceneName = "Scene4";
	
	public static bool SinglePlanetMode = false;
	
	/// <summary>
	/// When nonzero, Awake pins theOnlyPlanet to VersionPlanet, or to the sun if no body has that
	/// name, and StartOnSinglePlanetMode does nothing.
	/// </summary>
	public static int VersionType = 0;
	public static string VersionPlanet = string.Empty;
	/// <summary>
	/// Awake sets this flag, and SetSinglePlanetMode raises it while it switches planets and always
	/// clears it on exit. StartOnSinglePlanetMode acts only while the flag is clear.
	/// </summary>
	private static bool NeedUpdateInterface = true;
	
	
	/// <summary>
	/// Returns null when no instance exists, so callers outside this class must handle a missing
	/// selection.
	/// </summary>
	public static Planet CurrentPlanet
	{
		get
		{
			if (Instance != null)
            {
				return Instance.SelectedPlanet;
            }
			return null;
		}
	}

	public static Planet TheOnlyPlanet
	{
		get
		{
			if (Instance != null)
            {
				return Instance.theOnlyPlanet;
            }
			return null;
		}
	}

	public Planet SelectedPlanet
	{
		get
		{
			return _selectedPlanet;
		}
	}

    public CameraManager SolarCameraManager
    {
        get;
        private set;
    }
    
	public BlurManager BlurManager
    {
        get { return _blurManager; }
       private set {_blurManager = value;}
    }
	
	/// <summary>
	/// Falls back to ProportionalMode when no instance exists.
	/// </summary>
	public static State SLWState
	{
		get
		{
			if (Instance != null)
            {
				return Instance.CurrentState;
            }
			return State.ProportionalMode;
		}
	}
	
	/// <summary>
	/// Linear scan of AllPlanets by GameObject name. It returns null when nothing matches, and the
	/// stars in AllStars are not searched.
	/// </summary>
	public Planet GetPlanetByName(string name)
	{
		foreach(Planet p in AllPlanets)
		{
			if (p.name == name)
			{
				return p;
			}
		}
		return null;
	}

	public State CurrentState
	{
		get
		{
			return _currentState;
		}
	}
	
	public Vector2 ClickPosition
	{
		get
		{
			return _clickPosition;
		}
		set
		{
			_clickPosition = value;
		}
	}
	
	/// <summary>
	/// Only x is set to -1. That value marks "no pending click"; OnMove and OnMove2 write the same
	/// marker.
	/// </summary>
	public void ResetClickPosition()
	{
		_clickPosition.x = -1;
	}
	
	/// <summary>
	/// False when no instance exists, so callers can poll it during scene loading.
	/// </summary>
	public static bool CameraAnimatorPending
	{
		get
		{
			if (Instance == null)
			{
				return false;
			}
			return Instance._cameraAnimator.Pending;
		}
	}

	public bool AutoMove
	{
		get
		{
			return _autoMove;
		}
		set
		{
			_autoMove = value;
		}
	}
	
	public bool PrevAutoMove
	{
		get
		{
			return _prevAutoMove;
		}
		set
		{
			_prevAutoMove = value;
		}
	}

	/// <summary>
	/// True when no instance exists, the opposite default of the CameraAnimatorPending accessor.
	/// </summary>
	public static bool PlanetModeOn
	{
		get
		{
			if (Instance == null) { return true; }
			return Instance.IsPlanetMode;
		}
	}
	
	public bool IsPlanetMode
	{
		get{return (_currentState == State.ProportionalMode ||
			   		_currentState == State.OrreryMode);}
	}
	
	/// <summary>
	/// Method form of IsPlanetMode, added in Awake as a handler of the camera manager's PlanetMode
	/// event.
	/// </summary>
	private bool PlanetMode()
	{
		return IsPlanetMode;
	}

	/// <summary>
	/// In the two resting view modes zooming is always allowed. In info and transition states it is
	/// allowed only while the selected body's atlas is on target, and it then needs a selection.
	/// </summary>
	public bool CanZoom
	{
		get
        {
            return IsPlanetMode || SelectedPlanet.IsAtlasOnTarget;
        }
	}

	/// <summary>
	/// An unknown or "none" name leaves p null, which clears single-planet mode. If the pinned
	/// planet changes, the movie form is closed when this object is inactive and the info screen is
	/// dismissed. InfoAppear(false) acts only from InfoScreen. The new planet is then selected with
	/// animation. SinglePlanetMode always ends up mirroring whether a planet is pinned, even when
	/// nothing changed.
	/// </summary>
	public static void SetSinglePlanetMode(string planetName)
	{
		Planet p = null;
		SolarSystem instance = Instance;
		foreach (Planet pl in instance.AllPlanets)
		{
			if (pl.name == planetName)
			{
				p = pl;
				break;
			}
		}
		if (p != instance.theOnlyPlanet)
		{
			NeedUpdateInterface = true;
			instance.theOnlyPlanet = p;
			if (instance)
			{
				if (!instance.gameObject.activeSelf)
				{
					FormMovie.Instance.CloseForm();
				}
				instance.InfoAppear(false);
			}
			if (instance.theOnlyPlanet != null)
			{
				instance.SetSelectedPlanet(instance.theOnlyPlanet, true, false);
			}
		}
		NeedUpdateInterface = false;
		SinglePlanetMode = (instance.theOnlyPlanet != null);
	}

    /// <summary>
    /// Unit direction from azimuth alpha and elevation theta, in radians; the squared components
    /// sum to 1. Example: alpha 0 and theta 0 give (0, 0, -1), and theta π/2 gives (0, -1, 0).
    /// </summary>
    public static Vector3 LookAtCenter(float alpha, float theta)
    {
        return new Vector3(Mathf.Sin(alpha) * Mathf.Cos(theta),
                            -Mathf.Sin(theta), -Mathf.Cos(alpha) * Mathf.Cos(theta));
	}
	
	/// <summary>
	/// Angular half-size asin(r/d) is turned back into a tangent and divided by the camera
	/// manager's Tangent. In portrait it is scaled by height/width. Example: r 1 and d 2 give asin
	/// 30° and tan 0.577, and with Tangent 0.577 the result is 1.0; on a 1080x1920 portrait screen
	/// it becomes 1.78. A radius larger than the distance makes Asin return NaN.
	/// </summary>
	public static float GetCircleScreenSizeByDistance(float radius, float distance)
	{
		float angleInPlane = Mathf.Asin(radius / distance);
		float sizeScreenIndependent = Mathf.Tan(angleInPlane) / Instance.SolarCameraManager.Tangent;
		if (Screen.width <= Screen.height)
		{
			return sizeScreenIndependent * Screen.height / Screen.width;
		}
		else
		{
			return sizeScreenIndependent;
		}
	}

	/// <summary>
	/// Small-angle form: r/(d·Tangent), with no asin and no portrait correction. Example: r 1, d 2
	/// and Tangent 0.577 give 0.866, against 1.0 from the exact version.
	/// </summary>
	public static float GetCircleScreenSizeByDistancePOI(float radius, float distance)
	{
		return radius / (distance * Instance.SolarCameraManager.Tangent);
	}

	
	public double GetCurrentJD()
	{
		return TimeMachineManager.JD;
	}

	/// <summary>
	/// Creates up to two star bodies from the first StarInfos, using the Sun prefab. Each color is
	/// read from the star points data at the same index, so pointsManager.LoadStars must already
	/// have run, as it does in Awake. The radius is the StarInfo radius times 109, and StarIndex
	/// records which StarInfo the slot shows.
	/// </summary>
	public void LoadNamedStars()
    {
		List<StarInfo> stars = PlanetLoader.StarInfos;

		UnityEngine.Object prefab = Resources.Load("_Planets/Sun");
		Transform planetsTransform = GameObject.Find("/SolarAnimator/planets").transform;

		for(int i = 0; i < Mathf.Min(2, stars.Count); i++)
        {
			StarInfo info = stars[i];
			Planet p = Planet.CreatePlanet(prefab);
			p.IsStar = true;
            p.ShaderString = FeaturesAvailability.UseHighPerformanceStars ? "Surface/Stars" : "Surface/StarsLo";
			p.ShaderStringFor3DAnaglyph = "Surface/StarsLo";
			ColorByte col = pointsManager.starsPointsData.Colors[i];
			Color c = new Color(col.r / 255.0f, col.g / 255.0f, col.b / 255.0f);
			p.Init(sun, info.Name, new StarBodyMath(info.Position), info.Radius * 109, c, c, 1, 1, true);
			p.HasProtos = false;
			p.gameObject.transform.parent = planetsTransform;
			p.maxJDPerSecond = 5000;
			p.StarIndex = i;
			AllStars.Add(p);
		}

	}

	/// <summary>
	/// Reuses an existing star body for StarInfos[i]. It applies the same color lookup and radius
	/// scaling as LoadNamedStars, through ReinitStar instead of Init.
	/// </summary>
	public void LoadStarData(Planet star, int i)
    {
		StarInfo info = PlanetLoader.StarInfos[i];
		ColorByte col = pointsManager.starsPointsData.Colors[i];
		Color c = new Color(col.r / 255.0f, col.g / 255.0f, col.b / 255.0f);
		star.ReinitStar(sun, info.Name, new StarBodyMath(info.Position), info.Radius * 109, c, c, 1, 1, true);
		star.StarIndex = i;
	}

	private void SetResolution()
	{
	}

	/// <summary>
	/// Recursive pre-order walk over Children. A null body is skipped, so a missing sun leaves
	/// AllPlanets empty.
	/// </summary>
	private void AddPlanet(Planet p)
	{
		if (p == null) { return; }
		AllPlanets.Add(p);
		foreach (Planet ch in p.Children)
		{
			AddPlanet(ch);
		}
	}

	/// <summary>
	/// Each AnimatedValue pairs with one AnimationTimeHermite timer declared near the end of the
	/// class. Gestures write Target, and the matching RecalcCameraOn* method folds Target into
	/// Start and End while it eases.
	/// </summary>
	private AnimatedValue<double> anCameraDistance;
	private AnimatedValue<Quaternion> anRotPlanet;
	private AnimatedValue<Quaternion> anCameraUpQ;
	private AnimatedValue<Quaternion> anQAdd;
	private AnimatedValue<Quaternion> anRotCam;

	public SunGlowFake sunGlowFake;

	private bool _autoMove;
	private bool _prevAutoMove;

	public PointsManager pointsManager;

	/// <summary>
	/// Fling auto-rotation: _slideAxe is a camera-space axis, and _slideAngle is the degrees
	/// RotateCamera applies per frame. The two angle fields are recorded when auto-move starts and
	/// are saved with the state.
	/// </summary>
	private Vector3 _slideAxe;
	public float _slideAngle;
	private float _cameraUpToUpAngle;
	private float _slideAxeToUpAngle;

	private GameObject _sunLight;
	private GameObject _galaObject;
	private GameObject _ui;
	private GameObject _galaTexture;
	private GameObject _stereoInfo;
	private float _stereoInfoTimer;

	/// <summary>
	/// When non-null, SetSelectedPlanet accepts only this body, its direct children and, as a
	/// special case, "charon" while "pluto" is pinned.
	/// </summary>
	public Planet theOnlyPlanet;
	public SolarAnimator _solarAnimator;
	private CameraAnimator _cameraAnimator;
	public GalaxyModel _galaxyModel;
	public StarLabels StarLabels;

	/// <summary>
	/// _currentState holds transitions too. StateInViewModeAnimation is assigned only resting view
	/// modes, at the same points where _currentState reaches one.
	/// </summary>
	private SolarSystem.State _currentState = State.ProportionalMode;
	public State StateInViewModeAnimation = State.ProportionalMode;
	
	public Planet[] primaryPlanets;
	
	/// <summary>
	/// x == -1 marks "no pending click"; see ResetClickPosition.
	/// </summary>
	private Vector2 _clickPosition;
	/// <summary>
	/// JD seen on the previous Update. Its difference to the current JD drives the orbital camera
	/// follow and JDPerSecond.
	/// </summary>
	private double _previousJD;
	
	/// <summary>
	/// Screen size at the end of the last Update. UpdateStereoInfo closes the caption when the size
	/// differs.
	/// </summary>
	private int _prevScreenWidth;
	private int _prevScreenHeight;

	private Planet _selectedPlanet;
    private BlurManager _blurManager;

    public Planet sun, neptune, uranus, saturn, jupiter, mars, earth, moon, venus, mercury, pluto;

	/// <summary>
	/// Set by LoadCurrentState. For the next Update it suppresses the frame rotation delta and the
	/// orbital camera follow, so the restored pose is not shifted, and Update clears it near its
	/// end.
	/// </summary>
	private bool _waitForPlanetPositioning;

	/// <summary>
	/// The order matters. Instance is assigned before SetSinglePlanetMode, which reads it.
	/// PlanetLoader runs before AddPlanet(sun) builds AllPlanets. Star points load before
	/// LoadNamedStars reads their colors, and the HUD and materials are bound to the cameras last.
	/// </summary>
	public override void Awake ()
	{
		Utils.PrintPixelScale();

        // Only the first Orientation component found gets the handler.
        var objects = GameObject.FindObjectsOfType(typeof(Orientation)) as Orientation[];
        if (objects.Length > 0)
        {
            objects[0].OrientationChanged += OnOrientationChanged;
        }
		
		SolarCameraManager = GameObject.Find("/CameraManager").GetComponent<CameraManager>();
        BlurManager = GameObject.Find("PanelManager/BlurManager").GetComponent<BlurManager>();

        SolarCameraManager.MaxFocusPointsDistance = 7.5E6f;
		
		_sunLight = GameObject.Find("/SunLight");

		NeedUpdateInterface = true;
		
        Application.runInBackground = true;
        Application.backgroundLoadingPriority = ThreadPriority.Low;
		
		_cameraAnimator = new CameraAnimator(this);
		
		Instance = this;
	    
	    Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.orientation = ScreenOrientation.AutoRotation;

        _solarAnimator = GameObject.Find("/SolarAnimator").GetComponent<SolarAnimator>();

        SolarCameraManager.SetZNear(10);

        // Gesture gains, overwriting the field initializers of 1. OnMove uses moveCoef, OnMove2
        // uses rotCoef for its rotation and zoomCoef for its zoom, swirls use swirlCoef and flings
        // use slideCoef.
        moveCoef = 1.0f;
        rotCoef = 0.2f;
        zoomCoef = 1.0f;
        slideCoef = 0.5f;
        swirlCoef = 0.5f;
		
		PlanetLoader.LoadPlanets();

		// AllPlanets is built from the sun's hierarchy after the loader has run. The name lookups
		// below depend on it.
		AddPlanet(sun);

		SetSinglePlanetMode(Evrerel.SolarWalk.States.PlanetFixedName);

		VersionType = Evrerel.SolarWalk.States.GetVersionType;
		// The version override sets theOnlyPlanet directly without selecting it; Start selects it
		// later.
		if (VersionType != 0)
		{
			VersionPlanet = Evrerel.SolarWalk.States.GetVersionPlanet;
			foreach (Planet p in AllPlanets)
			{
				if (p.name == VersionPlanet)
				{
					theOnlyPlanet = p;
					break;
				}
			}
			if (theOnlyPlanet == null)
			{
				theOnlyPlanet = sun;
			}
		}

        pointsManager = new PointsManager();
        pointsManager.LoadBelts();
        pointsManager.LoadGala();
        pointsManager.LoadStars();

		// Each belt layer spins about Y, with a period of 100 times the given factor in JD units:
		// 800, 500, 40000 and 25000.
		rotatePoints = new RotatePoints[] {
							new RotatePoints(pointsManager.asteroidPointsData1, 8),
							new RotatePoints(pointsManager.asteroidPointsData2, 5),
							new RotatePoints(pointsManager.kuiperPointsData1, 400),
							new RotatePoints(pointsManager.kuiperPointsData2, 250)
						};
	
        // Star labels, the galaxy model, the "Gala" figure and the named stars exist only with
        // vertex-program support. Without it AllStars stays empty and StarLabels and _galaxyModel
        // stay null, which the null checks in Update and OnClick account for.
        if (FeaturesAvailability.SupportVertexProgram)
		{
            GameObject starLabels = (GameObject) Instantiate(Resources.Load("_Labels/StarLabels", typeof(GameObject)));
            StarLabels = starLabels.GetComponent<StarLabels>();

			GameObject galaxyModel = (GameObject)Instantiate(Resources.Load("GalaxyModel", typeof(GameObject)));
			_galaxyModel = galaxyModel.GetComponent<GalaxyModel>();

			GameObject galFigure = (GameObject)Instantiate(Resources.Load("Gala",typeof(GameObject)),
										                   Vector3.zero,
										                   Quaternion.AngleAxis(44.47f, Vector3.up) * 
										                   Quaternion.AngleAxis(45.16f, Vector3.right) *
										                   Quaternion.AngleAxis(120.9f, Vector3.forward));
			galFigure.name = "Gala";
			
			LoadNamedStars();
		}

		_galaObject = GameObject.Find("/Gala");

		// With no galaxy backdrop, the star camera clears to plain black.
		if (!_galaObject)
		{
			SolarCameraManager.StarCamera.camera.clearFlags = CameraClearFlags.Color;
			SolarCameraManager.StarCamera.camera.backgroundColor = Color.black;
		}

        pointsManager.LoadHuds();
        pointsManager.ApplyMaterials(false);

        // The star camera draws the AllPoints1 layers and the main camera draws AllPoints2. Update
        // toggles their Active flags by opacity.
        BaseCameraManager.SetPoints(SolarCameraManager.StarCamera.camera, pointsManager.AllPoints1);
        BaseCameraManager.SetPoints(SolarCameraManager.MainCamera.camera, pointsManager.AllPoints2);

		SolarCameraManager.StereoAnaglyphChanged += OnStereoAnaglyphChanged;
		SolarCameraManager.StereoTVChanged += OnStereoTVChanged;
		
		// Both handlers report IsPlanetMode to the camera manager.
		SolarCameraManager.PlanetMode += PlanetMode;
        SolarCameraManager.PlanetMode += () => { return IsPlanetMode;};
	}
	
	/// <summary>
	/// Clears any fling and stops a running camera animation. In OrreryMode the animation is left
	/// running, because the satellite multiplier fades in AnimateSatellites follow its progress.
	/// </summary>
	private void StopCameraMovement() {
		_slideAngle = 0;
		_slideAxe = Vector3.zero;
		if (_cameraAnimator.Pending)
		{
			if (_currentState != State.OrreryMode)
			{
				_cameraAnimator.StopAnimation();
			}
		}
	}

	/// <summary>
	/// Applies a view mode instantly, with no animation. It walks up to the selected body's main
	/// planet, which assumes every ParentPlanet chain reaches a main planet. In orrery mode main
	/// planets share that planet's base multiplier. Artificial satellites of it keep their base
	/// multiplier, and non-main bodies around any other parent get 0. All bodies take orrery orbit
	/// and radius scaling. Proportional mode restores real sizes and a multiplier of 1, then the
	/// choice is persisted.
	/// </summary>
	private void SetViewMode(bool isOrrery)
	{
		if (SelectedPlanet == null)
		{
			return;
		}

		distanceSpeed = 0;
		
		Planet cur = SelectedPlanet;
		while (!cur.IsMainPlanet)
		{
			cur = cur.ParentPlanet;
		}

		TotalMultiplier = cur.BaseGlobalMultiplier;
		
		if (isOrrery)
		{
			foreach (Planet p in AllPlanets)
			{
				if (p.IsMainPlanet)
				{
					p.GlobalMultiplier = TotalMultiplier;
				}
				if ((p.IsArtificialSatellite) && (p.ParentPlanet == cur))
				{
					p.GlobalMultiplier = p.BaseGlobalMultiplier;
				}
				if ((!p.IsMainPlanet) && (p.ParentPlanet != cur))
				{
					p.GlobalMultiplier = 0;
				}
				p.LocalMultiplier = p.MultOrbit;
				p.Radius = p.MultRadius * p.RealRadius;
				p.UpdateRings(p.MultRadius);
			}
			foreach (Planet star in AllStars)
			{
				star.LocalMultiplier = star.MultOrbit;
				star.Radius = star.MultRadius * star.RealRadius;
			}
			_currentState = StateInViewModeAnimation = State.OrreryMode;
		}
		else
		{
			foreach (Planet p in AllPlanets)
			{
				p.GlobalMultiplier = 1;
				p.LocalMultiplier = p.BaseMultOrbit;
				p.Radius = p.RealRadius;
				p.UpdateRings(1);
			}
			foreach (Planet star in AllStars)
			{
				star.GlobalMultiplier = 1;
				star.LocalMultiplier = star.BaseMultOrbit;
				star.Radius = star.RealRadius;
			}
			_currentState = StateInViewModeAnimation = State.ProportionalMode;
		}
		
		Evrerel.SolarWalk.States.isOrreryMode = isOrrery;
		SolarCameraManager.UpdateMinDistance(SelectedPlanet.Radius);
		Evrerel.SolarWalk.States.Save();
	}

	public static void TryToToggleViewMode()
	{
		if (Instance == null) { return; }
		Instance.ToggleViewMode();
	}

	/// <summary>
	/// Starts an animated switch, which Update finishes when the list_planets clip stops. The two
	/// ifs run in sequence: leaving OrreryMode sets TurnOrreryOff first, so the second test no
	/// longer matches. From an info or transition state neither fires, and the stored flag is saved
	/// unchanged.
	/// </summary>
	public void ToggleViewMode()
	{
		distanceSpeed = 0;
		
		StopCameraMovement();
		bool isOrrery = Evrerel.SolarWalk.States.isOrreryMode;

		// In single-planet mode a 4-second caption names the mode being switched to: PROPORTIONAL
		// when leaving orrery, ORRERY otherwise.
		if (IsPlanetMode && SinglePlanetMode)
		{
			CloseStereoInfo();
			_stereoInfo = (GameObject)Instantiate(Resources.Load("StereoInfo"));
			_stereoInfo.name = "StereoInfo";
			_stereoInfoTimer = 4;
			_stereoInfo.transform.position = new Vector3(0, 0, 5);
			_stereoInfo.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
			_stereoInfo.transform.parent = _solarAnimator.transform;
			TextMesh tm = _stereoInfo.GetComponent<TextMesh>();
			int lines;
			tm.text = Strings.AlignText(Localization.Localize((_currentState != State.OrreryMode) ? "ORRERY_VIEW_MODE" : "PROPORTIONAL_VIEW_MODE"), 50, out lines);
		}
		
		if (_currentState == State.OrreryMode)
		{
			isOrrery = false;
			_currentState = State.TurnOrreryOff;
			_solarAnimator.TurnOrreryOff(this);
		}
		if (_currentState == State.ProportionalMode)
		{
			isOrrery = true;
			_currentState = State.TurnOrreryOn;
			_solarAnimator.TurnOrreryOn(this);
		}
		
		Evrerel.SolarWalk.States.isOrreryMode = isOrrery;
		Evrerel.SolarWalk.States.Save();
		SolarCameraManager.UpdateMinDistance(SelectedPlanet.Radius);
	}

	/// <summary>
	/// Replays the became-active handling at once before subscribing, so a target set while the
	/// component was disabled is still applied. An external screen that is already attached is
	/// connected immediately.
	/// </summary>
	public override void OnEnableImplEvrerel ()
	{
		Instance = this;
		OnApplicationDidBecomeActive();
		UIEventsDispatcher.applicationDidBecomeActive += OnApplicationDidBecomeActive;
        ExternalScreenManager.ExternalScreenChanged += HandleExternalScreenChanged;
        if (ExternalScreenManager.HasExternalTexture) {
            OnScreenConnected();
        }
	}

    void HandleExternalScreenChanged(bool hasExternalScreen) {
        if (hasExternalScreen) {
            OnScreenConnected();
        } else {
            OnScreenDisconnected();
        }
    }
	
	/// <summary>
	/// Saves the view while SelectedPlanet and the camera state are still valid, and only then
	/// clears Instance.
	/// </summary>
	public override void OnDisableImplEvrerel()
	{
        if (ExternalScreenManager.deviceCamera != null)
        {
            ExternalScreenManager.deviceCamera.targetTexture = null;
        }
		SaveStateToSettings();
       	Instance = null;
       	UIEventsDispatcher.applicationDidBecomeActive -= OnApplicationDidBecomeActive;
        ExternalScreenManager.ExternalScreenChanged -= HandleExternalScreenChanged;
	}
	
	void OnDestroy() {
		AllPlanets.Clear();
		AllStars.Clear();
		Instance = null;
	}

    ~SolarSystem()
    {
        Debug.Log("SolarSystem destructor");
    }

	/// <summary>
	/// Runs after Awake. The saved view is restored only when RunApplication is not active. If
	/// nothing was restored, it selects the pinned planet or the earth without animation.
	/// SetViewMode then reapplies the stored mode. The texture wait coroutine removes the startup
	/// fade.
	/// </summary>
	void Start ()
	{
		Debug.Log("Screen resolution = " + Screen.dpi);
        primaryPlanets = new Planet[] {sun, mercury, venus, earth, mars, jupiter, saturn, uranus, neptune, pluto};

		LightmapSettings.lightmapsMode = LightmapsMode.Single;

		_previousJD = TimeMachineManager.JD;

		TleOrbits.LoadAllSatellites(AllPlanets);

		// When RunApplication is not active, the fade starts from a splash texture chosen by
		// screen proportions and orientation.
		GameObject cameraFade = (RunApplication.IsActive()) ? iTween.CameraFadeAdd() : 
				iTween.CameraFadeAdd((Texture2D)Resources.Load("InterfaceTextures/solarwalk" + lib.Utils.ScreenProportionsAndOrientation));
		
		if (cameraFade)
		{
			cameraFade.layer = LayerMask.NameToLayer("Interface");
			cameraFade.guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		} 
		else 
		{
			Debug.LogError("CameraFade is null");
		}

        if (SolarWalkUI.Instance != null)
        {
            SolarWalkUI.Instance.PrepareUI();
        }

        // Both size handlers center their camera and make the orthographic size half the height,
        // so one unit equals one pixel. The second one also places "Glasses3D" at 128 pixels
        // height, horizontally centered.
        SolarCameraManager.SetSizeChangedEvents(
            (GameObject camera, int width, int height) =>
            {
                camera.camera.orthographicSize = height / 2;
                camera.transform.position = new Vector3(0, 0, 0);
            },
            (GameObject camera, int width, int height) =>
            {
                float glassesZ = 10;
                GameObject glasses = GameObject.Find("Glasses3D");
                if (glasses)
                {
                    glasses.transform.position = new Vector3(width / 2, 128, glassesZ);
                }
                camera.camera.orthographicSize = height / 2;
                camera.transform.position = new Vector3(0, 0, 0);
            });

		bool loadedFromSettings = false;
        if(!RunApplication.IsActive())
		{
            Debug.Log("SolarSystem Start -> LoadStateFromSettings");
    		loadedFromSettings = LoadStateFromSettings();
		}
		
		if (!loadedFromSettings)
		{
			SetSelectedPlanet((theOnlyPlanet != null) ? theOnlyPlanet : earth, 
							  true, false);
		}
		SetViewMode(Evrerel.SolarWalk.States.isOrreryMode);
		
		TimeMachineManager.Now = true;

		POIItemStorage.FindOrCreateStorage();

        Application.targetFrameRate = 60;
        RunApplication.Step();
		StartCoroutine(WaitTexturesPrepared());

        UpdateDisplayMode();
	}
	
	/// <summary>
	/// Places the camera from alpha and theta. With RunApplication active, it first steps through
	/// each Planet.LOD screen size, one frame each. It then jumps out to 2e14 and starts a 5-second
	/// flight to the optimal distance. Finally it waits for a selection and its textures, and fades
	/// the screen in over 0.8 s; StartShow removes the fade object.
	/// </summary>
	private IEnumerator WaitTexturesPrepared()
	{
        SolarCameraManager.MainRotation = Quaternion.LookRotation(LookAtCenter(SolarCameraManager.Alpha,
                                                                   SolarCameraManager.Theta), Vector3.up);
		
		if (SelectedPlanet == null)
		{
			SolarCameraManager.MainPosition = Vector3.zero;
		}
		else
		{
			SolarCameraManager.MainPosition = SelectedPlanet.SurfaceTransform.position + SolarCameraManager.PositionFromAlphaTheta;
		}

		if (RunApplication.IsActive() && SelectedPlanet != null)
        {
            RunApplication.Step();

			foreach (float lod in Planet.LOD)
			{
				SolarCameraManager.Distance = SolarCameraManager.GetDistanceToObjectByScreenSize(lod + 0.01f, SelectedPlanet.Radius);
				yield return new WaitForEndOfFrame();
                RunApplication.Step();
			}
			
			SolarCameraManager.UpdateDistanceLimits(SelectedPlanet.MinCameraDistanceToPlanet, SelectedPlanet.Radius,
			                                        SelectedPlanet.IsArtificialSatellite ? 1.5f : 1);
			SolarCameraManager.Distance = 2.0E14f;
			var planetPosition = SelectedPlanet.LastPosition;
			// Azimuth a quarter turn from the planet's direction as seen from the origin. Example:
			// a planet on +z gives atan2(0, 1) = 0, so alpha is π/2.
			SolarCameraManager.Alpha = Mathf.Atan2(planetPosition.x, planetPosition.z) + Mathf.PI *0.5f;
			SolarCameraManager.Theta = 0;
			
			_cameraAnimator.SetCurrentFrame();
			_cameraAnimator.AnimationTime = 5;
			_cameraAnimator.SetDistanceLn(true);
			_cameraAnimator.StartAnimation(SolarCameraManager.Alpha, SolarCameraManager.Theta,
										   SolarCameraManager.OptimalDistance, planetPosition,
										   TotalMultiplier, SolarCameraManager.MainUp,
										   true, false);
			
			yield return new WaitForEndOfFrame();
            RunApplication.Step();
		}


		while(SelectedPlanet == null)
        {
            RunApplication.Step();
			
			yield return new WaitForEndOfFrame();
        }


        while (SelectedPlanet != null && !SelectedPlanet.TexturesPrepared())
        {
			yield return new WaitForEndOfFrame();
		}

		iTween.CameraFadeTo(iTween.Hash("name", "FadeScreen",
							"amount", 0f,
							"time", 0.8f,
							"easetype", "easeInOutCubic",
							"oncomplete", "StartShow", "oncompletetarget", this.gameObject));
	}

    /// <summary>
    /// External cameras render into the external texture, and the device cameras render into the
    /// blur manager's screen texture.
    /// </summary>
    void OnScreenConnected() {
        SolarCameraManager.UpdateExternalCameras(ExternalScreenManager.externalTexture);

        SolarCameraManager.UpdateDeviceCameras(BlurManager.screenTexture);
    }

    /// <summary>
    /// Stereo-TV output needs the external screen, so its setting is turned off before output
    /// returns to the screen texture.
    /// </summary>
    void OnScreenDisconnected() {
        if (SolarCameraManager.IsStereoTV) {
            Evrerel.SolarWalk.States.IsStereoTv = false;
        }
        SolarCameraManager.UpdateExternalCameras(BlurManager.screenTexture);
    }

	private void StartShow()
	{
		iTween.CameraFadeDestroy();
	}

	/// <summary>
	/// Two-second animated move around the selected body, with world up as camera up.
	/// </summary>
	private void MoveCameraToAlphaThetaDistance(float targetAlpha, float targetTheta, float distance,
	                                            bool lookAtCenter)
	{
		_cameraAnimator.SetCurrentFrame();
		_cameraAnimator.AnimationTime = 2;
		_cameraAnimator.SetDistanceLn(true);
		_cameraAnimator.StartAnimation(targetAlpha, targetTheta, distance, SelectedPlanet.LastPosition,
		                               TotalMultiplier, Vector3.up,
		                               lookAtCenter, false);
	}

	public void SelectPOI(int index)
	{
		SelectedPlanet.RotateToPOI(index);
	}

    public void UpdateDisplayMode()
    {
        SolarCameraManager.UpdateDisplayMode();
    }

    /// <summary>
    /// Returns true when it moved the camera, and Update then restarts the camera animation. It
    /// looks for the first other visible body (screen size at least 0.01, with a surface, radius
    /// not 1e-6) whose sphere of radius×1.2 holds the camera. The factor is 1.03 for the earth
    /// while a satellite is selected, and ZNear is added in orrery mode. UpdatedPosition always
    /// ends up as the resolved camera position.
    /// </summary>
    private bool AvoidCameraCollisions()
    {
        if (SelectedPlanet == null || !FeaturesAvailability.SupportVertexProgram)
        {
           SolarCameraManager.UpdatedPosition = SolarCameraManager.MainPosition;
           return false;
        }
		Vector3 planetPos = SelectedPlanet.SurfaceTransform.position;
		Vector3 otherPos = Vector3.zero;
		Vector3 toOther = Vector3.zero;
        float toOtherDistance = 0;
        float limit = 0;
        bool hit = false;
		foreach (Planet p in AllPlanets)
		{
			if (p == SelectedPlanet)
			{
				continue;
			}
            if (p.PlanetScreenSize < 0.01f || p.SurfaceTransform == null)
            {
                continue;
            }
            if (p.Radius == 1e-6f)
            {
                continue;
            }

			float lim = SelectedPlanet.IsArtificialSatellite && (p == earth) ? 1.03f : 1.2f;
			otherPos = p.SurfaceTransform.position;
           
			limit = (p.Radius * lim) + ((_currentState == State.OrreryMode) ? SolarCameraManager.ZNear : 0.0f);
			
			toOther = otherPos - SolarCameraManager.MainPosition;
			toOtherDistance = toOther.magnitude;
			
			if (toOtherDistance < limit)
			{
				hit = true;
				break;
			}
		}

		if (hit)
		{
			// During an animation the camera orbits the selected body in 0.1° steps, up to 900
			// (90°). The direction is the one whose first step lands farther from the obstacle.
			// Camera, body and obstacle in one line give no rotation axis, and the method returns
			// false.
			if (_cameraAnimator.Pending)
			{
                Vector3 ortho = Vector3.Cross(SolarCameraManager.MainPosition - planetPos, 
                                                  otherPos - planetPos);
                if (ortho.magnitude == 0) return false;
                var quatM = Quaternion.AngleAxis(MIN_ANGLE_SPEED, ortho);
                var quatP = Quaternion.AngleAxis(-MIN_ANGLE_SPEED, ortho);
                var posM = quatM * (SolarCameraManager.MainPosition - planetPos) + planetPos;
                var posP = quatP * (SolarCameraManager.MainPosition - planetPos) + planetPos;
                var distP = Vector3.Distance(posP, otherPos);
                var distM = Vector3.Distance(posM, otherPos);
                var quat = (distM > distP) ? quatM : quatP;
                for (int i = 0; i < 900; ++i) 
                {
                   if (toOtherDistance >= limit)
                   {
                       return true;
                   }
                   SolarCameraManager.MainPosition = quat * (SolarCameraManager.MainPosition - planetPos) + planetPos;
                   SolarCameraManager.MainRotation = quat * SolarCameraManager.MainRotation;
                   SolarCameraManager.SetAlphaTheta(SolarCameraManager.MainPosition - planetPos);
                   toOther = otherPos - SolarCameraManager.MainPosition;
                   toOtherDistance = toOther.magnitude;
                }
			}
			else
			{
				// The zoom push-out uses the same stepping, but re-aims the camera at the body
				// after each step instead of rotating the old orientation.
				if (_actionIsZoom)
				{
                    Vector3 ortho = Vector3.Cross(SolarCameraManager.MainPosition - planetPos, 
                                                  otherPos - planetPos);
                    if (ortho.magnitude == 0) return false;
                    var quatM = Quaternion.AngleAxis(MIN_ANGLE_SPEED, ortho);
                    var quatP = Quaternion.AngleAxis(-MIN_ANGLE_SPEED, ortho);
                    var posM = quatM * (SolarCameraManager.MainPosition - planetPos) + planetPos;
                    var posP = quatP * (SolarCameraManager.MainPosition - planetPos) + planetPos;
                    var distP = Vector3.Distance(posP, otherPos);
                    var distM = Vector3.Distance(posM, otherPos);
                    var quat = (distM > distP) ? quatM : quatP;
                    for (int i = 0; i < 900; ++i)
                    {
					   if (toOtherDistance >= limit)
					   {
						  return true;
					   }
                       SolarCameraManager.MainPosition = quat * (SolarCameraManager.MainPosition - planetPos) + planetPos;
                       SolarCameraManager.UpdatedPosition = SolarCameraManager.MainPosition;
                       SolarCameraManager.MainRotation = Quaternion.LookRotation(planetPos - SolarCameraManager.MainPosition, SolarCameraManager.MainUp);
                       toOther = otherPos - SolarCameraManager.MainPosition;
                       toOtherDistance = toOther.magnitude;
                    }
					return false;
				}
				else
				{
                    // Solves |planetPos + k·o − otherPos|² = limit² for k, where k = 1 is the
                    // current camera on the line from the body. It takes the root nearer
                    // UpdatedPosition. Example: body at 0, obstacle at (10,0,0), limit 3 and
                    // camera at (9,0,0) give a=81, b=−180, c=91, so k=1.444 or 0.778, the points
                    // (13,0,0) and (7,0,0), both 3 from the obstacle.
                    Vector3 o = SolarCameraManager.MainPosition - planetPos;
                    float a = o.sqrMagnitude;
                    float b = 2 * Vector3.Dot(o, planetPos - otherPos);
					float c = (planetPos-otherPos).sqrMagnitude - limit * limit;
					float det = b * b - 4 * a * c;
					float detSqrt = Mathf.Sqrt(det);
					float k1 = (-b + detSqrt)/(2*a);
					float k2 = (-b - detSqrt)/(2*a);
					Vector3 res1 = planetPos + k1 * o;
					Vector3 res2 = planetPos + k2 * o;
					if ((res1 - SolarCameraManager.UpdatedPosition).magnitude < (res2 - SolarCameraManager.UpdatedPosition).magnitude)
					{
						SolarCameraManager.MainPosition = res1;
					}
					else
					{
						SolarCameraManager.MainPosition = res2;
					}
                    SolarCameraManager.SetAlphaTheta(SolarCameraManager.MainPosition - planetPos);
					SolarCameraManager.MainRotation = Quaternion.LookRotation(planetPos - SolarCameraManager.MainPosition, SolarCameraManager.MainUp);
					SolarCameraManager.UpdatedPosition = SolarCameraManager.MainPosition;
                    return true;
				}
			}
		}
		SolarCameraManager.UpdatedPosition = SolarCameraManager.MainPosition;
		return false;
	}
	
	/// <summary>
	/// Aims the camera animation at the new selection, starting from the camera's current place. A
	/// body under a different main planet, or a star, changes the aim point. In orrery mode it aims
	/// at the main planet. In proportional mode an artificial satellite also aims at its main
	/// planet, with a 3-second move. The previous selection may be null, which leaves
	/// previousMainPlanet null.
	/// </summary>
	private void SelectPlanetAndMoveCamera(Planet previousPlanet, bool animated)
	{
		Planet selectedMainPlanet = SelectedPlanet;
		while (!selectedMainPlanet.IsMainPlanet)
		{
			selectedMainPlanet = selectedMainPlanet.ParentPlanet;
		}
		
		Planet previousMainPlanet = previousPlanet;
		
		while (previousPlanet != null && !previousMainPlanet.IsMainPlanet)
		{
			previousMainPlanet = previousMainPlanet.ParentPlanet;
		}
		
		Vector3 destPlanetPosition = SelectedPlanet.LastPosition;
		float timeMove = 2;
		if (((selectedMainPlanet != SelectedPlanet) && (selectedMainPlanet != previousMainPlanet)) || SelectedPlanet.IsStar)
		{
			if (_currentState == State.OrreryMode)
			{
				destPlanetPosition = selectedMainPlanet.LastPosition;
			}
			else if (SelectedPlanet.IsArtificialSatellite)
			{
				destPlanetPosition = selectedMainPlanet.LastPosition;
				timeMove = 3;
			}
		}
		
		// Alpha, theta and distance are rebuilt from the real camera relative to the target, so
		// the animation starts exactly where the camera is.
		Vector3 destCameraPosition = SolarCameraManager.MainCamera.transform.position;
		SolarCameraManager.Distance = Vector3.Distance(destPlanetPosition, destCameraPosition);
		SolarCameraManager.SetAlphaTheta(destCameraPosition - destPlanetPosition);
		SolarCameraManager.UpdateDistanceLimits(SelectedPlanet.MinCameraDistanceToPlanet, SelectedPlanet.Radius,
		                                        SelectedPlanet.IsArtificialSatellite ? 1.5f : 1);
		if (_currentState != State.OrreryMode)
		{
			_cameraAnimator.SetCurrentFrame();
			if (animated)
			{
				_cameraAnimator.AnimationTime = timeMove;
			}
			else
			{
				_cameraAnimator.AnimationTime = 0;
			}
			if (animated)
			{
				// The DistanceLn flag is true only while the selection stays within the same main
				// planet.
				_cameraAnimator.SetDistanceLn(selectedMainPlanet == previousMainPlanet);
				_cameraAnimator.StartAnimation(SolarCameraManager.Alpha, 0, SolarCameraManager.OptimalDistance,
											   destPlanetPosition, TotalMultiplier, Vector3.up,
											   previousPlanet == SelectedPlanet, true);
			}
			else
			{
				SolarCameraManager.Theta = 0;
				SolarCameraManager.Distance = SolarCameraManager.OptimalDistance;
				SolarCameraManager.MainUp = Vector3.up;
				QAddRotation = Quaternion.identity;
			}
		}
		else
		{
            // Orrery views are pitched by half the vertical field of view. Example: a 60° FOV
            // gives 0.5236 rad.
            float thetaRad = Mathf.Deg2Rad * SolarCameraManager.MainCamera.camera.fieldOfView / 2;
            float distToDest = SolarCameraManager.OptimalDistance;

			_cameraAnimator.SetCurrentFrame();
			if (animated)
			{
				if (SelectedPlanet.IsArtificialSatellite && (previousMainPlanet != earth))
				{
					_cameraAnimator.AnimationTime = timeMove;
				}
				else
				{
					_cameraAnimator.AnimationTime = 1;
				}
			}
			else
			{
				_cameraAnimator.AnimationTime = 0;
			}
			if (animated)
            {
				_cameraAnimator.SetDistanceLn(true);
				_cameraAnimator.StartAnimation(SolarCameraManager.Alpha, thetaRad, distToDest,
											   destPlanetPosition, selectedMainPlanet.BaseGlobalMultiplier,
											   Vector3.up, previousPlanet == SelectedPlanet, false);
			}
			else
			{
				SolarCameraManager.Theta = thetaRad;
				SolarCameraManager.Distance = distToDest;
				SolarCameraManager.MainUp = Vector3.up;
				TotalMultiplier = selectedMainPlanet.BaseGlobalMultiplier;
				QAddRotation = Quaternion.identity;
			}

			// Queues satellites to fade in and out, and main planets whose multiplier must change.
			// Update drives them by animation progress through AnimateSatellites. Without
			// animation the final values are applied at once and the queues are emptied.
			if (SelectedPlanet != sun)
			{
				foreach (Planet child in selectedMainPlanet.Children)
				{
					if (child.GlobalMultiplier != 1)
					{
						_animateOnSatellites.Add(child);
					}
				}
			}
			if ((previousPlanet != sun) && (previousMainPlanet != selectedMainPlanet))
			{
				foreach (Planet child in previousMainPlanet.Children)
				{
					_animateOffSatellites.Add(child);
				}
			}
			foreach (Planet pl in AllPlanets)
			{
				if ((pl.IsMainPlanet) && (pl.GlobalMultiplier != selectedMainPlanet.BaseGlobalMultiplier))
				{
					_animateMainPlanets.Add(pl);
				}
			}
			if (!animated)
			{
				foreach (Planet p in _animateOnSatellites)
				{
					p.GlobalMultiplier = 1;
				}
				foreach (Planet p in _animateOffSatellites)
				{
					p.GlobalMultiplier = 0;
				}
				foreach (Planet p in _animateMainPlanets)
				{
					p.GlobalMultiplier = TotalMultiplier;
				}
				CleanAnimationLists();
			}
		}
	}

	/// <summary>
	/// Null is ignored, and so are bodies outside the pinned planet's family. An orrery animation
	/// that is still running is finished at once: its satellites take the multipliers of its
	/// current progress before the queues are emptied, so the next move starts from consistent
	/// values. Then the selection is swapped and the camera moves. Time limits, auto-move, distance
	/// limits and star positions all follow the new body.
	/// </summary>
	public void SetSelectedPlanet(Planet planet, bool animated, bool ignoreSave)
	{
		if (planet == null) { return; }
		if (theOnlyPlanet != null)
		{
			if ((planet != theOnlyPlanet) && (planet.ParentPlanet != theOnlyPlanet))
			{
				if ((planet.name != "charon") || (theOnlyPlanet.name != "pluto"))
				{
					return;
				}
			}
		}

		// Logs an analytics event with the body's name.
		FlurryAgent.Instance.logEvent("Object selected", new Dictionary<string,string>(){
			{"name", planet.name}
		});

		if (_currentState == State.OrreryMode && _cameraAnimator.Pending) {
			_cameraAnimator.StopAnimationImmediately();
			AnimateSatellites();
			CleanAnimationLists();
		}
		
		if (SelectedPlanet != null)
		{
			SelectedPlanet.Selected = false;
		}

		Planet previousPlanet = SelectedPlanet;

		_selectedPlanet = planet;
		SelectedPlanet.Selected = true;

		if (_cameraAnimator.Pending)
		  _cameraAnimator.StopAnimation();
		SelectPlanetAndMoveCamera(previousPlanet, animated);
		
		// A null selection would give -1, but the date-limit line below dereferences
		// SelectedPlanet anyway.
		TimeMachineManager.MaxJDPerSec = SelectedPlanet ? SelectedPlanet.maxJDPerSecond : -1;
		TimeMachineManager.SetDateLimits(SelectedPlanet.MinValidDate, SelectedPlanet.MaxValidDate);
		StopAutoMove();

		SolarCameraManager.UpdateMinDistance(SelectedPlanet.Radius);
		foreach (Planet star in AllStars)
		{
			star.UpdatePosition(TimeMachineManager.JD, SelectedPlanet);
		}
		
		if (SolarWalkUI.Instance != null)
		{
			SolarWalkUI.Instance.UpdateDynamicLabel(planet.name);
		}
	}
	
	/// <summary>
	/// Instant, unanimated selection by name. It returns whether a body matched.
	/// </summary>
	public bool GoToObject(string objectName)
	{
		Planet p = null;
		foreach(Planet pl in AllPlanets)
		{
			if (pl.name == objectName)
			{
				p = pl;
				break;
			}
		}
		
		if (p != null)
		{
			Debug.Log("GoToObject->SetSelectedPlanet");
			SetSelectedPlanet(p, false, false);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// True when HasPlace accepts itemId for any body in AllPlanets.
	/// </summary>
	public bool IsPlace(string itemId)
	{
		foreach (Planet p in AllPlanets)
		{
			if (HasPlace(p, itemId))
			{
				return true;
			}
		}
		return false;
	}
	
	public bool HasPlace(Planet p, string itemId)
	{
		return false;
	}
	
	public void SetSelectedPlace(Planet p, string itemId)
	{
		if (_currentState == State.OrreryMode && _cameraAnimator.Pending) {
			_cameraAnimator.StopAnimationImmediately();
			AnimateSatellites();
			CleanAnimationLists();
		}
		
		Debug.Log("SetSelectedPlace: requires feature selection code");
	    Vector3 destPoint = Vector3.zero;

		// The block runs only for a nonzero destination. It pauses time, selects p with animation
		// and turns the point's direction into longitude and latitude. It then flies to the
		// minimum distance, looking at the center only if p was already selected.
		if (destPoint != Vector3.zero)
		{
			_cameraAnimator.StopAnimation();
			TimeMachineManager.Pause();
			bool isLookAt = (SelectedPlanet == p);
			SetSelectedPlanet(p, true, true);
			p.UpdateRotation(TimeMachineManager.JD);
			Vector3 positionDiff = p.SurfaceTransform.TransformPoint(destPoint) - p.SurfaceTransform.position;
			positionDiff = positionDiff.normalized;
			
			double dLon, dLat;
			MathEx.DecartToLonLatRad((Vector3D)positionDiff, out dLon, out dLat);
			
			float targetAlpha = (float) dLon;
			float targetTheta = (float) dLat;
			float distance = SolarCameraManager.MinDistance;
			
			MoveCameraToAlphaThetaDistance(targetAlpha, targetTheta, distance, isLookAt);

			StopAutoMove();
		}
	}
	
	/// <summary>
	/// Returns false as soon as any artificial satellite of the earth has a trajectory valid at the
	/// current JD, and true otherwise.
	/// </summary>
	private bool IsSatellitesEnabled()
	{
		foreach (Planet pl in earth.Children)
		{
			if ((pl.IsArtificialSatellite) && (pl.Trajectory.IsValid(TimeMachineManager.JD)))
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Resets the display mode to plain and saves it before leaving for "SceneBlank", so the next
	/// scene starts without stereo.
	/// </summary>
	public void Show3dScene(string sceneName)
	{
		Evrerel.SolarWalk.States.displayMode = Evrerel.SolarWalk.States.DisplayMode.Plain;
		Evrerel.SolarWalk.States.Save();
		currentSceneName = sceneName;
	    Application.LoadLevel("SceneBlank");
	}
	
	public void SetStarLabelActive(bool active)
	{
		if (SolarCameraManager.StarLabelCamera != null)
		{
			SolarCameraManager.StarLabelCamera.SetActive(active);
		}
	}
		
	/// <summary>
	/// Opening stores the current camera pose in the Previous* values, then starts the info clip;
	/// Update moves on to InfoScreen when "info_appear_state" stops. Closing works only from
	/// InfoScreen and is ignored in every other state.
	/// </summary>
	public void InfoAppear(bool appear)
	{
		if (appear)
		{
			Evrerel.SolarWalk.InfoProvider.Instance.InfoObject = SelectedPlanet;

			distanceSpeed = 0;
			StopCameraMovement();
			SolarCameraManager.PreviousAlpha = SolarCameraManager.Alpha;
			SolarCameraManager.PreviousTheta = SolarCameraManager.Theta;
			SolarCameraManager.PreviousDistance = SolarCameraManager.Distance;
			SolarCameraManager.PreviousUp = SolarCameraManager.MainUp;
			_currentState = State.InfoAppear;
			_solarAnimator.InfoAnimation(this, true);
			SelectedPlanet.ShowChild = false;
		}
		else
		{
			if (_currentState != State.InfoScreen)
			{
				return;
			}
			_currentState = State.InfoDisappear;
			_solarAnimator.InfoAnimation(this, false);
			SelectedPlanet.CloseInfo();
			SelectedPlanet.ShowChild = true;
		}
	}

	public void ShowInterior(bool on)
	{
		SelectedPlanet.ShowInterior(on);
	}
	
	/// <summary>
	/// Closing an atlas that was on target animates the camera back to frame the body at screen
	/// size 0.8, or 1 on an external screen.
	/// </summary>
	public void ShowAtlas(bool on)
    {
        bool wasActive = SelectedPlanet.IsAtlasOnTarget;
		SelectedPlanet.ShowAtlas(on);
		if (on == false && wasActive)
		{
			float screenSize = ExternalScreenManager.HasExternalTexture ? 1f : 0.8f;
			_solarAnimator.CameraInfoAnimation(this, SolarCameraManager.GetDistanceToObjectByScreenSize(screenSize, SelectedPlanet.Radius));
		}
	}

	/// <summary>
	/// Inverts and clamps: a coef of 0 gives 1, 0.25 gives 0.75, and anything at or above 1 gives
	/// 0.
	/// </summary>
	public void CenterPlanet(float coef)
	{
		SolarCameraManager.InfoRotationCoefficient = Mathf.Clamp01(1 - coef);
	}

    /// <summary>
    /// Arcball. Both points, taken from the screen center, are scaled by a radius: the larger of
    /// (capped body screen size × half the short side) and half the long side. They are lifted onto
    /// a unit sphere with z = −sqrt(1−x²−y²). Returns false if either point lies outside, or if the
    /// drag has zero length. Example: radius 500 and a drag from the center to (100,0) give
    /// (0,0,−1) and (0.2,0,−0.98), an angle of 11.5° about (0,1,0).
    /// </summary>
    private bool CalcOrthoAndAngle(Vector2 screenPos1, Vector2 screenPos2, ref Vector3 ortho, ref float angle)
	{
		Vector2 screenCenter = new Vector2(Screen.width / 2, Screen.height / 2);
        float screenSize = Mathf.Min(7,SelectedPlanet.PlanetScreenSize);

		double zoneToFullRotation = screenSize * Math.Min(Screen.width, Screen.height) / 2f;
		
		Vector2[] pos = { screenPos1, screenPos2, (screenPos1 + screenPos2) / 2 };

        for (int i = 0; i < 3; ++i)
        {
			_pos[i] = pos[i] - screenCenter;
		}
		
		zoneToFullRotation = Math.Max(zoneToFullRotation, Math.Max(Screen.width, Screen.height) / 2.0);

		if ((_pos[0].magnitude > zoneToFullRotation) || (_pos[1].magnitude > zoneToFullRotation))
		{
			return false;
		}

		for ( int i = 0; i < 3; ++i )
		{
			_posx[i] = _pos[i].x / zoneToFullRotation;
			_posy[i] = _pos[i].y / zoneToFullRotation;
			_posz[i] = -Math.Sqrt(1.0 - _posx[i] * _posx[i] - _posy[i] * _posy[i]);
		}

		double _2dOrthoX = screenPos1.y - screenPos2.y;
		double _2dOrthoY = screenPos2.x - screenPos1.x;
		double _2dOrthoLength = Math.Sqrt(_2dOrthoX * _2dOrthoX + _2dOrthoY * _2dOrthoY);
		double _2dDirX = screenPos2.x - screenPos1.x;
		double _2dDirY = screenPos2.y - screenPos1.y;
		double _2dDirLength = Math.Sqrt(_2dDirX * _2dDirX + _2dDirY * _2dDirY);
		_2dDirX /= _2dDirLength;
		_2dDirY /= _2dDirLength;

		if (_2dOrthoLength == 0) return false;

		_2dOrthoX /= _2dOrthoLength;
		_2dOrthoY /= _2dOrthoLength;

		ortho.x = (float)_2dOrthoX;
		ortho.y = (float)_2dOrthoY;
		ortho.z = 0;

		// ortho equals the drag direction turned 90°, so d is 1 and t is the first point's offset
		// across the drag. Removing that offset from both points puts them on the line through the
		// center parallel to the drag, with their z kept. The rotation then depends only on the
		// drag's position along its own direction.
		double d = _2dOrthoX * (-_2dDirY) + _2dOrthoY * _2dDirX;
		double t = _posx[0] * (-_2dDirY) + _posy[0] * _2dDirX;
		double t2 = t / d;
		
		double _2dShiftX = _2dOrthoX * t2;
		double _2dShiftY = _2dOrthoY * t2;

		_posx[0] -= _2dShiftX;
		_posy[0] -= _2dShiftY;
		_posx[1] -= _2dShiftX;
		_posy[1] -= _2dShiftY;
		
		double length1 = Math.Sqrt(_posx[0] * _posx[0] + _posy[0] * _posy[0] + _posz[0] * _posz[0]);
		double length2 = Math.Sqrt(_posx[1] * _posx[1] + _posy[1] * _posy[1] + _posz[1] * _posz[1]);

		_posx[0] /= length1;
		_posy[0] /= length1;
		_posz[0] /= length1;
		_posx[1] /= length2;
		_posy[1] /= length2;
		_posz[1] /= length2;

		double cosAngle = _posx[0] * _posx[1] + _posy[0] * _posy[1] + _posz[0] * _posz[1];
		angle = (float) (Math.Acos(cosAngle) * 180 / Math.PI);

		// Bodies larger than the screen are damped by a quadratic that equals 1.0 at size 1.
		// Example: size 2 gives 0.715 off macOS and 0.942 on macOS. Selected satellites over size
		// 0.5 are then scaled up by 2×size.
		float screenSizeCompressor = 1;
		if (screenSize > 1f)
        {
			float K = 0.0369f;
			float B = -0.3958f;
			float C = 1.3589f;
			float x = screenSize;
			float x2 = x * x;
            if (Application.platform != RuntimePlatform.OSXPlayer)
            {
				screenSizeCompressor = K * x2 + B * x + C;
            }
			else
			{
				screenSizeCompressor = -0.0168f * screenSize * screenSize - 0.0080f * screenSize + 1.0247f;
			}
		}

		angle *= screenSizeCompressor;
		if (SelectedPlanet.IsArtificialSatellite && screenSize > 0.5f)
		{
			angle *= (2 * screenSize);
		}

		return true;
	}

	public override void OnBegin (Vector2 pos)
	{
		_clickPosition = pos;
        if (IsPlanetMode && SolarWalkUI.Instance)
        {
            SolarWalkUI.Instance.SolarSystemTouchBegin();
        }
	}


	/// <summary>
	/// Picks the nearest collider hit, and sun.FindClosest finds a screen-space candidate at the
	/// centered point. The candidate closer to the camera wins. While a satellite is selected, a
	/// candidate larger than screen size 3 is ignored. Availability and store checks can cancel the
	/// pick. With no UI instance the code goes on to the star labels.
	/// </summary>
	public override void OnClick (Vector2 clickPos)
    {
		if (!IsPlanetMode) { return; }
        CloseStereoInfo();
		Debug.Log("SolarSystem.OnClick");

        if (ExternalScreenManager.HasExternalTexture)
        {
            clickPos = ExternalScreenManager.ConvertPosition(clickPos);
        }

		var ssp = CameraExtensions.ScreenToScreenCenteredPoint(SolarCameraManager.HudCamera.camera, clickPos);

        float distance = 1e10f;
        Planet closestPlanet = null;
        if (closestPlanet == null)
        {
            Ray ray = SolarCameraManager.MainCamera.camera.ScreenPointToRay(clickPos);
            RaycastHit hit = new RaycastHit();
            foreach(Planet p in AllPlanets)
            {
                if (p.ColliderHitTest(ray, ref hit))
                {
					Debug.Log("Hit planet = " + p.name + " on distance " + hit.distance);
                    if (hit.distance < distance)
                    {
                        distance = hit.distance;
                        closestPlanet = p;
                    }
                }
            }
        }

		float distance2 = 1e10f;
		Planet closestFake = null;
		sun.FindClosest(ssp, ref closestFake, ref distance2);

		if (closestPlanet == null)
		{
			closestPlanet = closestFake;
		}
		else if (closestFake != null)
		{
			float distToFake = Vector3.Distance(closestFake.LastPosition, SolarCameraManager.MainCameraTransform.position);
			float distToMaterial = Vector3.Distance(closestPlanet.LastPosition, SolarCameraManager.MainCameraTransform.position);
			
			if (distToFake < distToMaterial)
			{
				distance = distToFake;
				closestPlanet = closestFake;
			}
		}
		
		if (closestPlanet != null)
		{
			if (!SelectedPlanet.IsArtificialSatellite ||
                !(closestPlanet.PlanetScreenSize > 3f))
            {
				if (closestPlanet != SelectedPlanet)
				{
                    if (SolarWalkUI.Instance)
                    {
                        if (!SolarWalkUI.Instance.CheckItemAvailability(closestPlanet.name))
                        {
                            return;
                        }
                        string name = (closestPlanet.IsArtificialSatellite) ? "Satellites" : closestPlanet.name;
                        if (!SolarWalkUI.Instance.ShowStoreIfUnavailable(name))
                        {
						    SetSelectedPlanet(closestPlanet, true, false);
                        }
                        return;
                    }
				}
			}
		}

		if (StarLabels)
		{
            int starNo = StarLabels.HitTest(clickPos, SolarCameraManager.StarLabelCamera.camera);
			if (starNo != -1)
			{
				// Swaps the two star slots and reloads the one now at index 0. The star previously
				// at index 0 stays intact at index 1 while the camera flies away from it. This
				// needs two stars in AllStars.
				Planet oldStar = AllStars[1];
				AllStars[1] = AllStars[0];
				AllStars[0] = oldStar;
				LoadStarData(oldStar, starNo);
                if (!SolarWalkUI.Instance.CheckItemAvailability(oldStar.name))
                {
                    return;
                }
				SetSelectedPlanet(oldStar, true, false);
				return;
			}
		}
        
        SolarWalkUI.Instance.SolarSystemClicked();
	}

	public override void OnEnd ()
	{
        if (IsPlanetMode && SolarWalkUI.Instance)
        {
            SolarWalkUI.Instance.SolarSystemTouchEnd();
        }
	}
	
	/// <summary>
	/// Rotates the camera position about the selected body's surface by angle degrees; up and
	/// alpha/theta follow. With transformOrtho the axis is given in camera space and the rotation
	/// starts from MainPosition. Otherwise it is a world axis and starts from the alpha/theta
	/// position, or from MainPosition when the body sits at the origin.
	/// </summary>
	public void RotateCamera(Vector3 ortho, float angle, bool transformOrtho) {
	    Vector3 worldOrtho;
	    Vector3 position;
        Vector3 planetPosition = SelectedPlanet.SurfaceTransform.position;
		if (transformOrtho) {
		    worldOrtho = SolarCameraManager.MainCameraTransform.TransformDirection(ortho);
			position = SolarCameraManager.MainPosition;
		}
		else
		{
			worldOrtho = ortho;
			position = (planetPosition != Vector3.zero) ? 
							planetPosition + SolarCameraManager.PositionFromAlphaTheta : 
							SolarCameraManager.MainPosition;
		}
		var q = Quaternion.AngleAxis(angle, worldOrtho);
		position = q * (position - planetPosition) + planetPosition;
		SolarCameraManager.MainPosition = position;
		SolarCameraManager.MainUp = q * SolarCameraManager.MainUp;
        SolarCameraManager.SetAlphaTheta(position - planetPosition);
	}


	/// <summary>
	/// Left Alt fakes a parallel two-finger drag, which OnMove2 reads as rotation. Left Control
	/// fakes a second finger fixed at the screen center, which reads as a pinch or twist. A plain
	/// single-finger drag is ignored for 0.6 s after any two-finger gesture.
	/// </summary>
	public override void OnMove (Vector2 pos, Vector2 deltaPos)
    {
        if (Input.GetKey(KeyCode.LeftAlt))
        {
            OnMove2(new Vector2[] { pos, pos + Vector2.right },
                         new Vector2[] { deltaPos, deltaPos });
        } else
        if (Input.GetKey(KeyCode.LeftControl))
        {
            OnMove2(new Vector2[] { pos, new Vector2(Screen.width / 2, Screen.height / 2) },
                         new Vector2[] { deltaPos, Vector2.zero});
        } else
        { 
            if (!IsPlanetMode && _currentState != State.InfoScreen) { return; }
            if (Time.time - _lastMove2Time < MOVE_ON_MOVE_DELAY_SEC) { return; }

		    _clickPosition.x = -1;
    		StopCameraMovement();
    		
    		if (_cameraAnimator.Pending) {
    			_cameraAnimator.StopAnimationImmediately();
    			AnimateSatellites();
    			CleanAnimationLists();
    		}
    		
            SetActionKindToMove(true);
    
    		Vector3 ortho = default(Vector3);
    		float angle = 0;
    		if (!CalcOrthoAndAngle(pos - deltaPos, pos, ref ortho, ref angle)) { return; }

            angle *= moveCoef;
    		
    		if (_currentState == State.InfoScreen)
    		{
    			// On the info screen the axis is turned by the camera azimuth into the body's
    			// frame, and the body turns the opposite way to the drag.
    			ortho = Quaternion.AngleAxis(-Mathf.Rad2Deg * SolarCameraManager.Alpha + 180, Vector3.up) * ortho;
    			anRotPlanet.Target = Quaternion.AngleAxis(-angle, ortho);
    			RotPlanetTime.New = Time.time;
    		}
    		else
    		{
    			Vector3 orthoC = SolarCameraManager.MainCamera.transform.TransformDirection(ortho);
    			anRotCam.Target = Quaternion.AngleAxis(angle, orthoC);
    			MoveTime.New = Time.time;
    		}
    
            _autoMove = false;
        }
	}
	
	/// <summary>
	/// Shared pattern of the RecalcCameraOn* methods. A fresh target with no running ease becomes
	/// End, and the start pose is captured; each frame applies Slerp(identity, End, k) to that
	/// start. A retarget during the ease rebases the start to the current pose and sets End to
	/// Target × End × inverse(q): the new rotation plus what was left. PhysicalCalc restarts k from
	/// 0 but keeps the speed.
	/// </summary>
	public void RecalcCameraOnMoveTarget()
	{
		bool upd = MoveTime.IsUpdated();
		bool act = MoveTime.IsActive();
		if (!act && !upd) { return; }

		float k = PhysicalCalc(ref MoveTime);
		
		bool eulerSlerp = true;
		if (!act)
		{
			if (upd)
			{
				anRotCam.End = anRotCam.Target;
				anRotCam_StartPos = SolarCameraManager.MainPosition - SelectedPlanet.SurfaceTransform.position;
				anRotCam_StartUp = SolarCameraManager.MainUp;
			}
		}

		Quaternion q = (eulerSlerp) ? Quaternion.Slerp(Quaternion.identity, anRotCam.End, k) : Quaternion.Lerp(Quaternion.identity, anRotCam.End, k);
		Vector3 planetPos = SelectedPlanet.SurfaceTransform.position;
		Vector3 pos = q * anRotCam_StartPos + planetPos;
		SolarCameraManager.MainPosition = pos;
		SolarCameraManager.MainUp = q * anRotCam_StartUp;
		SolarCameraManager.SetAlphaTheta(pos - planetPos);

		if (act)
		{
			if (upd)
			{
				anRotCam.End = anRotCam.Target * anRotCam.End * Quaternion.Inverse(q);
				anRotCam_StartPos = SolarCameraManager.MainPosition - SelectedPlanet.SurfaceTransform.position;
				anRotCam_StartUp = SolarCameraManager.MainUp;
			}
		}
	}
	
	/// <summary>
	/// Additive version of the same pattern. Example: Start 100, End −40 and k 0.5 give distance
	/// 80. A new Target −10 then makes End −40+20−10 = −30 and Start 80, so the ease ends at 50,
	/// the same as 100−40−10. distanceSpeed is zeroed so that the limit spring in Update restarts
	/// afterwards.
	/// </summary>
	public void RecalcCameraOnZoomTarget()
	{
		bool upd = ZoomTime.IsUpdated();
		bool act = ZoomTime.IsActive();
		if (!act && !upd) { return; }

		distanceSpeed = 0;

		float k = PhysicalCalc(ref ZoomTime);
		
		if (!act)
		{
			if (upd)
			{
				anCameraDistance.End = anCameraDistance.Current;
				anCameraDistance.Start = SolarCameraManager.Distance;
			}
		}
		
		double dd = anCameraDistance.End * k;
		double dist = anCameraDistance.Start + dd;
		SolarCameraManager.Distance = (float) dist;
		
		if (act)
		{
			if (upd)
			{
				anCameraDistance.End -= dd;
				anCameraDistance.End += anCameraDistance.Target;
				anCameraDistance.Start = dist;
			}
		}
	}


    /// <summary>
    /// Eases the camera up vector. Start is the rotation from world up to the current up, so the
    /// result is always rebuilt from world up.
    /// </summary>
    public void RecalcCameraOnSwirlTarget()
	{
		bool upd = SwirlTime.IsUpdated();
		bool act = SwirlTime.IsActive();
		if (!act && !upd) { return; }

		float k = PhysicalCalc(ref SwirlTime);

		bool eulerSlerp = true;
		if (!act)
		{
			if (upd)
			{
				anCameraUpQ.End = anCameraUpQ.Target;
				anCameraUpQ.Start = Quaternion.FromToRotation(Vector3.up, SolarCameraManager.MainUp);
			}
		}
		
		Quaternion q = (eulerSlerp) ? Quaternion.Slerp(Quaternion.identity, anCameraUpQ.End, k) : Quaternion.Lerp(Quaternion.identity, anCameraUpQ.End, k);
		SolarCameraManager.MainUp = q * anCameraUpQ.Start * Vector3.up;
		

		if (act)
		{
			if (upd)
			{
                anCameraUpQ.End = anCameraUpQ.Target * anCameraUpQ.End * Quaternion.Inverse(q);
				anCameraUpQ.Start = Quaternion.FromToRotation(Vector3.up, SolarCameraManager.MainUp);
			}
		}
	}

	
	/// <summary>
	/// Eases the selected body's own rotation on the info screen through RotatePlanetInInfo,
	/// starting from its current surface rotation.
	/// </summary>
	public void RecalcCameraOnRotPlanetTarget()
	{
		bool upd = RotPlanetTime.IsUpdated();
		bool act = RotPlanetTime.IsActive();
		if (!act && !upd) { return; }

		float k = PhysicalCalc(ref RotPlanetTime);
		
		bool eulerSlerp = true;
		if (!act)
		{
			if (upd)
			{
				anRotPlanet.End = anRotPlanet.Target;
				anRotPlanet.Start = SelectedPlanet.SurfaceTransform.rotation;
			}
		}
		
		Quaternion q = (eulerSlerp) ? Quaternion.Slerp(Quaternion.identity, anRotPlanet.End, k) : Quaternion.Lerp(Quaternion.identity, anRotPlanet.End, k);
		
		SelectedPlanet.RotatePlanetInInfo(q * anRotPlanet.Start);
		
		if (act)
		{
			if (upd)
			{
				anRotPlanet.End = anRotPlanet.Target * anRotPlanet.End * Quaternion.Inverse(q);
				anRotPlanet.Start = SelectedPlanet.SurfaceTransform.rotation;
			}
		}
	}
	
	/// <summary>
	/// Eases QAddRotation, the extra rotation that Update applies on top of the look-at rotation.
	/// </summary>
	public void RecalcCameraOnQAddTarget()
	{
		bool upd = QAddTime.IsUpdated();
		bool act = QAddTime.IsActive();
		if (!act && !upd) { return; }

		float k = PhysicalCalc(ref QAddTime);

		bool eulerSlerp = true;
		if (!act)
		{
			if (upd)
			{
				anQAdd.End = anQAdd.Target;
				anQAdd.Start = QAddRotation;
			}
		}
		
		Quaternion q = (eulerSlerp) ? Quaternion.Slerp(Quaternion.identity, anQAdd.End, k) : Quaternion.Lerp(Quaternion.identity, anQAdd.End, k);
		QAddRotation = q * anQAdd.Start;
		
		if (act)
		{
			if (upd)
			{
				anQAdd.End = anQAdd.Target * anQAdd.End * Quaternion.Inverse(q);
				anQAdd.Start = QAddRotation;
			}
		}
	}

    /// <summary>
    /// Fakes a pinch: two fingers at ±(100,0) move by ±10·dy. Example: dy 1 shrinks the separation
    /// from 200 to 180. The opposite deltas give a dot product of −1, so OnMove2 treats it as a
    /// zoom with logStep 0.2, bringing the camera closer.
    /// </summary>
    public override void OnWheel(float dy)
    {
        var pos0 = new Vector2(100, 0);
        var delta0 = new Vector2(dy * 10, 0);
        OnMove2(new Vector2[] { pos0 , -pos0 },
                     new Vector2[] { delta0 , -delta0 });
    }

    /// <summary>
    /// Fakes a parallel two-finger drag, second finger 10 px to the right, with the delta doubled.
    /// OnMove2 reads it as rotation.
    /// </summary>
    public override void OnMoveRight(Vector2 pos, Vector2 delta)
    {
        var pos1 = pos + new Vector2(10, 0); 
        delta.x = delta.x * 2;
        delta.y = delta.y * 2;
        OnMove2(new Vector2[] { pos, pos1 },
                new Vector2[] { delta, delta });
    }

	/// <summary>
	/// Sorts a two-finger step by kind. Parallel deltas (dot &gt; 0.5, lengths within a ratio of 1)
	/// rotate through QAdd. A change of separation larger than half the twist arc zooms, and
	/// anything else swirls. Each kind refuses to start within 0.2 s of a different kind, so one
	/// gesture does not flicker between kinds.
	/// </summary>
	public override void OnMove2 (Vector2[] pos, Vector2[] deltaPos)
    {
        Vector3 planetPos = SelectedPlanet.SurfaceTransform.position;

        StopCameraMovement();
        SetActionKindToMove(false);
        _clickPosition = new Vector2(-1, -1);

        Vector2 v1 = pos[0] - pos[1];
        Vector2 v2 = v1 + (deltaPos[1] - deltaPos[0]);
        float orLen1 = v1.magnitude;
        float orLen2 = v2.magnitude;
        v1 = v1 / orLen1;
        v2 = v2 / orLen2;
        // d is the sine of the angle between the old and new separation vectors. rotateAngle is
        // twice its arcsine, and rotateDist the arc that angle sweeps at the old separation.
        float d = v1.x * v2.y - v1.y * v2.x;
        float rotateAngle = 2 * Mathf.Asin(-d);
        float moveDist = Mathf.Abs(orLen1 - orLen2); 
        float rotateDist = Mathf.Abs(rotateAngle * orLen1);
        Vector2[] unitDeltas = { deltaPos[0].normalized, deltaPos[1].normalized };
        float dotProduct = Vector2.Dot(unitDeltas[0], unitDeltas[1]);
        float[] deltasLens = { deltaPos[0].magnitude, deltaPos[1].magnitude };
        float deltaDiffRatio = Mathf.Abs(deltasLens[0] - deltasLens[1]) / (deltasLens[0] + 1e-5f);
        const float MAX_DELTA_DIFF_RATIO = 1.0f;
        if (dotProduct > 0.5f && deltaDiffRatio < MAX_DELTA_DIFF_RATIO)
        {
            if (!IsPlanetMode) { return; }
            if (Time.time - _lastMove2Time < 0.2 && _lastMove2Kind != 0) { return; }

            Vector2 avgDelta = (deltaPos[0] + deltaPos[1]) / 2;
            Vector2 avgPos = (pos[0] + pos[1]) / 2;

            SetActionKindToMove(true);

            Vector3 axe = default(Vector3);
            float angle = 0;
            if (!CalcOrthoAndAngle(avgPos - avgDelta, avgPos, ref axe, ref angle)) { return; }

            angle *= rotCoef;

            float screenSizeCompressor = 1;
            // Large bodies get a stronger tilt: screen size 1–2 is mapped onto 1–7, and 2–7 onto
            // 7–30.
            if (SPSS > 1)
            {
                if (SPSS < 2)
                {
                    screenSizeCompressor = Evrerel.Lib.MathEx.RemapToRange(SPSS, 1, 2, 1, 7);
                } else
                {
                    screenSizeCompressor = Evrerel.Lib.MathEx.RemapToRange(SPSS, 2, 7, 7, 30);
                }
            }
            anQAdd.Target = Quaternion.AngleAxis(-angle * screenSizeCompressor, axe);

            Quaternion nextRot = anQAdd.Target;
            if (QAddTime.IsActive())
            {
                nextRot = nextRot * anQAdd.End * anQAdd.Start;
            }

            // If the total tilt would pass the limit, the target shrinks by k². k falls from 1 to
            // 0 as the overshoot grows to 1.5×limit+1. Example: limit 80 and a total of 100 give k
            // = 1 − 20/121 = 0.835, so k² = 0.70.
            float anAngle = Mathf.Abs(Quaternion.Angle(Quaternion.identity, nextRot));
            if (anAngle > _qAddLimitAngle)
            {
                float k = 1 - Mathf.Clamp01((anAngle - _qAddLimitAngle)/(_qAddLimitAngle * 1.5f + 1));
                anQAdd.Target = Quaternion.Slerp(Quaternion.identity, anQAdd.Target, k*k);
            }
            
            QAddTime.New = Time.time;
            _lastMove2Time = Time.time;
            _lastMove2Kind = 0;
        } else
        if (moveDist > 0.5f * rotateDist)
        {
            if (!CanZoom){ return; }
            if (Time.time - _lastMove2Time < 0.2 && _lastMove2Kind != 1) { return; }
            // Zooms in log space: the separation change ×0.01, damped by f² with f = 1/(1+screen
            // size). Below f 0.35 it is boosted back by up to ×4, and near size 0 it is tripled.
            // Example: size 3 gives f 0.25, so ×0.0625, then ×2.47, a net ×0.154.
            float logStep = (orLen1 - orLen2) * 0.01f;
						logStep *= zoomCoef;
			
			double dist = SolarCameraManager.Distance;
			// While a zoom ease runs, the step starts from its final destination, so quick pinches
			// add up instead of restarting from the current distance.
			if (ZoomTime.IsActive())
			{
				dist = anCameraDistance.Start + anCameraDistance.End;
			}
			
			float size = GetCircleScreenSizeByDistance(SelectedPlanet.Radius, (float) dist);
			float f = 1 / (1 + size);
			float f2 = f * f;
			logStep *= f2;
			
			if (1 - f < 0.0001)
			{
				logStep *= (2.5f + -0.00015f * (1 - f));
			}
			
			if (f < 0.35f)
			{
				f2 /= (0.35f * 0.35f);
				logStep *= (f2 * 1.0f + (1 - f2) * 4);
			}

            float minLimit = SolarCameraManager.MinDistance;
            float minLimitAccessible = minLimit * 0.97f;

            float maxLimit = SolarCameraManager.MaxDistance;
            float maxLimitAccessible = maxLimit * 1.40f;

			// The target is clamped to [0.97·min, 1.4·max]. Beyond the soft limits the step is
			// damped by (1−s)², s being half the overshoot fraction. Example: min 100 and a target
			// of 98.5 give s 0.25, so the step is ×0.56. Update later springs the distance back
			// inside [min, max].
			double destPoint = Math.Exp( Math.Log(dist) - logStep);
            if (destPoint < minLimitAccessible)
            {
                destPoint = minLimitAccessible;
            } else if (destPoint > maxLimitAccessible)
            {
                destPoint = maxLimitAccessible;
            }           
            double dif = destPoint - dist;
            if (destPoint < minLimit)
            {
                double s = minLimit - destPoint;
                float s_proc = Mathf.Clamp01(0.5f * (float) (s / (minLimit - minLimitAccessible)));
                dif *= (1 - s_proc) * (1 - s_proc);
            }
            if (destPoint > maxLimit)
            {
                double s = destPoint - maxLimit;
                float s_proc = Mathf.Clamp01(0.5f * (float) (s / (maxLimitAccessible - maxLimit)));
                dif *= (1 - s_proc) * (1 - s_proc);
            }
            anCameraDistance.Target = dif;
			
			ZoomTime.New = Time.time;
            _lastMove2Time = Time.time;
            _lastMove2Kind = 1;
        } else
        if (rotateDist > 0.5f * moveDist)
        {
            if (Time.time - _lastMove2Time < 0.2 && _lastMove2Kind != 2) { return; }
            float angle = rotateAngle;
            // Radians to degrees. The twist axis runs from the body to the camera.
            angle *= 57.29578f;
            angle *= swirlCoef;
            if (_currentState == State.InfoScreen)
            {
                anRotPlanet.Target = Quaternion.AngleAxis(-angle, SolarCameraManager.MainPosition - planetPos);
                RotPlanetTime.New = Time.time;
            } else
            {
                anCameraUpQ.Target = Quaternion.AngleAxis(angle, SolarCameraManager.MainPosition - planetPos);
                SwirlTime.New = Time.time;
            }
            _lastMove2Time = Time.time;
            _lastMove2Kind = 2;
        }
	}
	
    private bool StopSlideOnJDPerSecond()
    {
		return false;
	}
	
	/// <summary>
	/// A fling starts auto-rotation, except outside planet mode, on satellites, or within 0.6 s of
	/// a two-finger gesture. Swapping the points reverses the axis from CalcOrthoAndAngle. The
	/// speed, clamped to ±180 °/s, is mapped onto ±7° per frame. The axis and angle are flipped
	/// together so the axis y is never negative. Update then decays the angle toward ±0.1°, never
	/// to 0.
	/// </summary>
	public override void OnSlide (Vector2 pos, Vector2 deltaPos, float deltaTime)
    {
        if (!IsPlanetMode || 
            (SelectedPlanet != null && SelectedPlanet.IsArtificialSatellite) ||
			StopSlideOnJDPerSecond())
        {
			return;
		}
        
        if (Time.time - _lastMove2Time < MOVE_ON_MOVE_DELAY_SEC) { return; }

        Vector3 ortho = default(Vector3);
        float angle = 0;
		if (!CalcOrthoAndAngle(pos, pos-deltaPos, ref ortho, ref angle)) { return; }

		angle *= slideCoef;
		float speed = Mathf.Clamp(-angle/deltaTime, -180, 180);

		StopCameraMovement();
		_slideAngle = MathEx.RemapToRange(speed, -180, 180, -MAX_ANGLE_SPEED, MAX_ANGLE_SPEED);
		_slideAxe = ortho;
		if (_slideAxe.y < 0)
		{
			_slideAxe *= -1;
			_slideAngle *= -1;
		}
		_autoMoveJustStarted = true;
		_autoMove = true;
		MoveTime.Reset();
	}

	/// <summary>
	/// The anaglyph toggle restyles all bodies and stars, reloads the interface, and reruns
	/// UpdateSunEffect, which turns the sun effect off in anaglyph mode. With high-performance
	/// stars the fake glow is on only in anaglyph mode; otherwise the glow object is refreshed.
	/// </summary>
	private void OnStereoAnaglyphChanged()
	{
		Debug.Log("SolarSystem OnStereoAnaglyphChanged");
		if (Evrerel.SolarWalk.States.ShowStereoInfo && Evrerel.SolarWalk.States.IsAnaglyphDisplayMode)
		{
             ShowStereoInfo();
		}
        if (!Evrerel.SolarWalk.States.IsAnaglyphDisplayMode) {
            CloseStereoInfo();
        }
        foreach (Planet p in AllPlanets)
        {
		    p.SetStereoModeAnaglyph(Evrerel.SolarWalk.States.IsAnaglyphDisplayMode);
        }
        foreach (Planet p in AllStars)
        {
		    p.SetStereoModeAnaglyph(Evrerel.SolarWalk.States.IsAnaglyphDisplayMode);
        }
		SolarWalkUI.Instance.ReloadInterface();
        UpdateSunEffect();
        if (FeaturesAvailability.UseHighPerformanceStars)
        {
            sunGlowFake.enabled = Evrerel.SolarWalk.States.IsAnaglyphDisplayMode;
        } else
        {
            sunGlowFake.UpdateObject();
        }
    }
	
	private void OnStereoTVChanged(bool isStereoTV)
	{
		Debug.Log("Solar system stereo tv changed");
		foreach (Planet p in AllPlanets)
		{
			p.SetStereoModeTV(isStereoTV);
		}
        pointsManager.ApplyMaterials(isStereoTV);
	}
	
	/// <summary>
	/// Recomputed every Update as |ΔJD| / frame time.
	/// </summary>
	public double JDPerSecond;

	private void ShowStereoInfo()
	{
		CloseStereoInfo();
		_stereoInfo = (GameObject)Instantiate(Resources.Load("StereoInfo"));
		_stereoInfo.name = "StereoInfo";
		_stereoInfo.transform.position = new Vector3(0,0,5);
		_stereoInfoTimer = 4;
		TextMesh tm = _stereoInfo.GetComponent<TextMesh>();
		// Portrait uses 15 × PixelScale; landscape uses a fixed 40.
		tm.fontSize = (int) ((Screen.width <= Screen.height) ? 15 * PixelScale : 40);
		int lines;
		tm.text = Strings.AlignText(Localization.Localize("StereoInfoBody"), 50, out lines);
	}
	
	public void CloseStereoInfo()
	{
		if (_stereoInfo != null)
		{
			UnityEngine.Object.Destroy(_stereoInfo);
			_stereoInfo = null;
			_stereoInfoTimer = 0;
		}
	}
	
	
	
	/// <summary>
	/// True while the camera is within SOLAR_SYSTEM_SIZE of the origin and no star is selected.
	/// </summary>
	public bool WantTimeMachine()
	{
		const float maxDist = SOLAR_SYSTEM_SIZE; // kilometers
		return (SolarCameraManager.MainPosition.magnitude <= maxDist) && (!SelectedPlanet.IsStar);
	}

	private void StopAutoMove()
	{
        SetActionKindToMove(false);
        _autoMove = false;
	}
	
	/// <summary>
	/// Acts only when the action kind changes. Outside the info screen, the position adjusted by
	/// the collision pass becomes MainPosition, and alpha, theta and distance are rebuilt from it.
	/// The next gesture then starts from the pose actually shown.
	/// </summary>
	private void SetActionKindToMove(bool isMove)
	{
        if (_actionIsZoom != isMove) { return; }
		_actionIsZoom = !isMove;
		if (_currentState != State.InfoScreen)
		{
			SolarCameraManager.MainPosition = SolarCameraManager.UpdatedPosition;
		}
		Vector3 planetPos = SelectedPlanet.SurfaceTransform.position;
		SolarCameraManager.SetAlphaTheta(SolarCameraManager.MainPosition - planetPos);
		SolarCameraManager.Distance = (SolarCameraManager.MainPosition - planetPos).magnitude;
    }

	/// <summary>
	/// Fades by the camera animator's progress p. Incoming artificial satellites use min(1, 4p),
	/// other incoming bodies p, and outgoing ones 1−p. Example: p 0.2 gives 0.8, 0.2 and 0.8. Main
	/// planets follow the animator's interpolated TotalMultiplier.
	/// </summary>
	private void AnimateSatellites()
	{
		foreach (Planet p in _animateOnSatellites)
		{
			if (p.IsArtificialSatellite)
			{
				p.GlobalMultiplier = Mathf.Min(1, 4 * _cameraAnimator.Progress);
			}
			else
			{
				p.GlobalMultiplier = _cameraAnimator.Progress;
			}
		}

		foreach (Planet p in _animateOffSatellites)
		{
			p.GlobalMultiplier = 1 - _cameraAnimator.Progress;
		}

		foreach (Planet p in _animateMainPlanets)
		{
			p.GlobalMultiplier = _cameraAnimator.TotalMultiplier;
		}
	}

	private void CleanAnimationLists()
	{
		_animateOnSatellites.Clear();
		_animateOffSatellites.Clear();
		_animateMainPlanets.Clear();
	}

    /// <summary>
    /// Drops any prefix up to the first '/', if it is not at index 0. Example: "earth/moon" is
    /// looked up as "moon". Returns an empty string when nothing matches.
    /// </summary>
    public string GetParentName(string itemName)
    {
        string parentName = string.Empty;
		int index = itemName.IndexOf('/');
		if (index > 0)
		{
			itemName = itemName.Substring(index + 1, itemName.Length-index-1);
		}
		foreach (Planet p in AllPlanets)
		{
			if (p.name == itemName)
			{
				parentName = p.ParentName;
				break;
			}
		}
        return parentName;
    }

    public void SolarObjectSelectedFromSearch(string itemName)
    {
		int index = itemName.IndexOf('/');
		if (index > 0)
		{
			itemName = itemName.Substring(index + 1, itemName.Length-index-1);
		}
		foreach (Planet p in AllPlanets)
		{
			if (p.name == itemName)
			{
				SetSelectedPlanet(p, true, true);
				break;
			}
		}
    }
	
	/// <summary>
	/// Artificial satellites are searched only among the earth's children, and selecting one sets
	/// time to now. Otherwise the name is tried as a place, and if that fails the UI opens a 3D
	/// scene by that name.
	/// </summary>
	public void SatelliteSelectedFromSearch(string itemName)
	{
        Debug.Log("Satellite selected from search: name = " + itemName);
		bool satelliteFound = false;
		foreach (Planet p in earth.Children)
		{
			if (!p.IsStar && p.name == itemName)
			{
				TimeMachineManager.Now = true;
				SetSelectedPlanet(p, true, true);
				satelliteFound = true;
				break;
			}
		}
		
		if (!satelliteFound)
		{
			Planet destPlanet = null;
			foreach (Planet p in AllPlanets)
			{
				if (HasPlace(p, itemName))
				{
					destPlanet = p;
					break;
				}
			}
			if (destPlanet != null)
			{
				SetSelectedPlace(destPlanet, itemName);
			}
			else
            {
				SolarWalkUI.Instance.Show3dScene(itemName);
            }
		}
	}
  
	public void SatelliteSelectedFromStore(string itemName)
	{
		foreach (Planet p in earth.Children)
		{
			if (!p.IsStar && p.name == itemName)
			{
				TimeMachineManager.Now = true;
				SetSelectedPlanet(p, true, true);
				break;
			}
		}
	}
	
	/// <summary>
	/// Uses the same two-slot star swap as OnClick, and selects the star with animation if the UI
	/// reports it available.
	/// </summary>
	public void StarSelectedFromSearch(string itemName)
	{
		int newStarNo = -1;
		for (int i = 0; i < PlanetLoader.StarInfos.Count; i++)
		{
			if (PlanetLoader.StarInfos[i].Name == itemName)
			{
				newStarNo = i;
				break;
			}
		}
		
		if (newStarNo != -1)
		{
			Planet oldStar = AllStars[1];
			AllStars[1] = AllStars[0];
			AllStars[0] = oldStar;
			LoadStarData(oldStar, newStarNo);
			if (!SolarWalkUI.Instance.CheckItemAvailability(oldStar.name))
			{
				return;
			}
			SetSelectedPlanet(oldStar, true, true);
			return;
		}
	}

	/// <summary>
	/// PrevAutoMove is what SaveCurrentState writes, and LoadCurrentState restores it into
	/// AutoMove.
	/// </summary>
	public void UITouched()
	{
		PrevAutoMove = AutoMove;
		AutoMove = false;
		CloseStereoInfo();
	}
	
	
	/// <summary>
	/// The stereo caption closes after its timer runs out or on any screen-size change. The
	/// previous size is recorded at the end of Update.
	/// </summary>
	private void UpdateStereoInfo()
	{
		if (_stereoInfo != null)
		{
			_stereoInfoTimer -= Time.deltaTime;
			if (_stereoInfoTimer <= 0)
			{
				CloseStereoInfo();
			}
			if ((Screen.width != _prevScreenWidth) || (Screen.height != _prevScreenHeight))
			{
				CloseStereoInfo();
			}
		}
	}

    /// <summary>
    /// Divides the distance by the new aspect ratio, but not below the minimum. Example: 1920x1080
    /// gives 1.78, so a distance of 1000 becomes 562. DistanceLn is refreshed because later code
    /// reads it.
    /// </summary>
    void OnOrientationChanged()
    {
        if (SelectedPlanet != null)
        {
            SolarCameraManager.Distance = Mathf.Max(SolarCameraManager.MinDistance, 
                                                    SolarCameraManager.Distance / ((Screen.width * 1.0f) / Screen.height));
            SolarCameraManager.DistanceLn = Mathf.Log(SolarCameraManager.Distance);
        }
    }

    /// <summary>
    /// Per-frame order: input, eased gesture targets, the camera animator, distance limits and
    /// satellite fades, body motion, and the choice of camera pose source. Then follow limit
    /// springs, camera placement, collision avoidance, fling rotation and the final rotation, and
    /// last the state transitions and the particle layers.
    /// </summary>
    void Update()
    {
        Layout(null);
        FullScreen.CheckFullScreen();

        UpdateStereoInfo();
        UpdateSunEffect();
        Platform.WindowInfo.UpdateMainWindow();
		
		// Decays fling speed toward ±0.1° over about 1 s with SmoothDamp, snapping once it
		// arrives. Decay is paused while a drag is easing.
		if ((_slideAngle != 0) && (!MoveTime.IsActive()))
		{
			float dest = (_slideAngle < 0) ? -MIN_ANGLE_SPEED : MIN_ANGLE_SPEED;
			if (Mathf.Abs(_slideAngle) > MIN_ANGLE_SPEED)
			{
				_slideAngle = Mathf.SmoothDamp(_slideAngle, dest, ref slideAngleSpeed, 1);
				SetActionKindToMove(true);
			}
			if (Mathf.Approximately(_slideAngle, dest))
			{
				_slideAngle = dest;
				slideAngleSpeed = 0;
			}
		}

		if (ExternalFunctions.HasMemoryWarning())
		{
			Debug.Log("Run garbage collector on MemoryWarning");
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
		
		// Polls mouse and hardware input in planet and info modes. If that input deactivated this
		// object, the rest of the frame is skipped.
		if (IsPlanetMode || _currentState == State.InfoScreen)
		{
            MouseManager.Update();
            HardwareInputManager.Update();
            if (!gameObject.activeSelf)
            {
                return;
            }
		}
		
		RecalcCameraOnMoveTarget();	
		RecalcCameraOnZoomTarget();	
		RecalcCameraOnSwirlTarget();
		RecalcCameraOnQAddTarget();
		RecalcCameraOnRotPlanetTarget();
		
		bool cameraIsAnimating = false;
		if (_cameraAnimator.Pending)
		{
			_cameraAnimator.AnimationStep();
			cameraIsAnimating = true;
		}

		if (SelectedPlanet != null)
		{
			SolarCameraManager.UpdateDistanceLimits(SelectedPlanet.MinCameraDistanceToPlanet, SelectedPlanet.Radius,
			                                        SelectedPlanet.IsArtificialSatellite ? 1.5f : 1);
		}

		if (cameraIsAnimating)
		{
			AnimateSatellites();
		}
		if (!cameraIsAnimating)
		{
			CleanAnimationLists();
		}

		JDPerSecond = TimeMachineManager.JDPerSec;
		JDPerSecond = Math.Abs(JDPerSecond);
		double touchSpeed = TimeMachineManager.TouchJDPerSec;
		if (JDPerSecond == 0)
		{
			touchSpeed = 0;
		}

	    double jdDif = TimeMachineManager.JD - _previousJD;
	    _previousJD = TimeMachineManager.JD;

		JDPerSecond = Math.Abs(jdDif/Time.deltaTime);

		float sphereFadeStarSizeK = Mathf.Clamp01(Mathf.Abs(SolarCameraManager.Theta));
		float starSizeK = 1;

		Quaternion prevRotation = Quaternion.identity;
        if (SelectedPlanet != null)
        {
            prevRotation = SelectedPlanet.SurfaceTransform.rotation;
        }

		// Walks up to the body whose parent is the sun, or to the root. With the sun selected, the
		// sun itself is the result.
		Planet mainPlanet = SelectedPlanet;
        while (mainPlanet != null && mainPlanet.ParentPlanet != null && mainPlanet.ParentPlanet != sun)
        {
            mainPlanet = mainPlanet.ParentPlanet;
        }

		IsAnimating = _solarAnimator.animation.isPlaying || _cameraAnimator.Pending;

        if (sun != null)
        {
		    sun.Move(_previousJD, touchSpeed, starSizeK, sphereFadeStarSizeK, -mainPlanet.GetRealPositionByJD(_previousJD),
                    SolarCameraManager.MainPosition);
        }

        if (SelectedPlanet != null && !SelectedPlanet.IsMainPlanet)
        {
            foreach (Planet p in AllPlanets)
            {
            	p.RotateArt(Vector3.zero, _previousJD);
            }
        }	

        if (SelectedPlanet != null && SelectedPlanet.pEmTail != null)
		{
            Vector3 planetPosition = SelectedPlanet.Trajectory.GetSplinedPosition(_previousJD);
            Vector3 sunPosition = sun.Trajectory.GetSplinedPosition(_previousJD);
            Vector3 v = planetPosition - sunPosition;
            SelectedPlanet.pEmTail.worldVelocity = -v.normalized * SelectedPlanet.tailVelocityCoef;
            SelectedPlanet.pEmTailOrrery.worldVelocity = -v.normalized * SelectedPlanet.tailVelocityCoef * SelectedPlanet.MultRadius;
		}

        if (sun != null)
        {
		    _sunLight.transform.position = sun.LastPosition;
        }

        // Rotation the selected body's surface made this frame. Later steps use it to carry the
        // camera around a satellite. It stays identity on the first frame after a restore.
        Quaternion dQ = Quaternion.identity;
        if (SelectedPlanet == null || _waitForPlanetPositioning)
        {
            dQ = Quaternion.identity;
        } else
        {
            dQ =  SelectedPlanet.SurfaceTransform.rotation * Quaternion.Inverse(prevRotation);
        }

        float znear = 10;

		// Near plane at half the smaller of the camera's clearance above the selected surface and
		// its distance from the origin minus the main planet's radius, capped at 10. Negative
		// values become 0.001. Example: distance 30 and radius 6 give 24, halved to 12, capped to
		// 10.
		float toSun = 10;
		if (mainPlanet != null)
		{
			toSun = Mathf.Min(SolarCameraManager.Distance - SelectedPlanet.Radius, 
		                      SolarCameraManager.MainPosition.magnitude - mainPlanet.Radius) / 2.0f;
		}
		
		if (toSun < 0) { toSun = 0.001f; }
		if (toSun > 10) { toSun = 10; }
		znear = toSun;

		if (znear != SolarCameraManager.ZNear)
		{
			SolarCameraManager.SetZNear(znear);
		}
		
		Animation solarAnim = _solarAnimator.animation;
		
		// One pose source per frame: the camera animator, unless its time is 0. Otherwise the
		// orrery list clips rebuild the distance from DistanceLn, and the info clips hand over to
		// the camera manager. If none of these apply, the camera follows the main planet's orbit.
		if ((cameraIsAnimating) && (_cameraAnimator.AnimationTime != 0))
		{
			SolarCameraManager.Alpha = _cameraAnimator.Alpha;
			SolarCameraManager.Theta = _cameraAnimator.Theta;
			SolarCameraManager.Distance = _cameraAnimator.Distance;
			SolarCameraManager.MainRotation = _cameraAnimator.Rotation;
			SolarCameraManager.MainUp = _cameraAnimator.CameraUp;
			QAddRotation = Quaternion.Slerp(QAddRotation, Quaternion.identity, _cameraAnimator.Progress);
			TotalMultiplier = _cameraAnimator.TotalMultiplier;
		}
		else if (solarAnim.IsPlaying("list_planets_appear_state") || solarAnim.IsPlaying("list_planets_disappear_state"))
		{
			SolarCameraManager.Distance = Mathf.Exp(SolarCameraManager.DistanceLn);
		} 
		else if (solarAnim.IsPlaying("info_appear_state") || solarAnim.IsPlaying("info_disappear_state") || solarAnim.IsPlaying("info_camera_state"))
		{
            SolarCameraManager.UpdateInfoAnimation();
		}
		else
		{
			if ((SolarCameraManager.Distance < 1e10f) && (IsPlanetMode) && 
			    (SelectedPlanet != null) && (!SelectedPlanet.IsStar) &&
			    (mainPlanet.Trajectory.OrbitPeriod != 0) &&  
			    (!MoveTime.IsActive()) && (!_autoMove) && !_waitForPlanetPositioning)
			{
				// Rotates the camera about world up by the orbital angle covered in ΔJD. Example:
				// a period of 365.25 and ΔJD 1 give 0.0172 rad, about 0.99°.
				float angle = (float)(2 * Mathf.PI * jdDif / mainPlanet.Trajectory.OrbitPeriod);
				RotateCamera(Vector3.up, -angle*57.29578f, false);
			}
			
			SolarCameraManager.DistanceLn = Mathf.Log(SolarCameraManager.Distance);
		}

        SolarCameraManager.NormalizeAlphaTheta();

		Vector3 geoCenter = Vector3.zero;
		if (SelectedPlanet != null)
		{
			geoCenter = SelectedPlanet.SurfaceTransform.position;
		}

		// Tilt limit by body screen size: below 1 it is 14–15°, from 1 to 2 it is 15–40°, and
		// above that 80°. On the info screens it is 1°.
		if (SelectedPlanet != null)
		{
			_qAddLimitAngle = 1;
			SPSS = SelectedPlanet.PlanetScreenSize;
			_qAddLimitAngle = 80;
			if (SPSS < 1)
			{
				_qAddLimitAngle = MathEx.RemapToRange(SPSS, 0, 1, 14, 15);
			}
			else if (SPSS < 2)
			{
				_qAddLimitAngle = MathEx.RemapToRange(SPSS, 1, 2, 15, 40);
			}
			else
			{
				_qAddLimitAngle = 80;
			}
			if (_currentState == State.InfoScreen || _currentState == State.InfoAppear)
			{
				_qAddLimitAngle = 1;
			}
		}
		

		// With no touches, a distance outside the limits springs back over 0.5 s and snaps once
		// the speed is about 0. An extra tilt beyond its limit eases back over 0.6 s.
		if (Input.touchCount == 0)
		{
			if (!ZoomTime.IsActive() && CanZoom)
			{
				bool distanceIsModified = false;
                float MinDist = SolarCameraManager.MinDistance;
                float MaxDist = SolarCameraManager.MaxDistance;
				if (SolarCameraManager.Distance < MinDist) {
					SolarCameraManager.Distance = Mathf.SmoothDamp(SolarCameraManager.Distance, MinDist, ref distanceSpeed, 0.5f);
					distanceIsModified = true;
				}
				if (SolarCameraManager.Distance > MaxDist) {
					SolarCameraManager.Distance = Mathf.SmoothDamp(SolarCameraManager.Distance, MaxDist, ref distanceSpeed, 0.5f);
					distanceIsModified = true;
				}
				if ((distanceIsModified) && (Mathf.Approximately(distanceSpeed, 0))) {
					SolarCameraManager.Distance = Mathf.Clamp(SolarCameraManager.Distance, MinDist, MaxDist);
				}
            }
				
			if (!QAddTime.IsActive())
			{
                float anAngle = Quaternion.Angle(Quaternion.identity, QAddRotation);
                if (anAngle > _qAddLimitAngle)
                {
                    anAngle = Mathf.SmoothDamp(anAngle, _qAddLimitAngle, ref rotAngleSpeed, 0.6f);
                    if (Mathf.Approximately(rotAngleSpeed, 0))
                    {
                        anAngle = _qAddLimitAngle;
                    }
                    QAddRotation = Quaternion.RotateTowards(Quaternion.identity, QAddRotation, anAngle);
                }
			}
		}
		
		// MainPosition is rebuilt from alpha, theta and distance every frame. That is why gesture
		// code writes its poses through SetAlphaTheta rather than position alone.
		SolarCameraManager.MainPosition = geoCenter + SolarCameraManager.PositionFromAlphaTheta;

		// Around a satellite the camera turns with the body's rotation this frame. A running drag
		// ease has its start pose rotated instead, so the ease stays relative to the body.
		if (SelectedPlanet && SelectedPlanet.IsArtificialSatellite &&
            !cameraIsAnimating && IsPlanetMode)
		{
			if (MoveTime.IsActive())
			{
				anRotCam_StartPos = dQ * anRotCam_StartPos;
				anRotCam_StartUp = dQ * anRotCam_StartUp;
			}
			else
			{
				Vector3 delta = dQ * (SolarCameraManager.MainPosition - geoCenter);
				SolarCameraManager.MainPosition = geoCenter + delta;
				SolarCameraManager.MainUp = dQ * SolarCameraManager.MainUp;
				SolarCameraManager.SetAlphaTheta(delta);
			}
		}

        if (IsPlanetMode)
        {
            if (AvoidCameraCollisions())
            {
                _cameraAnimator.RestartAnimation();
            }
        }

		// The glasses and demo-text clips do not count as a movie, so auto-rotation continues
		// while they play.
		bool movieIsPlaying = _solarAnimator.animation.isPlaying;
		if (movieIsPlaying) {
			if (_solarAnimator.animation.IsPlaying("GlassesSmouthShow") ||
				_solarAnimator.animation.IsPlaying("demo_text_show"))
			{
				movieIsPlaying = false;
			}
		}
		
		if ((!MoveTime.IsActive()) && Input.touchCount == 0 && !StopSlideOnJDPerSecond() &&
            !movieIsPlaying &&
            !cameraIsAnimating && _autoMove &&
             _slideAngle != 0 && SelectedPlanet != null && !SelectedPlanet.IsArtificialSatellite && IsPlanetMode)
		{
			if (_autoMoveJustStarted)
			{
				_slideAxeToUpAngle = Mathf.Rad2Deg * Mathf.Acos(_slideAxe.y / _slideAxe.magnitude);
				_autoMoveJustStarted = false;
				_cameraUpToUpAngle = 0;
			}
			RotateCamera(_slideAxe, _slideAngle, true);
			SetActionKindToMove(true);
		}

		// The look-at rotation is rebuilt unless the animator already supplied it. The extra tilt
		// and the info rotation about up are always applied after it.
		if (!cameraIsAnimating)
		{
			SolarCameraManager.MainRotation = Quaternion.LookRotation(geoCenter - SolarCameraManager.MainPosition, SolarCameraManager.MainUp);
		}
		SolarCameraManager.MainRotation *= QAddRotation;
		SolarCameraManager.MainRotation *= Quaternion.AngleAxis(SolarCameraManager.InfoRotation * 
            SolarCameraManager.InfoRotationCoefficient, SolarCameraManager.MainUp);
        
		
		SolarCameraManager.UpdateCameras();

        if (sun != null)
        {
		    sun.MoveTarget(_previousJD, JDPerSecond, sun.LastPosition, SolarCameraManager.MainPosition);
        }	
        bool showCraters = _showCraters;
        if (SelectedPlanet != null)
        {
            showCraters &= SelectedPlanet.BlurIndex == 0;
        }
		
		showCraters &= (CanZoom);
		
        // Finishing TurnOrreryOn returns from Update at once. The galaxy, particle and screen-size
        // updates below are skipped for that frame.
        if (_currentState == State.TurnOrreryOn)
        {
            if (!solarAnim.IsPlaying("list_planets_appear_state"))
            {
                _currentState = StateInViewModeAnimation = State.OrreryMode;
                CloseStereoInfo();
                SolarCameraManager.UpdateMinDistance(SelectedPlanet.Radius);
                return;
            }
        } else
        if (_currentState == State.TurnOrreryOff)
        {
            if (!solarAnim.IsPlaying("list_planets_disappear_state"))
            {
                _currentState = StateInViewModeAnimation = State.ProportionalMode;
				SolarCameraManager.UpdateMinDistance(SelectedPlanet.Radius);
				CloseStereoInfo();
            }
        }
		if (_currentState == State.InfoAppear)
		{
			if (!solarAnim.IsPlaying("info_appear_state"))
			{
				_currentState = State.InfoScreen;
				SolarWalkUI.Instance.ShowInfoPanel();
			}
		}
		// Leaving the info screen returns to the stored view mode and resumes time.
		if (_currentState == State.InfoDisappear)
		{
			if (!solarAnim.IsPlaying("info_disappear_state"))
			{
				if (Evrerel.SolarWalk.States.isOrreryMode)
				{
					_currentState = StateInViewModeAnimation = State.OrreryMode;
				}
				else
				{
					_currentState = StateInViewModeAnimation = State.ProportionalMode;
				}
				TimeMachineManager.Resume();
				SelectedPlanet.ShowChild = true;
			}
		}

        if (StarLabels && (sun != null) && (SelectedPlanet != null))
        {
            StarLabels.UpdateFix(SolarCameraManager.MainCameraTransform.position.magnitude,
                                 SolarCameraManager.MainCamera.camera, SolarCameraManager.StarLabelCamera.camera);
        }
        
		if (_galaxyModel && (sun != null) && (SelectedPlanet != null))
        {
            // For a satellite the larger of its own and its parent's screen size is used, so the
            // galaxy fade matches the parent. Without Jupiter, a point offset from the sun stands
            // in for it.
            float objScreenSize = SelectedPlanet.PlanetScreenSize;
            if (SelectedPlanet.IsArtificialSatellite && 
                SelectedPlanet.ParentPlanet != null)
            {
                objScreenSize = Mathf.Max(objScreenSize, SelectedPlanet.ParentPlanet.PlanetScreenSize);
            }

            if (jupiter != null) {
                _galaxyModel.UpdateFix(SolarCameraManager.MainPosition, objScreenSize, sun.LastPosition, jupiter.LastPosition);
            } else {
                _galaxyModel.UpdateFix(SolarCameraManager.MainPosition, objScreenSize, sun.LastPosition, sun.LastPosition + Vector3.one);
            }

            if (pointsManager.starsPointsData != null)
            {
                pointsManager.starsPointsData.Params.MaxAlpha = _galaxyModel.StarsOpacity;
            }

            if (pointsManager.galaxyPointsData != null)
            {
                pointsManager.galaxyPointsData.Params.MaxAlpha = _galaxyModel.GalaxyParticlesOpacity;
                if (pointsManager.galaxyFogPointsData != null)
                {
                    pointsManager.galaxyFogPointsData.Params.MaxAlpha = _galaxyModel.GalaxyParticlesOpacity;
                }

                pointsManager.asteroidPointsData1.Params.MaxAlpha = _galaxyModel.AsteroidsOpacity;
                pointsManager.asteroidPointsData2.Params.MaxAlpha = _galaxyModel.AsteroidsOpacity;
                pointsManager.kuiperPointsData1.Params.MaxAlpha = _galaxyModel.KuiperOpacity;
                pointsManager.kuiperPointsData2.Params.MaxAlpha = _galaxyModel.KuiperOpacity;

                // Belt scales follow the live orbit sizes. The asteroid radius is (2·Mars +
                // Jupiter)/3: Mars at 2 and Jupiter at 5 give 3. The Kuiper radius is twice
                // Neptune's distance. Both are divided by the AstroConstants radii.
                if (mars != null && jupiter != null)
                {
    			    float marsDist = Vector3.Distance(mars.LastPosition, sun.LastPosition);
    			    float jupDist = Vector3.Distance(jupiter.LastPosition, sun.LastPosition);
                    float neptDist = Vector3.Distance(neptune.LastPosition, sun.LastPosition);
    			    float asteroidBeltRadius = (marsDist * 2 + jupDist) / 3;
                    float kuiperBeltRadius = (2 * neptDist);
    			    pointsManager.asteroidPointsData1.Params.SizeScale = pointsManager.asteroidPointsData2.Params.SizeScale = asteroidBeltRadius / AstroConstants.AsteroidBeltRadius;
    			    pointsManager.kuiperPointsData1.Params.SizeScale = pointsManager.kuiperPointsData2.Params.SizeScale = kuiperBeltRadius / AstroConstants.KuiperBeltRadiusForScale;
                }

                // Layers with an opacity of 0.05 or less are switched off.
                foreach (var p in pointsManager.AllPoints1)
                {
                    p.Active = (p.Params.MaxAlpha > 0.05f);
                }
                foreach (var p in pointsManager.AllPoints2)
                {
                    p.Active = (p.Params.MaxAlpha > 0.05f);
                }
            }
        }

		_waitForPlanetPositioning = false;
        if (sun != null)
        {
            // Star and galaxy layers follow the sun scaled by 1e-10, while the belts sit at the
            // sun's position.
            pointsManager.starsPointsData.PointsDataPosition = sun.LastPosition * 1e-10f;
            pointsManager.kuiperPointsData1.PointsDataPosition = sun.LastPosition;
            pointsManager.kuiperPointsData2.PointsDataPosition = sun.LastPosition;
            pointsManager.asteroidPointsData1.PointsDataPosition = sun.LastPosition;
            pointsManager.asteroidPointsData2.PointsDataPosition = sun.LastPosition;
            pointsManager.galaxyPointsData.PointsDataPosition = sun.LastPosition * 1e-10f;
        }
        if (pointsManager.hudPointsData != null)
        {
            pointsManager.hudPointsData.PointsDataPosition = Vector3.zero;
        }
        if (sun != null)
        {
            pointsManager.kuiperPointsData2.PointsDataRotation = Quaternion.AngleAxis(3, sun.gameObject.transform.forward) * pointsManager.kuiperPointsData2.PointsDataRotation;
        }
        // Each belt layer's rotation is set from the current JD, and it replaces whatever was
        // assigned above.
        foreach (var rp in rotatePoints)
        {
            rp.Rotate(GetCurrentJD());
        }
		
		_prevScreenWidth = Screen.width;
		_prevScreenHeight = Screen.height;
	}
	
	/// <summary>
	/// Anaglyph mode always turns the effect off. The sun takes priority when visible with a screen
	/// size above 0.025; otherwise a visible selected star other than the sun is used. Needs a
	/// selection.
	/// </summary>
	private void UpdateSunEffect()
	{
        if (Evrerel.SolarWalk.States.IsAnaglyphDisplayMode)
        {
            SunEffectManager.Instance.Deactivate();
            return;
        }

        bool sunVisible = sun.IsAnySurfaceVisible && sun.PlanetScreenSize > 0.025;
        bool starVisible = SelectedPlanet.IsStar && SelectedPlanet.IsAnySurfaceVisible;
		if (sunVisible)
		{
			SunEffectManager.Instance.ActivateWithSun(sun);
		}
        else if (starVisible && SelectedPlanet != sun)
        {
            SunEffectManager.Instance.ActivateWithStar(SelectedPlanet);
        }
		else
		{
			SunEffectManager.Instance.Deactivate();
		}
	}

	/// <summary>
	/// A planet named by the platform is selected instantly, and the "planetaryMode" preference is
	/// set to "none". Single-planet mode is applied when no planet is fixed, or on an external
	/// screen or a planetarium launch; otherwise an alert is shown.
	/// </summary>
	private void OnApplicationDidBecomeActive()
	{
		string planetName = ExternalFunctions.TargetPlanet();
		if (GoToObject(planetName))
		{
			PlayerPrefs.SetString("planetaryMode", "none");
		}
		if ((Evrerel.SolarWalk.States.PlanetFixedName.Equals("none")) || ExternalScreenManager.HasExternalTexture ||
			ExternalFunctions.PlanetariumLaunch())
		{
			StartOnSinglePlanetMode();
		}
		else
		{
			ExternalFunctions.ShowSinglePlanetModeAlert();
		}
	}

	/// <summary>
	/// Acts only while NeedUpdateInterface is clear and VersionType is 0, so version builds keep
	/// the planet chosen in Awake.
	/// </summary>
	public static void StartOnSinglePlanetMode()
	{
		if (!NeedUpdateInterface && (VersionType == 0))
		{
			SetSinglePlanetMode(Evrerel.SolarWalk.States.PlanetFixedName);
		}
	}
	
	public void OnApplicationQuit()
	{
		SaveStateToSettings();
	}
	
	/// <summary>
	/// Reading counts TurnOrreryOn as orrery, so a state saved mid-switch restores the target mode.
	/// Writing applies the mode instantly through SetViewMode.
	/// </summary>
	private bool CurrentViewMode
	{
		get
		{
			return _currentState == State.OrreryMode || _currentState == State.TurnOrreryOn;
		}
		set
		{
			SetViewMode(value);
		}
	}
	
	/// <summary>
	/// Start reads this back through LoadStateFromSettings, which returns false when the key is
	/// empty.
	/// </summary>
	private void SaveStateToSettings()
	{
		StringBuilder sb = new StringBuilder();
		
		StringWriter wr = new StringWriter(sb);
		SaveCurrentState(wr);
		wr.Flush();
		PlayerPrefs.SetString("CurrentState", sb.ToString());
		PlayerPrefs.Save();
	}
	
	private bool LoadStateFromSettings()
	{
		string currentState = PlayerPrefs.GetString("CurrentState");
		if (string.IsNullOrEmpty(currentState))
		{
			return false;
		}
		
		StringReader rd = new StringReader(currentState);
		
		return LoadCurrentState(rd);
	}
	
    /// <summary>
    /// One value per line, in the exact order LoadCurrentState reads: name, view mode, JD, JD
    /// speed, alpha, theta, distance, up, QAdd, multiplier, three slide angles, slide axis, action
    /// kind, auto-move and JD mode. Artificial satellites add two TLE lines. All values use the
    /// invariant culture. E10 keeps 11 significant digits: JD 2460000 is stored to 0.0001 day,
    /// about 8.6 s. Needs a selection.
    /// </summary>
    void SaveCurrentState (TextWriter writer)
    {
		CultureInfo inv = CultureInfo.InvariantCulture;
		writer.WriteLine(SelectedPlanet.name);
		writer.WriteLine(CurrentViewMode);
		writer.WriteLine(TimeMachineManager.JD.ToString("E10", inv));
		writer.WriteLine(TimeMachineManager.JDPerSec.ToString("E10", inv));
		writer.WriteLine(SolarCameraManager.Alpha.ToString("E7", inv));
		writer.WriteLine(SolarCameraManager.Theta.ToString("E7", inv));
        writer.WriteLine(SolarCameraManager.Distance.ToString("E7", inv));
		writer.WriteLine(string.Format(inv, "({0:E}, {1:E}, {2:E})", SolarCameraManager.MainUp.x, SolarCameraManager.MainUp.y, SolarCameraManager.MainUp.z));
		writer.WriteLine(string.Format(inv, "({0:E}, {1:E}, {2:E}, {3:E})", QAddRotation.x, QAddRotation.y, QAddRotation.z, QAddRotation.w));
		writer.WriteLine(TotalMultiplier.ToString("E", inv));
		writer.WriteLine(_slideAxeToUpAngle.ToString("E7", inv));
		writer.WriteLine(_slideAngle.ToString("E7", inv));
		writer.WriteLine(_cameraUpToUpAngle.ToString("E7", inv));
		writer.WriteLine(string.Format(inv, "({0:E7}, {1:E7}, {2:E7})", _slideAxe.x, _slideAxe.y, _slideAxe.z));
        writer.WriteLine(_actionIsZoom);
        writer.WriteLine(_prevAutoMove);
        writer.WriteLine(TimeMachineManager.JDMode.ToString(inv));
		
		if (SelectedPlanet.IsArtificialSatellite)
		{
            string tle1 = string.Empty;
            string tle2 = string.Empty;
            
			SelectedPlanet.GetCurrentTLE(ref tle1, ref tle2);
			
			writer.WriteLine(tle1);
			writer.WriteLine(tle2);
		}
	}
	
	/// <summary>
	/// Reads the format written by SaveCurrentState. A malformed or truncated line makes Parse
	/// throw, and the state is left partly applied. The JD-mode and TLE lines are optional:
	/// ReadLine returns null at the end, which leaves mode 0 and no TLE. Returns false, with the
	/// view unchanged, when the saved selection is not a body or star of this run.
	/// </summary>
	public bool LoadCurrentState (TextReader reader)
	{
        string[] sep = new string[] { ", " };
		CultureInfo inv = CultureInfo.InvariantCulture;
		string selectedPlanetName = reader.ReadLine();
		bool isOrreryMode = bool.Parse(reader.ReadLine());
		double jd = double.Parse(reader.ReadLine(), inv);
        double jdp = double.Parse(reader.ReadLine(), inv);
		float alpha = float.Parse(reader.ReadLine(), inv);
		float theta = float.Parse(reader.ReadLine(), inv);
		float distance = float.Parse(reader.ReadLine(), inv);
		string strCameraUp = reader.ReadLine();
		// Strips the surrounding parentheses, then splits on ", " as SaveCurrentState writes them.
		// Numbers are written and read in the invariant culture, whatever the device's.
		strCameraUp = strCameraUp.Substring(1, strCameraUp.Length - 2);
		string[] c = strCameraUp.Split(sep, StringSplitOptions.None);
		Vector3 cameraUp = new Vector3(float.Parse(c[0], inv), float.Parse(c[1], inv), float.Parse(c[2], inv));
		string quatString = reader.ReadLine();
		quatString = quatString.Substring(1, quatString.Length - 2);
		c = quatString.Split(sep, StringSplitOptions.None);
		Quaternion rotQ = new Quaternion(float.Parse(c[0], inv), float.Parse(c[1], inv), float.Parse(c[2], inv), float.Parse(c[3], inv));
		float totalMult = float.Parse(reader.ReadLine(), inv);
		float slideAxeToUpAngle = float.Parse(reader.ReadLine(), inv);
		float slideAngle = float.Parse(reader.ReadLine(), inv);
		float cameraUpToUpAngle = float.Parse(reader.ReadLine(), inv);
		string slideAxeString = reader.ReadLine();
		slideAxeString = slideAxeString.Substring(1, slideAxeString.Length - 2);
		c = slideAxeString.Split(sep, StringSplitOptions.None);
		Vector3 slideAxe = new Vector3(float.Parse(c[0], inv), float.Parse(c[1], inv), float.Parse(c[2], inv));
        bool previousActionIsZoom = bool.Parse(reader.ReadLine());
        bool prevAutoMove = bool.Parse(reader.ReadLine());

        int jdmode = 0;
        string sJDMode = reader.ReadLine();
        if (sJDMode != null && sJDMode.Length > 0)
        {
            jdmode = int.Parse(sJDMode, inv);
        }

		string tleline1 = reader.ReadLine();
		string tleline2 = reader.ReadLine();
		
		_previousJD = jd;
		
		Planet oldSelectedPlanet = null;
		foreach (Planet p in AllPlanets)
		{
			if (p.name == selectedPlanetName)
			{
				oldSelectedPlanet = p;
				break;
			}
		}
		
		// A name that is not a body is tried as a star. It is loaded into the star slot swapped to
		// index 0, as in OnClick.
		if (oldSelectedPlanet == null)
		{
			int starNo = -1;
			for (int i = 0; i < PlanetLoader.StarInfos.Count; i++)
			{
				if (PlanetLoader.StarInfos[i].Name == selectedPlanetName)
				{
					starNo = i;
					break;
				}
			}
			
			if (starNo != -1)
			{
				Planet oldStar = AllStars[1];
				AllStars[1] = AllStars[0];
				AllStars[0] = oldStar;
				LoadStarData(oldStar, starNo);
				oldSelectedPlanet = oldStar;
			}
		}

		if (oldSelectedPlanet == null)
		{
			return false;
		}
		
		// The satellite's current trajectory is kept as a bookmark before the saved TLE replaces
		// it.
		if (oldSelectedPlanet.IsArtificialSatellite)
		{
			if ((tleline1 != null) && (tleline2 != null) &&  (tleline1.Length > 0) && (tleline2.Length > 0))
			{
			    oldSelectedPlanet.TrajectoryBookmarkSafe = oldSelectedPlanet.Trajectory;
				TleOrbits.SetTLETrajectoryForSatellite(oldSelectedPlanet, oldSelectedPlanet.name, tleline1, tleline2);
			}
		}
		oldSelectedPlanet.UpdatePosition(jd, oldSelectedPlanet);

		TimeMachineManager.Now = false;
		TimeMachineManager.JD = jd;
		TimeMachineManager.SliderSpeed = 0;
        TimeMachineManager.SetJDSpeedAndMode(jdp, jdmode);
		
		// Selecting and applying the mode reset alpha, theta and distance, so the saved camera
		// values are written after both calls.
		SetSelectedPlanet(oldSelectedPlanet, false, false);
		SetViewMode(isOrreryMode);

		_slideAxeToUpAngle = slideAxeToUpAngle;
		_cameraUpToUpAngle = cameraUpToUpAngle;
		_slideAxe = slideAxe;
		_slideAngle = slideAngle;
		SolarCameraManager.Distance = distance;
		SolarCameraManager.DistanceLn = Mathf.Log(distance);
		SolarCameraManager.Alpha = alpha;
		SolarCameraManager.Theta = theta;
		SolarCameraManager.MainUp = cameraUp.normalized;
		TotalMultiplier = totalMult;
		QAddRotation = rotQ;
		
		_autoMove = prevAutoMove;
		_actionIsZoom = previousActionIsZoom;
        _waitForPlanetPositioning = true;
		return true;
	}
	
	/// <summary>
	/// Reads StreamingAssets/Bookmarks/&lt;id&gt;.txt. Missing content is ignored, and so is a
	/// failed load.
	/// </summary>
	public void LoadBookmark(string id)
	{
		string bookmarkPath = System.IO.Path.Combine(Application.streamingAssetsPath, System.IO.Path.Combine("Bookmarks", id + ".txt"));
		string fileContent = Utils.LoadTextFromStreamingAssets(bookmarkPath);
		if (fileContent != null)
		{
			using (StringReader rd = new StringReader(fileContent))
			{
				LoadCurrentState(rd);
			}
		}
	}
	
	/// <summary>
	/// Writes to the first free bookmarkNNN.txt under the documents path; the number is three
	/// digits, 1 and up. The file holds the state as LoadCurrentState reads it.
	/// </summary>
	private void SaveBookmark()
	{
		int i = 1;
		string title;
		string filePath;
		while (true)
		{
			title = "bookmark" + i.ToString("D3");
			filePath = GetDocumentsPath();
			filePath = System.IO.Path.Combine(filePath, "bookmarks");
			filePath = System.IO.Path.Combine(filePath, title + ".txt");
			if (!System.IO.File.Exists(filePath))
			{
				break;
			}
			i++;
		}
		using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
		{
			System.IO.StreamWriter wr = new System.IO.StreamWriter(fs);
			SaveCurrentState(wr);
			wr.Flush();
			wr.Close();
		}
	}

	/// <summary>
	/// Off iPhone it is the data path with "/Assets" removed. On iPhone it drops the last five
	/// characters and then the last path segment before appending "/Documents". Example:
	/// "/x/App.app/Data" becomes "/x/App.app", then "/x", then "/x/Documents".
	/// </summary>
	public static string GetDocumentsPath()
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer)
		{
			string dataPath = Application.dataPath;
			dataPath = dataPath.Replace("/Assets", string.Empty);
			return dataPath;
		}
		else
		{
			string plistPath = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
			plistPath = plistPath.Substring(0, plistPath.LastIndexOf('/'));
			return plistPath + "/Documents";
		}
	}

    /// <summary>
    /// Awake overwrites these defaults.
    /// </summary>
    private float moveCoef = 1.0f;
    private float swirlCoef = 1.0f;
    private float slideCoef = 1.0f;
    private float zoomCoef = 1.0f;
    private float rotCoef = 1.0f;

	/// <summary>
	/// 0 for tilt, 1 for zoom, 2 for swirl, and -1 before any two-finger gesture. OnMove2 uses it
	/// with _lastMove2Time to lock one kind per gesture.
	/// </summary>
	private int _lastMove2Kind = -1;
	private float _lastMove2Time = -1;

    /// <summary>
    /// Single-finger drags and flings are ignored for this long after a two-finger gesture.
    /// </summary>
    const float MOVE_ON_MOVE_DELAY_SEC = 0.6f;
	
	private Vector3 anRotCam_StartPos = Vector3.zero;
	private Vector3 anRotCam_StartUp = Vector3.zero;
	/// <summary>
	/// One timer per eased channel. PhysicalCalc reads their Delay, Tm, EndDTm and slope fields and
	/// turns them into progress.
	/// </summary>
	AnimationTimeHermite MoveTime = new AnimationTimeHermite(0.5f, 0.7f, 0.8f, 0.9f);
	AnimationTimeHermite ZoomTime = new AnimationTimeHermite(0.4f, 0.7f, 0.8f, 0.9f);
    AnimationTimeHermite SwirlTime = new AnimationTimeHermite(0.4f, 0.7f, 0.8f, 0.9f);
    AnimationTimeHermite QAddTime = new AnimationTimeHermite(0.4f, 0.7f, 0.8f, 0.9f);
	AnimationTimeHermite RotPlanetTime = new AnimationTimeHermite(0.4f, 0.7f, 0.8f, 0.9f);
	
	/// <summary>
	/// Extra rotation applied after the look-at rotation. It is set by parallel two-finger drags,
	/// slerped toward identity during camera animations, and held within _qAddLimitAngle when
	/// untouched.
	/// </summary>
	public Quaternion QAddRotation = Quaternion.identity;
	/// <summary>
	/// Global multiplier for main planets in orrery mode. The camera animator interpolates it while
	/// a selection animates.
	/// </summary>
	public float TotalMultiplier = 1;
	private bool _actionIsZoom = true;
    public float _qAddLimitAngle = 0;
	/// <summary>
	/// Selected body's screen size, cached each Update for OnMove2.
	/// </summary>
	public float SPSS = 0;
	
    float rotAngleSpeed, distanceSpeed, slideAngleSpeed;
	private bool _autoMoveJustStarted = true;
	
    /// <summary>
    /// Sets a layer's rotation from the JD phase within a period of 100 × rotationSpeed; the angle
    /// falls as JD grows. Example: factor 8 gives period 800. JD 2451545 leaves 345, phase 0.431,
    /// so the angle is (1−0.431)·360 = 204.75°.
    /// </summary>
    class RotatePoints {
        public delegate void RotateDelegate(double currentJD);
        public RotateDelegate Rotate;
        /// <summary>
        /// Applies baseRotation before the spin about Y.
        /// </summary>
        public RotatePoints(GLPointsData pointsData, float rotationSpeed, Quaternion baseRotation)
        {
            Rotate = delegate(double currentJD) {
                double period = 100 * rotationSpeed;
                double ModTJD = 1.0 - (currentJD % period) / period;
                pointsData.PointsDataRotation = baseRotation * Quaternion.AngleAxis((float)(ModTJD * 360), Vector3.up);
            };
        }
        public RotatePoints(GLPointsData pointsData, float rotationSpeed)
        {
            Rotate = delegate(double currentJD) {
                double period = 100 * rotationSpeed;
                double ModTJD = 1.0 - (currentJD % period) / period;
                pointsData.PointsDataRotation = Quaternion.AngleAxis((float)(ModTJD * 360), Vector3.up);
            };
        }
    }
	
	/// <summary>
	/// SelectPlanetAndMoveCamera fills these queues in orrery mode. AnimateSatellites reads them
	/// each animated frame, and they are emptied once the animator stops.
	/// </summary>
	private List<Planet> _animateOnSatellites = new List<Planet>();
	private List<Planet> _animateOffSatellites = new List<Planet>();
	private List<Planet> _animateMainPlanets = new List<Planet>();

    /// <summary>
    /// Scratch buffers for CalcOrthoAndAngle, reused on each call. Index 0 and 1 are the drag
    /// points, 2 their midpoint.
    /// </summary>
    private Vector2[] _pos = new Vector2[3];
    private double[] _posx = new double[3];
    private double[] _posy = new double[3];
    private double[] _posz = new double[3];

    private RotatePoints[] rotatePoints;

	/// <summary>
	/// Turns an AnimationTimeHermite's timing into an eased progress value k between 0 and 1, built
	/// from two cubic Hermite segments joined at Tm. The first segment goes from value 0 to EndDTm.
	/// Its start slope is StartDT and its end slope is EndDTm. The second segment goes from EndDTm
	/// to 1 and ends with slope 0, so motion settles smoothly. The Recalc* methods multiply their
	/// pending rotation or distance by k.
	/// </summary>
	public static float PhysicalCalc(ref AnimationTimeHermite anTime)
    {
        float delay = anTime.Delay;
        float tm = anTime.Tm;
        float endIn = anTime.EndDTm;
        float endOut = anTime.EndDTm;
        float magicK = 1.0f;
        float res = 0;
        float Fin, Fout, DFin, DFout;
        float d = anTime.End - anTime.Start;
        // A fresh target starts a new window of length Delay at New. During a running ease, the
        // curve is evaluated at the current time first. Its slope ResDt becomes the new window's
        // start slope, so speed carries across the retarget.
        if (anTime.IsUpdated())
        {
            if (!anTime.IsActive())
            {
                anTime.Start = anTime.New;
                anTime.End = anTime.New + delay;
                d = delay;
                anTime.New = 0;
            } else
            {
                float dt = Mathf.Clamp01((Time.time - anTime.Start)/ d);
	            if (dt <= tm) 
	            {
			        d *= tm;
			        dt /= tm;
                    Fin = 0;
                    Fout = endIn;
                    DFin = anTime.StartDT;
                    DFout = endOut;
	        
	            }
	            else
	            {
			        d *= (1 - tm);
			        dt = (dt - tm) / ((1 - tm));
                    Fin = endIn;
                    Fout = 1;
                    DFin = endOut;
                    DFout = 0;
	            }

		        float t2 = dt * dt;
                float t3 = t2 * dt;

                float H1 = 2 * t3 - 3 * t2 + 1;
                float H2 = 1 - H1;

                // dt is normalized to the segment, so the tangent terms are scaled by the segment
                // length d. Example: first segment with dt 0.5 gives 0.5·EndDTm + 0.125·d·(StartDT
                // − EndDTm).
                float H3 = (t3 - 2 * t2 + dt) * d;
                float H4 = (t3 - t2) * d;

                float H1Dt = (6 * t2 - 6 * dt) / d;
                float H2Dt = (-6 * t2 + 6 * dt) / d;

                float H3Dt = 3 * t2 - 4 * dt + 1;
                float H4Dt = 3 * t2 - 2 * dt;

                float Res = Fin * H1 + Fout * H2 + DFin *H3 + DFout * H4; 
		        float ResDt = Fin * H1Dt + Fout * H2Dt + DFin * H3Dt + DFout * H4Dt;

                res = Res * magicK;

                anTime.Start = anTime.New;
                anTime.End = anTime.New + delay;
                anTime.StartDT = ResDt;
                anTime.New = 0;
                return res;
            }
        }
        // Normal evaluation. It splits at tm, uses the same Hermite form and resets the timer once
        // dt reaches 1.
        if (anTime.IsActive())
        {
            float dt = Mathf.Clamp01((Time.time - anTime.Start)/ d);
	        if (dt <= tm) 
	        {
			    d *= tm;
			    dt /= tm;
                Fin = 0;
                Fout = endIn;
                DFin = anTime.StartDT;
                DFout = endOut;
	        }
	        else
	        {
			    d *= (1 - tm);
			    dt = (dt - tm) / ((1 - tm));
                Fin = endIn;
                Fout = 1;
                DFin = endOut;
                DFout = 0;
	        }
		    float t2 = dt * dt;
            float t3 = t2 * dt;

            float H1 = 2 * t3 - 3 * t2 + 1;
            float H2 = 1 - H1;

            float H3 = (t3 - 2 * t2 + dt) * d;
            float H4 = (t3 - t2) * d;
			
            float Res = Fin * H1 + Fout * H2 + DFin * H3 + DFout * H4; 
            
            res = Res * magicK;
			
			if (dt == 1.0f)
            {
                anTime.Reset();
            }
		}
		return res;
    }
}
