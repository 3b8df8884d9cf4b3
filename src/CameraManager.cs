/*
 * Drives the scene's cameras from an orbit around a target. Alpha, Theta and Distance describe the
 * orbit, and the limits on Distance depend on planet mode and on a distance derived from screen
 * size. At Awake the main, HUD, interface, sky, star and star-label cameras are found by path and
 * several are wrapped in SolarCamera. Each UpdateCameras call copies MainPosition and MainRotation
 * onto the cameras and places stereo side cameras around a focus point. UpdateDisplayMode tears
 * down the old anaglyph or stereo-TV setup before building the new one, keeping _externalCameras
 * and _deviceCameras in step. SetZNear rebuilds projections for whichever cameras the active mode
 * uses.
 */
#region

using UnityEngine;

#endregion

public class CameraManager : BaseCameraManager {
  public delegate bool PlanetModeDelegate();
  public PlanetModeDelegate PlanetMode;
  public GameObject LeftAnaglyphMainCamera;
  public GameObject RightAnaglyphMainCamera;

  private const float MAX_CAMERA_DISTANCE_OLD_DEVICE_ORRERY = 30000f;
  private const float MAX_CAMERA_DISTANCE_OLD_DEVICE_PROPORTIONAL = 3000000f;
  /// <summary>
  /// Also the top end of the star-camera distance interpolation in UpdateCameras: Distance is
  /// divided by it to get the blend factor.
  /// </summary>
  public const float MAX_CAMERA_DISTANCE = 200000000000000f;
  /// <summary>
  /// Outside planet mode the closest approach is this multiple of the radius; radius 1000 gives
  /// 1050.
  /// </summary>
  private const float MIN_DISTANCE_ATLAS_COEFFICIENT = 1.05f;
  

  public GameObject InterfaceCamera;
  public GameObject SkyCamera;
  public GameObject StarLabelCamera;

  /// <summary>
  /// Raised both when anaglyph cameras are created and when they are destroyed; listeners read the
  /// new state themselves.
  /// </summary>
  public event System.Action StereoAnaglyphChanged;
  /// <summary>
  /// Carries the new IsStereoTV value, true on entering stereo TV and false on leaving.
  /// </summary>
  public event System.Action<bool> StereoTVChanged;
  
  /// <summary>
  /// Alpha and Theta are longitude and latitude in radians, as SetAlphaTheta fills them; Distance
  /// is the radius of the orbit.
  /// </summary>
  public float Alpha;
  public float Theta;
  public float Distance;
  /// <summary>
  /// During an info animation this holds the natural log of Distance; Distance is rebuilt from it
  /// with Exp.
  /// </summary>
  public float DistanceLn;
  /// <summary>
  /// Progress from 0 to 1 set by the caller between UpdateInfoAnimation calls;
  /// PrepareForInfoAnimation resets it to 0.
  /// </summary>
  public float AnimatedDistance;
  private float _animatedDistanceLnStart;
  private float _animatedDistanceLnEnd;

  public Vector3 MainUp;
  public Quaternion MainRotation;
  public Vector3 MainPosition;
  public Vector3 UpdatedPosition;
  public float PreviousAlpha;
  public float PreviousTheta;
  public float PreviousDistance;
  public Vector3 PreviousUp;
  
  public float InfoRotation;
  public float InfoRotationCoefficient;

  public Transform MainCameraTransform { get; private set; }
  public Vector3 MainCameraForward { get; private set; }

  public SolarCamera Sky { get; private set; }

  /// <summary>
  /// Tangent is tan of half the vertical field of view; with a 60° view that is tan 30° ≈ 0.577, so
  /// InverseTangent ≈ 1.732 and InverseSin = 2.
  /// </summary>
  public float Tangent { get; private set; }
  public float InverseTangent { get; private set; }
  public float InverseSin { get; private set; }

  public float ZNear { get; private set; }
  public bool IsStereoTV { get; private set; }

  /// <summary>
  /// Caps the stereo focus depth, which is otherwise twice Distance.
  /// </summary>
  public float MaxFocusPointsDistance { get; set; }
  /// <summary>
  /// Distance at which an object fills its target share of the screen; it doubles as the far limit
  /// outside planet mode.
  /// </summary>
  public float OptimalDistance { get; private set; }

  private float _minDistance;
  private float _minDistanceAtlas;
  private float _maxDistance;

