// The host's part of the engine: the main scene as the scene file holds it, and the levels it loads.
using UnityEngine;

namespace Start
{
	public static class MainScene
	{
		/// <summary>
		/// The level name that Host.Load loads; Levels.Register also ties its "Solar Walk" name to
		/// Build, so either name gives this same scene.
		/// </summary>
		public const string Name = "SolarSystem";

		public static void Register()
		{
			// Called before Application.LoadLevel, so every level and resource must be registered
			// here; Prefabs.Register reaches Levels.Register through RegisterMovies.
			Engine.RegisterLevel(Name, Build);
			Prefabs.Register();
		}

		// The scene's named objects with their components and inspector values.
		public static void Build()
		{
			// Made first but kept inactive until its CameraManager is added at the end, so that
			// component wakes only once the cameras, panels and UI built below exist.
			var cameraManager = new GameObject("CameraManager");
			cameraManager.SetActive(false);
			var animator = new GameObject("SolarAnimator", typeof(Animation), typeof(SolarAnimator));
			Child(animator, "planets");
			// The main camera sits under the animator, beside "planets", so it moves with the
			// animator's transform.
			var main = Child(animator, "MainCamera");
			var mainCamera = main.AddComponent<Camera>();
			main.AddComponent<GLLineRenderer>();
			main.AddComponent<SunSurfaceEffect>();
			// The tag makes this the camera that Camera.main returns.
			mainCamera.tag = "MainCamera";
			mainCamera.nearClipPlane = 0.1f;
			mainCamera.farClipPlane = 1e9f;
			main.transform.position = new Vector3(0f, 0f, -10f);
			// HUD and interface cameras are orthographic; the sky, star and star-label cameras are
			// perspective, all at the root.
			Camera(null, "HudCamera", true).gameObject.AddComponent<CameraSizeChanged>();
			Camera(null, "InterfaceCamera", true).gameObject.AddComponent<CameraSizeChanged>();
			Camera(null, "SkyCamera", false);
			Camera(null, "StarCamera", false);
			Camera(null, "StarLabelCamera", false);
			// Runs after the root cameras exist, because Fisheye.Add finds /SkyCamera, /StarCamera
			// and /HudCamera by root path.
			if (Fisheye.On)
				Fisheye.Add(main);
			var panels = new GameObject("PanelManager");
			Child(panels, "BlurManager").AddComponent<BlurManager>();
			panels.AddComponent<Evrerel.SolarWalk.PanelManager>();
			new GameObject("SunLight", typeof(Light));
			new GameObject("hud");
			cameraManager.AddComponent<CameraManager>();
			cameraManager.SetActive(true);
			var ui = new GameObject("SolarWalkUI", typeof(Evrerel.SolarWalk.InfoProvider));
			// Inactive while its components are added and filled, so their Awake at 399 sees the
			// time picker, spinner and anchors already set.
			ui.SetActive(false);
			var timeManager = ui.AddComponent<Evrerel.SolarWalk.TimeManager>();
			timeManager.timePicker = Child(ui, "TimePicker").AddComponent<Evrerel.SolarWalk.TimePicker>();
			timeManager.timePicker.Anchor = new[] { Evrerel.Interface.Control.anchor.MAX_SIDE, Evrerel.Interface.Control.anchor.MAX_SIDE };
			timeManager.timePicker.DesignSize = new Vector2(200f, 44f);
			var now = Child(timeManager.timePicker.gameObject, "NowButton").AddComponent<Evrerel.Interface.Button>();
			now.Anchor = new[] { Evrerel.Interface.Control.anchor.MAX_SIDE, Evrerel.Interface.Control.anchor.CENTER };
			now.DesignSize = new Vector2(44f, 44f);
			Child(timeManager.timePicker.gameObject, "Date").AddComponent<Evrerel.Interface.SpriteText>().colorTag = "text";
			var spinner = Child(ui, "TimeSpinner");
			spinner.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Transparent")) { mainTexture = new Texture2D(64, 64) };
			timeManager.timeSpinner = spinner.AddComponent<OriginalSpinner>();
			timeManager.timeSpinner.Anchor = new[] { Evrerel.Interface.Control.anchor.MAX_SIDE, Evrerel.Interface.Control.anchor.CENTER };
			timeManager.timeSpinner.DesignSize = new Vector2(60f, 300f);
			// FullScreen builds a fresh array on each call, so each control gets its own anchor
			// array.
			ui.AddComponent<SolarWalkUI>().Anchor = FullScreen();
			ui.SetActive(true);
			var solarSystem = new GameObject("SolarSystem");
			solarSystem.SetActive(false);
			var system = solarSystem.AddComponent<SolarSystem>();
			system.Anchor = FullScreen();
			system.sunGlowFake = solarSystem.AddComponent<SunGlowFake>();
			solarSystem.SetActive(true);
		}

		static Evrerel.Interface.Control.anchor[] FullScreen()
		{
			return new[] { Evrerel.Interface.Control.anchor.BOTH_SIDE, Evrerel.Interface.Control.anchor.BOTH_SIDE };
		}

		// A camera at the root, or under parent; an orthographic one shows a pixel a unit.
		internal static Camera Camera(GameObject parent, string name, bool orthographic)
		{
			// With no parent the camera is a root object, which is what root-path lookups such as
			// Fisheye.Add need.
			var camera = (parent == null ? new GameObject(name) : Child(parent, name)).AddComponent<Camera>();
			camera.orthographic = orthographic;
			if (orthographic)
				camera.orthographicSize = Screen.height / 2f;
			return camera;
		}

		internal static GameObject Child(GameObject parent, string name)
		{
			var child = new GameObject(name);
			// Setting transform.parent keeps the world pose, so a new child stays at the world
			// origin, not at its parent's place; callers set positions afterwards.
			child.transform.parent = parent.transform;
			return child;
		}
	}

	// The prefabs and assets that Resources.Load returns, with what their callers look up.
	public static partial class Prefabs
	{
		public static void Register()
		{
			// The order of these calls is the order the resources and levels are registered.
			RegisterMain();
			RegisterStore();
			RegisterInfo();
			RegisterMovies();
			RegisterSearch();
		}
	}
}
