/*
 * Drives a single 3D scene. On wake it hooks up the scene camera manager and, when DrawStars is
 * set, loads star points into a renderer on the star camera. On start it installs lightmaps and
 * applies its own fog, ambient, halo, flare and skybox settings, saving the previous values so
 * OnDisable can put them back. While enabled it follows external-screen changes by redirecting the
 * main and star cameras to the external texture. Each frame it sizes the HUD camera and aligns the
 * star camera, and CloseForm fades out before loading the "Solar Walk" level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.SolarWalk;


public class SLW_SceneMain : MonoBehaviour
{
	public bool DrawStars = false;
	public Evrerel.SolarWalk.SceneInfoObject infoObject;
	public List<Camera> camerasForExternalScreen = new List<Camera>();

	public float baseDistance = 50f;
	public Vector3 baseDirection = Vector3.zero;
	public Texture2D[] lightmaps;
	
	private SceneCameraManager _sceneCameraManager;
	private GameObject goUI;
	
	private Evrerel.Interface.Button closeButton;
	private PointsManager pointsManager;

	public bool fog;
	public FogMode fogMode;
	public Color fogColor;
	public float fogDensity;
	public float fogStartDistance;
	public float fogEndDistance;
	public Color ambientLight;
	public float haloStrength;
	public float flareStrength;
	public Material skybox;

	bool prev_fog;
	FogMode prev_fogMode;
	Color prev_fogColor;
	float prev_fogDensity;
	float prev_fogStartDistance;
	float prev_fogEndDistance;
	Color prev_ambientLight;
	float prev_haloStrength;
	float prev_flareStrength;
	Material prev_skybox;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; SceneInterface reaches the scene through it, so it is
	/// null before Awake and after destruction.
	/// </summary>
	public static SLW_SceneMain Instance;
	private void Awake()
	{
		Instance = this;

		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.orientation = ScreenOrientation.AutoRotation;

		// The scene must contain an object named "CameraManager" carrying a SceneCameraManager,
		// since the result is used without a null check.
		GameObject mgrCameraObj = GameObject.Find("CameraManager");
		_sceneCameraManager = mgrCameraObj.GetComponent<SceneCameraManager>();

		if (DrawStars)
		{
			// DrawStars requires a star camera: the error is only logged, and the point renderer
			// is still added to StarCamera below.
			if (!_sceneCameraManager.StarCamera)
			    Debug.LogError("Draw stars with no star camera");
			
			pointsManager = new PointsManager();
			pointsManager.LoadStars();
			pointsManager.ApplyMaterials(false);
	
			GLPointRenderer glPointRenderer = _sceneCameraManager.StarCamera.gameObject.AddComponent<GLPointRenderer>();
			glPointRenderer.ListPointsData.AddRange(pointsManager.AllPoints1);
		}

		// Cameras assigned in the inspector stay in the list; the main camera is added, and the
		// star camera only when present. OnScreenConnected redirects exactly these.
		camerasForExternalScreen.Add(_sceneCameraManager.MainCamera.camera);
		if (_sceneCameraManager.StarCamera != null)
			camerasForExternalScreen.Add(_sceneCameraManager.StarCamera.camera);
	}

	void Start()
	{
		Application.targetFrameRate = (60);

		InfoProvider.Instance.InfoObject = infoObject;
		SceneInterface.Instance.UpdateDynamicLabel(infoObject.Title);
		
		// Each texture becomes the far map of one LightmapData in single-lightmap mode, kept in
		// array order.
		if (lightmaps != null && lightmaps.Length > 0)
		{
			var lightmapData = new LightmapData[lightmaps.Length];
			LightmapSettings.lightmapsMode = LightmapsMode.Single;
			
			int i = 0;
			foreach (var l in lightmaps)
			{
				lightmapData[i++] = new LightmapData { lightmapFar = l };
			}
			LightmapSettings.lightmaps = lightmapData;
		}

		// Current render settings are saved before the scene's own are applied; OnDisable writes
		// these saved values back.
		prev_fog = RenderSettings.fog;
		prev_fogMode = RenderSettings.fogMode;
		prev_fogColor = RenderSettings.fogColor;
		prev_fogDensity = RenderSettings.fogDensity;
		prev_fogStartDistance = RenderSettings.fogStartDistance;
		prev_fogEndDistance = RenderSettings.fogEndDistance;
		prev_ambientLight = RenderSettings.ambientLight;
		prev_haloStrength = RenderSettings.haloStrength;
		prev_flareStrength = RenderSettings.flareStrength;
		prev_skybox = RenderSettings.skybox;
		
		RenderSettings.fog = fog;
		RenderSettings.fogMode = fogMode;
		RenderSettings.fogColor = fogColor;
		RenderSettings.fogDensity = fogDensity;
		RenderSettings.fogStartDistance = fogStartDistance;
		RenderSettings.fogEndDistance = fogEndDistance;
		RenderSettings.ambientLight = ambientLight;
		RenderSettings.haloStrength = haloStrength;
		RenderSettings.flareStrength = flareStrength;
		RenderSettings.skybox = skybox;
	}

    private void OnScreenChanged(bool hasExternaScreen)
    {
		if (hasExternaScreen) OnScreenConnected();
		else OnScreenDisconnected();
    }

    /// <summary>
    /// Points every registered camera at the shared external texture; aspect and matrices are reset
    /// so they are recomputed for the new target rather than kept from the old one.
    /// </summary>
    private void OnScreenConnected()
    {
		foreach (var c in camerasForExternalScreen)
		{
			c.targetTexture = ExternalScreenManager.externalTexture;
			c.ResetAspect();
			c.ResetProjectionMatrix();
			c.ResetWorldToCameraMatrix();
		}
    }

    private void OnScreenDisconnected()
    {
		foreach (var c in camerasForExternalScreen)
		{
			// A null target sends rendering back to the screen, again with aspect and matrices
			// reset.
			c.targetTexture = null;
			c.ResetAspect();
			c.ResetProjectionMatrix();
			c.ResetWorldToCameraMatrix();
		}
    }

    private void OnDisable()
    {
        // Unsubscribing first stops screen-change events from reaching a disabled scene before the
        // lightmaps set in Start are cleared and the saved render settings restored.
        ExternalScreenManager.ExternalScreenChanged -= OnScreenChanged;

        if (ExternalScreenManager.deviceCamera != null)
            ExternalScreenManager.deviceCamera.targetTexture = null;

		LightmapSettings.lightmaps = null;

		RenderSettings.fog = prev_fog;
		RenderSettings.fogMode = prev_fogMode;
		RenderSettings.fogColor = prev_fogColor;
		RenderSettings.fogDensity = prev_fogDensity;
		RenderSettings.fogStartDistance = prev_fogStartDistance;
		RenderSettings.fogEndDistance = prev_fogEndDistance;
		RenderSettings.ambientLight = prev_ambientLight;
		RenderSettings.haloStrength = prev_haloStrength;
		RenderSettings.flareStrength = prev_flareStrength;
		RenderSettings.skybox = prev_skybox;

		if (ExternalScreenManager.deviceCamera != null)
			ExternalScreenManager.deviceCamera.targetTexture = null;
    }

    private void OnEnable()
    {
        // Subscribes on every enable; if an external texture already exists the cameras are
        // redirected at once, because no change event would arrive for it.
        ExternalScreenManager.ExternalScreenChanged += OnScreenChanged;

		if (ExternalScreenManager.HasExternalTexture)
            OnScreenConnected();        
    }

    private void OnDestroy()
    {
		Instance = null;
    }

	private void LateUpdate()
	{
		MouseManager.Update();
		HardwareInputManager.Update();

		if (_sceneCameraManager.StarCamera != null)
		{
			// Scaling the position by 1e-10 keeps the star camera almost at the origin, so the
			// stars show no parallax while still turning with the main camera.
			_sceneCameraManager.StarCamera.transform.position = _sceneCameraManager.MainCamera.transform.position * 0.0000000001f;
			_sceneCameraManager.StarCamera.transform.rotation = _sceneCameraManager.MainCamera.transform.rotation;
		}
	}

	public void InfoAppear(bool appear)
	{
		// Only true acts: it points the info provider at this scene's object again before the info
		// panel opens; false does nothing.
		if (appear)
		{
			InfoProvider.Instance.InfoObject = infoObject;
			SceneInterface.Instance.ShowInfoPanel();
		}
	}
	
	private void ShowInfo()
	{
	}

	public void OnTarget()
	{
		ControlCamera controlCamera  = FindObjectOfType(typeof(ControlCamera)) as ControlCamera;

		if (!controlCamera)
			return;

		controlCamera.MoveToStartPosition();
	}

	public void CloseForm()
	{
		// Adds a full-screen fade texture chosen by screen proportions and orientation, puts it on
		// layer 9, then fades to full opacity over one second.
		GameObject cameraFade = iTween.CameraFadeAdd((Texture2D)Resources.Load("InterfaceTextures/solarwalk" + lib.Utils.ScreenProportionsAndOrientation));
		if (cameraFade)
		{
			cameraFade.layer = 9;
		}
		else
		{
			Debug.LogError("CameraFade is null");
		}
		// CloseFormComplete is named as the completion callback on this object, so the level loads
		// only after the fade ends.
		iTween.CameraFadeTo(iTween.Hash("name", "FadeScreen", "amount", 1.0f, "time", 1.0f,  "easetype", "easeInOutCubic", "oncomplete", "CloseFormComplete", "oncompletetarget", gameObject));
	}

	/// <summary>
	/// Reached only by name from the fade callback in CloseForm, so renaming it would stop the
	/// scene from closing.
	/// </summary>
	private void CloseFormComplete()
	{
		Application.LoadLevel("Solar Walk");
	}
	
	void Update()
	{
		// Integer division: a 1536-pixel-high screen gives 768, so one world unit is one pixel; an
		// odd height such as 1025 gives 512.
		_sceneCameraManager.HudCamera.camera.orthographicSize = Screen.height/2; 
		_sceneCameraManager.HudCamera.transform.position = new Vector3(0f, 0f, 0f);
		FullScreen.CheckFullScreen();
	}
}