  private ConvertWorldToScreen MainToHud { get; set; }
  /// <summary>
  /// Left and right converters exist only while stereo TV is on and are null otherwise.
  /// </summary>
  private ConvertWorldToScreen LeftToHud { get; set; }
  private ConvertWorldToScreen RightToHud { get; set; }

  public float MinDistance {
    get { return IsPlanetMode ? _minDistance : _minDistanceAtlas; }
  }

  public float MaxDistance {
    get { return IsPlanetMode ? _maxDistance : OptimalDistance; }
  }

  private Evrerel.SolarWalk.PanelManager panelManager;

  /// <summary>
  /// A null delegate counts as planet mode, so the planet limits apply until a delegate is
  /// assigned.
  /// </summary>
  public bool IsPlanetMode {
    get { return PlanetMode == null || PlanetMode(); }
  }

  /// <summary>
  /// Spherical to Cartesian: Alpha = 0 and Theta = 0 give (0, 0, Distance); Alpha = π/2 and Theta =
  /// 0 give about (−Distance, 0, 0), because the sine and cosine take −Alpha.
  /// </summary>
  public Vector3 PositionFromAlphaTheta {
    get {
      float cosTheta = Mathf.Cos(Theta);
      return new Vector3(Mathf.Sin(-Alpha) * cosTheta, Mathf.Sin(Theta), Mathf.Cos(-Alpha) * cosTheta) * Distance;
    }
  }
  
  void Awake() {
    Orientation[] orientation = FindObjectsOfType ( typeof(Orientation) ) as Orientation[] ;            
		if( orientation.Length > 0  ) { //безопасности ради
        // Orientation changes pass a near plane to SetZNear, which rebuilds the projection with
        // the current pixel aspect.
        orientation[0].OrientationChanged += SetZNear;		  
		}
    
    this.panelManager = GameObject.Find("PanelManager").GetComponent<Evrerel.SolarWalk.PanelManager>();
    MainCamera = GameObject.Find("/SolarAnimator/MainCamera");
    Main = new SolarCamera(MainCamera.camera, true);
    MainCameraTransform = MainCamera.transform;

    HudCamera = GameObject.Find("/HudCamera");
    Hud = new SolarCamera(HudCamera.camera, true);

    InterfaceCamera = GameObject.Find("/InterfaceCamera");

    SkyCamera = GameObject.Find("/SkyCamera");
    Sky = new SolarCamera(SkyCamera.camera, true);

    StarCamera = GameObject.Find("/StarCamera");
    Stars = new SolarCamera(StarCamera.camera, true);

    StarLabelCamera = GameObject.Find("/StarLabelCamera");

    // Half the vertical field of view in radians; it feeds the frustum sizes in SetZNear and the
    // distance formula in GetDistanceToObjectByScreenSize.
    float cameraRadian = Mathf.Deg2Rad * (MainCamera.camera.fieldOfView / 2f);
    Tangent = Mathf.Tan(cameraRadian);
    InverseTangent = 1 / Tangent;
    InverseSin = 1 / Mathf.Sin(cameraRadian);

    // Stored so that the parameterless SetZNear can reapply the same near plane after a mode
    // change.
    ZNear = 0.1f;

    MainUp = Vector3.up;
    MainRotation = Quaternion.identity;
    InfoRotationCoefficient = 1f;

    MainToHud = new ConvertWorldToScreen(MainCamera.camera, HudCamera.camera);

    // Side cameras of both stereo modes are added to and removed from this list as those modes
    // start and end.
    _externalCameras = new System.Collections.Generic.List<Camera>() {
        MainCamera.camera, SkyCamera.camera, StarCamera.camera, StarLabelCamera.camera, HudCamera.camera
    };

    // Built as a separate list, so adding the interface camera here leaves _externalCameras
    // without it.
    _deviceCameras = new System.Collections.Generic.List<Camera>(_externalCameras);
    _deviceCameras.Add(InterfaceCamera.camera);

    // Both handlers are removed again in OnDisable.
    SunEffectManager.Instance.EffectActive += EnableSunEffect;
    SunEffectManager.Instance.ObjectChanged += SetSurfaceEffectParams;
  }

  /// <summary>
  /// Distance and newDistance must be positive, since their logs are taken; Log(0) gives negative
  /// infinity.
  /// </summary>
  public void PrepareForInfoAnimation(float newDistance) {
    _animatedDistanceLnStart = Mathf.Log(Distance);
    _animatedDistanceLnEnd = Mathf.Log(newDistance);
    AnimatedDistance = 0f;
  }

  public void UpdateInfoAnimation() {
    float t = AnimatedDistance;
    // Smoothstep 3t² − 2t³ eases in and out: t = 0.25 gives 0.15625 and t = 0.5 gives 0.5.
    t = -2f * t * t * t + 3f * t * t;
    // Interpolating the log makes the zoom geometric: going from 10 to 1000, the midpoint is 100
    // rather than 505.
    DistanceLn = Mathf.Lerp(_animatedDistanceLnStart, _animatedDistanceLnEnd, t);
    Distance = Mathf.Exp(DistanceLn);
  }

  /// <summary>
  /// MainPosition and MainRotation must already be set for this frame; this method only copies them
  /// out and derives stereo placements.
  /// </summary>
  public void UpdateCameras() {
    MainCameraTransform.position = MainPosition;
    MainCameraForward = MainCameraTransform.forward;

    // Without vertex program support the star camera stays at the origin; otherwise it follows the
    // main position scaled by 1e-10.
    StarCamera.transform.position = FeaturesAvailability.SupportVertexProgram ? MainPosition * 1e-10f : Vector3.zero;
    
    MainCameraTransform.rotation = MainRotation;
    SkyCamera.transform.rotation = MainRotation;
    StarCamera.transform.rotation = MainRotation;

    if (cameraManagerDisplayMode != Evrerel.SolarWalk.States.DisplayMode.Plain) {
        float focusDepthMeters, focusTransversals;
        Vector3 focusPoint;
        

        // Eye separation as a share of focus depth: 0.002 for anaglyph and 0.0025 for stereo TV.
        float eyeTransversalScale = cameraManagerDisplayMode == Evrerel.SolarWalk.States.DisplayMode.Anaglyph ? .002f : .0025f;

        // With Distance 100 and a cap of 150, depth is 150 and anaglyph separation 0.3.
        focusDepthMeters = Mathf.Min(Distance * 2f, MaxFocusPointsDistance);
        focusTransversals = focusDepthMeters * eyeTransversalScale;
        focusPoint = MainCameraTransform.position + MainCameraTransform.TransformDirection(Vector3.forward) * focusDepthMeters;

        if (cameraManagerDisplayMode == Evrerel.SolarWalk.States.DisplayMode.Anaglyph) {
            BaseCameraManager.UpdateSideCamera(LeftAnaglyphMainCamera, MainCamera, focusTransversals, focusPoint, MainUp, true);
            BaseCameraManager.UpdateSideCamera(RightAnaglyphMainCamera, MainCamera, focusTransversals, focusPoint, MainUp, false);
        }
        else if(cameraManagerDisplayMode == Evrerel.SolarWalk.States.DisplayMode.StereoTV){
            BaseCameraManager.UpdateSideCamera(Main.Left.gameObject, MainCamera, focusTransversals, focusPoint, MainUp, true);
            BaseCameraManager.UpdateSideCamera(Main.Right.gameObject, MainCamera, focusTransversals, focusPoint, MainUp, false);
            const float minStarCameraDistance = 200000;
            const float maxStarCameraDistance = 400000000000000;
            // Mathf.Lerp clamps its factor, so Distance 0 gives 200000, and Distance at or beyond
            // MAX_CAMERA_DISTANCE gives 4e14.
            float starCameraDistance = Mathf.Lerp(minStarCameraDistance, maxStarCameraDistance, Distance / MAX_CAMERA_DISTANCE);
            const float starCameraTransversalCoefficient = .0035f;
            var starCameraTransversal = starCameraDistance * starCameraTransversalCoefficient;
            
            var starCenter = MainPosition + StarCamera.transform.TransformDirection(Vector3.forward) * starCameraDistance;
            var starUpVector = StarCamera.transform.TransformDirection(Vector3.up);

            // Separation and centre take the same 1e-10 factor as the star camera position, so
            // both stay in that camera's scaled space.
            BaseCameraManager.UpdateSideCamera(Stars.Left.gameObject, StarCamera, starCameraTransversal * 1e-10f, starCenter * 1e-10f, starUpVector, true);
            BaseCameraManager.UpdateSideCamera(Stars.Right.gameObject, StarCamera, starCameraTransversal * 1e-10f, starCenter * 1e-10f, starUpVector, false);
            
            // Sky cameras only turn with the view; their position is not moved.
            Sky.Left.transform.rotation = MainRotation;
            Sky.Right.transform.rotation = MainRotation;
        }
    }


    // The main converter runs every frame; the side converters run only in stereo TV, the only
    // mode where they are non-null.
    MainToHud.Calculate();
    if (cameraManagerDisplayMode == Evrerel.SolarWalk.States.DisplayMode.StereoTV) {
      LeftToHud.Calculate();
      RightToHud.Calculate();
    }
  }

  public void SetSizeChangedEvents(System.Action<GameObject, int, int> onInterfaceCameraSizeChanged, System.Action<GameObject, int, int> onHudCameraSizeChanged) {
    SetSizeChangedForCamera(InterfaceCamera, onInterfaceCameraSizeChanged);
    SetSizeChangedForCamera(HudCamera, onHudCameraSizeChanged);
  }

  /// <summary>
  /// Builds infinite projections from the near plane: with Tangent 0.577, zNear 0.1 and 1920×1080
  /// pixels, top ≈ 0.0577 and right ≈ 0.1026, doubled to full widths.
  /// </summary>
  public void SetZNear(float zNear) {
    float distance = 1e10f;
    float top = Tangent * zNear;
    float right = Tangent * zNear * MainCamera.camera.pixelWidth / MainCamera.camera.pixelHeight;
    Matrix4x4 projectionMatrix = lib.Utils.GetInfiniteMatrix(right * 2, top * 2, zNear);
    // Dividing widths and near plane by ten keeps the same view angles with a nearer plane, for
    // the sky and star cameras.
    Matrix4x4 backgroundProjectionMatrix = lib.Utils.GetInfiniteMatrix(right * 2 / 10, top * 2 / 10, zNear / 10);

    if (cameraManagerDisplayMode == Evrerel.SolarWalk.States.DisplayMode.Anaglyph) {
      if (LeftAnaglyphMainCamera)
        UpdateCameraView(LeftAnaglyphMainCamera.camera, projectionMatrix, zNear, distance);

      if (RightAnaglyphMainCamera)
        UpdateCameraView(RightAnaglyphMainCamera.camera, projectionMatrix, zNear, distance);
    }
    else if (cameraManagerDisplayMode == Evrerel.SolarWalk.States.DisplayMode.StereoTV) {
      if (Main.Left) {
        UpdateCameraView(Main.Left, projectionMatrix, zNear, distance);
        Main.Left.projectionMatrix = backgroundProjectionMatrix;
      }

      if (Main.Right) {
        UpdateCameraView(Main.Right, projectionMatrix, zNear, distance);
        Main.Right.projectionMatrix = backgroundProjectionMatrix;
      }

      if (Stars.Left)
        Stars.Left.projectionMatrix = backgroundProjectionMatrix;

      if (Stars.Right)
        Stars.Right.projectionMatrix = backgroundProjectionMatrix;
    }

    // The main camera is updated in every mode, after any side cameras.
    UpdateCameraView(MainCamera.camera, projectionMatrix, zNear, distance);

    StarCamera.camera.projectionMatrix = backgroundProjectionMatrix;
    SkyCamera.camera.projectionMatrix = backgroundProjectionMatrix;
    // Stored last so that SetZNear() reapplies this value.
    ZNear = zNear;
  }

  public void SetZNear() {
    SetZNear(ZNear);
  }

  public void SetAlphaTheta(Vector3 v) {
    double lon, lat;

    // Converts a direction into longitude and latitude; only its direction affects the angles, and
    // Distance is left unchanged.
    Evrerel.Lib.MathEx.DecartToLonLatRad((Evrerel.Lib.Vector3D)v, out lon, out lat);
    Alpha = (float)lon;
    Theta = (float)lat;
  }

  /// <summary>
  /// Folds a latitude past a pole back over it: Theta = 100° becomes 80° and Alpha gains π; −100°
  /// becomes −80°. CircleRemainder then wraps Alpha.
  /// </summary>
  public void NormalizeAlphaTheta() {
    bool higher = Theta > Mathf.PI / 2f;
    bool lower = Theta < -Mathf.PI / 2f;
    if (higher || lower) {
      Theta = ((lower) ? -1 : 1) * Mathf.PI - Theta;
      Alpha += Mathf.PI;
    }

    Alpha = Evrerel.Lib.MathEx.CircleRemainder(Alpha);
  }

  public void UpdateMinDistance(float radius) {
    _minDistanceAtlas = MIN_DISTANCE_ATLAS_COEFFICIENT * radius;
  }

  public void UpdateDistanceLimits(float minDistanceToObject, float radius, float screenSize) {
    // The minimum is a multiple of the radius: 1.2 with radius 6000 gives 7200.
    _minDistance = minDistanceToObject * radius;	
	  _maxDistance = MAX_CAMERA_DISTANCE;
    // Without vertex program support the far limit drops to a cap that depends on orrery mode.
    if (!FeaturesAvailability.SupportVertexProgram) {
      _maxDistance = Evrerel.SolarWalk.States.isOrreryMode ? MAX_CAMERA_DISTANCE_OLD_DEVICE_ORRERY : MAX_CAMERA_DISTANCE_OLD_DEVICE_PROPORTIONAL;
    }

    OptimalDistance = GetDistanceToObjectByScreenSize(screenSize * Planet.TARGET_SCREEN_SIZE, radius);
    // Keeps the optimal distance from falling inside the planet-mode minimum.
    OptimalDistance = Mathf.Max(OptimalDistance, _minDistance);
  }

  public float GetDistanceToObjectByScreenSize(float screenSize, float radius) {
    // On portrait screens the share is scaled by width/height so it measures the narrower side;
    // 0.5 on 1080×1920 becomes about 0.281.
    float angleOfViewScreenMinUnit = Screen.height >= Screen.width ? screenSize * (Screen.width / (float)Screen.height) : screenSize;
    // With radius 1 and InverseSin 2, a landscape share of 0.5 gives 4, and the portrait 0.281
    // gives about 7.11.
    return radius * InverseSin / angleOfViewScreenMinUnit;
  }

  public void UpdateDisplayMode() {
    Evrerel.SolarWalk.States.DisplayMode newDisplayMode = Evrerel.SolarWalk.States.displayMode;

    // Returns at once when the shared display mode has not changed, so calling this every frame
    // builds nothing twice.
    if (newDisplayMode == cameraManagerDisplayMode) {
      return;
    }

    // The old mode is torn down first, while cameraManagerDisplayMode still names it.
    if (cameraManagerDisplayMode == Evrerel.SolarWalk.States.DisplayMode.Anaglyph) {
      TurnAnaglyphOff();
    } else if (cameraManagerDisplayMode == Evrerel.SolarWalk.States.DisplayMode.StereoTV) {
      TurnStereoTvOff();
    }

    // The new mode is taken before it is built, so SetZNear there gives its side cameras their
    // projections.
    cameraManagerDisplayMode = newDisplayMode;
    if (newDisplayMode == Evrerel.SolarWalk.States.DisplayMode.Anaglyph) {
      TurnAnaglyphOn();
    } else if (newDisplayMode == Evrerel.SolarWalk.States.DisplayMode.StereoTV) {
      TurnStereoTvOn();
    }
  }

  /// <summary>
  /// ref is used, but the method only configures the camera it is given and does not reassign it.
  /// </summary>
  private void PrepareAnaglyphCamera(ref GameObject sideCamera, bool isLeftSide) {
    sideCamera.transform.parent = GameObject.Find("SolarAnimator").transform;
    sideCamera.camera.CopyFrom(MainCamera.camera);
    // The right camera renders after the left; it clears only depth, so its image is drawn over
    // the left's colour image.
    sideCamera.camera.depth = isLeftSide ? 11f : 12f;
    sideCamera.camera.clearFlags = isLeftSide ? CameraClearFlags.Nothing : CameraClearFlags.Depth;
    // Each side culls a single layer, bit 20 for left and bit 21 for right.
    sideCamera.camera.cullingMask = 1 << (isLeftSide ? 20 : 21);
    var lineRenderer = sideCamera.AddComponent<GLLineRenderer>();
    lineRenderer.material = new Material(Shader.Find("GLLine_" + (isLeftSide ? "L" : "R")));
    // Takes the main camera's current line entries into its own list, with a side-specific shader.
    lineRenderer.Lines.AddRange(MainCamera.GetComponent<GLLineRenderer>().Lines);

    // Only the left camera gets a point renderer.
    if (isLeftSide) {
      var pointsRenderer = sideCamera.AddComponent<GLPointRenderer>();
      pointsRenderer.ListPointsData.AddRange(MainCamera.GetComponent<GLPointRenderer>().ListPointsData);
    }

    bool sizeIsChanged = false;
    
    // An external screen's texture takes precedence over the panel texture.
    if (ExternalScreenManager.externalTexture != null) {
       sideCamera.camera.targetTexture = ExternalScreenManager.externalTexture;
       sizeIsChanged = true;
    } else {
      RenderTexture tex = panelManager.CurrentTexture;
      if ( tex != null) {
        sideCamera.camera.targetTexture = tex;
        sizeIsChanged = true;
      }
    }
    // After a target texture is set, aspect and matrices are reset so they follow the texture.
    if(sizeIsChanged) {
      sideCamera.camera.ResetAspect();
      sideCamera.camera.ResetProjectionMatrix();
      sideCamera.camera.ResetWorldToCameraMatrix();
    }
  }

  private void TurnAnaglyphOn() {
    // The main camera is deactivated while the two side cameras render in its place, and its line
    // renderer is marked to ignore.
    MainCamera.SetActive(false);
    var lineRenderer = MainCamera.GetComponent<GLLineRenderer>();
    lineRenderer.ignore = true;

    LeftAnaglyphMainCamera = new GameObject("MainCameraLeft", typeof(Camera));
    RightAnaglyphMainCamera = new GameObject("MainCameraRight", typeof(Camera));

    PrepareAnaglyphCamera(ref LeftAnaglyphMainCamera, true);
    PrepareAnaglyphCamera(ref RightAnaglyphMainCamera, false);

    // Both lists receive the side cameras; TurnAnaglyphOff removes them before destroying the
    // objects.
    _externalCameras.Add(LeftAnaglyphMainCamera.camera);
    _externalCameras.Add(RightAnaglyphMainCamera.camera);
    
    _deviceCameras.Add(LeftAnaglyphMainCamera.camera);
    _deviceCameras.Add(RightAnaglyphMainCamera.camera);
       
    StereoAnaglyphChanged.Raise();
  }

  private void TurnAnaglyphOff() {
    MainCamera.SetActive(true);
    _externalCameras.Remove(LeftAnaglyphMainCamera.camera);
    _externalCameras.Remove(RightAnaglyphMainCamera.camera);
    
    _deviceCameras.Remove(LeftAnaglyphMainCamera.camera);
    _deviceCameras.Remove(RightAnaglyphMainCamera.camera);

    Destroy(LeftAnaglyphMainCamera);
    // Fields are nulled so the anaglyph branch of SetZNear skips them.
    LeftAnaglyphMainCamera = null;

    Destroy(RightAnaglyphMainCamera);
    RightAnaglyphMainCamera = null;

    var lineRenderer = MainCamera.GetComponent<GLLineRenderer>();
    lineRenderer.ignore = false;

    // Runs after the side cameras and their materials have been destroyed.
    System.GC.Collect();
    Resources.UnloadUnusedAssets();

    StereoAnaglyphChanged.Raise();
  }

  private void TurnStereoTvOn() {
    Debug.Log("Turn stereo tv on");
    IsStereoTV = true;
    Debug.Log("Is stereo");
    Hud.IsStereo = true;
    Main.IsStereo = true;
    Stars.IsStereo = true;
    Sky.IsStereo = true;

    Debug.Log("External cameras");
    // Only _externalCameras receives the stereo cameras; _deviceCameras is left as it is.
    _externalCameras.AddRange(Hud.Cameras);
    _externalCameras.AddRange(Main.Cameras);
    _externalCameras.AddRange(Stars.Cameras);
    _externalCameras.AddRange(Sky.Cameras);

    Debug.Log("Sun surface");
    // The effects are added before EnableSunEffect, which in stereo looks them up on the side
    // cameras.
    Main.Left.gameObject.AddComponent<SunSurfaceEffect>();
    Main.Right.gameObject.AddComponent<SunSurfaceEffect>();

    EnableSunEffect(SunEffectManager.Instance.EffectEnabled);
    if (SunEffectManager.Instance.EffectEnabled && SunEffectManager.Instance.EffectPlanet != null) {
      SetSurfaceEffectParams(SunEffectManager.Instance.EffectPlanet.SurfaceTransform,
                             SunEffectManager.Instance.MainColor,
                             SunEffectManager.Instance.GlowColor,
                             SunEffectManager.Instance.BlurEnabled);
    }

    // Both side effects copy shaders and settings from the main camera's effect; TurnStereoTvOff
    // copies the left one back.
    var mainSSE = MainCamera.gameObject.GetComponent<SunSurfaceEffect>();
    var leftSSE = Main.Left.gameObject.GetComponent<SunSurfaceEffect>();
    var rightSSE = Main.Right.gameObject.GetComponent<SunSurfaceEffect>();
    leftSSE.maskShader = mainSSE.maskShader;
    leftSSE.screenBlendShader = mainSSE.screenBlendShader;
    leftSSE.blurShader = mainSSE.blurShader;
    leftSSE.downsampleShader = mainSSE.downsampleShader;
    leftSSE.sunShaftsShader = mainSSE.sunShaftsShader;
    leftSSE.sunTransform = mainSSE.sunTransform;
    leftSSE.enableBlur = mainSSE.enableBlur;
    leftSSE.enableShaft = mainSSE.enableShaft;
    leftSSE.sunColor = mainSSE.sunColor;

    rightSSE.maskShader = mainSSE.maskShader;
    rightSSE.screenBlendShader = mainSSE.screenBlendShader;
    rightSSE.blurShader = mainSSE.blurShader;
    rightSSE.downsampleShader = mainSSE.downsampleShader;
    rightSSE.sunShaftsShader = mainSSE.sunShaftsShader;
    rightSSE.sunTransform = mainSSE.sunTransform;
    rightSSE.enableBlur = mainSSE.enableBlur;
    rightSSE.enableShaft = mainSSE.enableShaft;
    rightSSE.sunColor = mainSSE.sunColor;
    
    // Star-label and sky cameras are disabled for the duration and re-enabled in TurnStereoTvOff.
    StarLabelCamera.camera.enabled = false;    
    SkyCamera.camera.enabled = false;

    Debug.Log("Lines");
    // Side renderers share the main line material and take the main camera's current lines and
    // points.
    Main.Left.gameObject.AddComponent<GLLineRenderer>().material = MainCamera.GetComponent<GLLineRenderer>().material;
    Main.Right.gameObject.AddComponent<GLLineRenderer>().material = MainCamera.GetComponent<GLLineRenderer>().material;
    Main.Left.gameObject.AddComponent<GLPointRenderer>().ListPointsData.AddRange (Main.Main.gameObject.GetComponent<GLPointRenderer>().ListPointsData);
    Main.Right.gameObject.AddComponent<GLPointRenderer>().ListPointsData.AddRange (Main.Main.gameObject.GetComponent<GLPointRenderer>().ListPointsData);
    Main.Left.gameObject.GetComponent<GLLineRenderer>().Lines.AddRange(Main.Main.gameObject.GetComponent<GLLineRenderer>().Lines);
    Main.Right.gameObject.GetComponent<GLLineRenderer>().Lines.AddRange(Main.Main.gameObject.GetComponent<GLLineRenderer>().Lines);

    // Each HUD side draws only its own layer, HudL or HudR.
    Hud.Left.cullingMask = 1 << LayerMask.NameToLayer("HudL");
    Hud.Right.cullingMask = 1 << LayerMask.NameToLayer("HudR");

    Debug.Log("Stars");
    Stars.Left.projectionMatrix = Stars.Main.projectionMatrix;
    Stars.Right.projectionMatrix = Stars.Main.projectionMatrix;
    Stars.Left.gameObject.AddComponent<GLPointRenderer>().ListPointsData.AddRange(Stars.Main.gameObject.GetComponent<GLPointRenderer>().ListPointsData);
    Stars.Right.gameObject.AddComponent<GLPointRenderer>().ListPointsData.AddRange(Stars.Main.gameObject.GetComponent<GLPointRenderer>().ListPointsData);

    Debug.Log("External texture");
    if (ExternalScreenManager.externalTexture != null) {
      var cameraRenderTexture = ExternalScreenManager.deviceCamera.gameObject.GetComponent<CameraRenderTexture>();
      cameraRenderTexture.FillToScreenForStereo();

      foreach (var camera in new[] {
          Hud.Left, Hud.Right,
          Main.Left, Main.Right,
          Stars.Left, Stars.Right,
          Sky.Left, Sky.Right
      }) {
        camera.targetTexture = ExternalScreenManager.externalTexture;
        camera.ResetAspect();
        camera.ResetProjectionMatrix();
        camera.ResetWorldToCameraMatrix();
      }
    }

    Debug.Log("Convert pos");
    // Built from the side cameras and the HUD camera so UpdateCameras can refresh them and
    // LeftToScreen and RightToScreen can use them.
    LeftToHud = new ConvertWorldToScreen(Main.Left, HudCamera.camera);
    RightToHud = new ConvertWorldToScreen(Main.Right, HudCamera.camera);

    Debug.Log("Raise");
    StereoTVChanged.Raise(IsStereoTV);

    Debug.Log("Set z near");
    SetZNear();
  }

  /// <summary>
  /// Main.IsStereo decides whether the two side effects or the main effect are toggled.
  /// </summary>
  private void EnableSunEffect(bool enabled) {
    if (Main.IsStereo) {
      var leftSSE = Main.Left.gameObject.GetComponent<SunSurfaceEffect>();
      var rightSSE = Main.Right.gameObject.GetComponent<SunSurfaceEffect>();

      leftSSE.enabled = enabled;
      rightSSE.enabled = enabled;
    }
    else {
      var mainSSE = MainCamera.gameObject.GetComponent<SunSurfaceEffect>();
      mainSSE.enabled = enabled;
    }
  }

  /// <summary>
  /// Routed to both side effects in stereo, else to the main one.
  /// </summary>
  private void SetSurfaceEffectParams(Transform sunTransform, Color sunColor, Color glowTint, bool blur) {
    if (Main.IsStereo) {
      var leftSSE = Main.Left.gameObject.GetComponent<SunSurfaceEffect>();
      var rightSSE = Main.Right.gameObject.GetComponent<SunSurfaceEffect>();
      SunEffectManager.SetSurfaceEffectParams(leftSSE, sunTransform, sunColor, glowTint, blur);
      SunEffectManager.SetSurfaceEffectParams(rightSSE, sunTransform, sunColor, glowTint, blur);
    }
    else {
      var mainSSE = MainCamera.gameObject.GetComponent<SunSurfaceEffect>();
      SunEffectManager.SetSurfaceEffectParams(mainSSE, sunTransform, sunColor, glowTint, blur);
    }
  }

  private void TurnStereoTvOff() {
    // Settings changed on the left effect during stereo are copied back to the main effect before
    // it renders again.
    var mainSSE = MainCamera.gameObject.GetComponent<SunSurfaceEffect>();
    var leftSSE = Main.Left.gameObject.GetComponent<SunSurfaceEffect>();
    mainSSE.maskShader = leftSSE.maskShader;
    mainSSE.screenBlendShader = leftSSE.screenBlendShader;
    mainSSE.blurShader = leftSSE.blurShader;
    mainSSE.downsampleShader = leftSSE.downsampleShader;
    mainSSE.sunShaftsShader = leftSSE.sunShaftsShader;
    mainSSE.sunTransform = leftSSE.sunTransform;
    mainSSE.enableBlur = leftSSE.enableBlur;
    mainSSE.enableShaft = leftSSE.enableShaft;
    mainSSE.sunColor = leftSSE.sunColor;

    IsStereoTV = false;

    // Only _externalCameras is touched, matching what TurnStereoTvOn added.
    _externalCameras.Remove(Main.Left);
    _externalCameras.Remove(Main.Right);
    _externalCameras.Remove(Hud.Left);
    _externalCameras.Remove(Hud.Right);
    _externalCameras.Remove(Sky.Left);
    _externalCameras.Remove(Sky.Right);
    _externalCameras.Remove(Stars.Left);
    _externalCameras.Remove(Stars.Right);

    Main.IsStereo = false;
    Hud.IsStereo = false;
    Sky.IsStereo = false;
    Stars.IsStereo = false;
    
    StarLabelCamera.camera.enabled = true;
    SkyCamera.camera.enabled = true;

    if (ExternalScreenManager.externalTexture != null) {
      var cameraRenderTexture = ExternalScreenManager.deviceCamera.gameObject.GetComponent<CameraRenderTexture>();
      cameraRenderTexture.FillToScreen();
    }

    // LeftToScreen and RightToScreen need these converters, so they only work while stereo TV is
    // on.
    LeftToHud = null;
    RightToHud = null;
     
    StereoTVChanged.Raise(IsStereoTV);
  }

  public Vector3 MainToScreen(Vector3 worldPosition) {
    return MainToHud.TransformPosition(worldPosition);
  }

  /// <summary>
  /// Valid only in stereo TV mode, when LeftToHud exists.
  /// </summary>
  public Vector3 LeftToScreen(Vector3 worldPosition) {
    return LeftToHud.TransformPosition(worldPosition);
  }

  /// <summary>
  /// Valid only in stereo TV mode, when RightToHud exists.
  /// </summary>
  public Vector3 RightToScreen(Vector3 worldPosition) {
    return RightToHud.TransformPosition(worldPosition);
  }

  public RenderTexture CurrentTexture {
    get {
      return this.panelManager.CurrentTexture;
    }
  }

  /// <summary>
  /// Pairs with the subscriptions made in Awake.
  /// </summary>
  private void OnDisable() {
    SunEffectManager.Instance.EffectActive -= EnableSunEffect;
    SunEffectManager.Instance.ObjectChanged -= SetSurfaceEffectParams;
  }
}
