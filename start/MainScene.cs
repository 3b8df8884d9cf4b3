// The host's part of the engine: the main scene as the scene file holds it, and the levels it loads.
using UnityEngine;

namespace Start
{
	public static class MainScene
	{
		public const string Name = "SolarSystem";

		public static void Register()
		{
			Engine.RegisterLevel(Name, Build);
			Prefabs.Register();
		}

		// The named objects, their components and inspector values (shared/gaps/core.md §0).
		public static void Build()
		{
			new GameObject("CameraManager");
			var animator = new GameObject("SolarAnimator", typeof(Animation));
			Child(animator, "planets");
			var main = Child(animator, "MainCamera");
			var mainCamera = main.AddComponent<Camera>();
			mainCamera.tag = "MainCamera";
			mainCamera.nearClipPlane = 0.1f;
			mainCamera.farClipPlane = 1e9f;
			main.transform.position = new Vector3(0f, 0f, -10f);
			Camera("HudCamera", true).gameObject.AddComponent<CameraSizeChanged>();
			Camera("InterfaceCamera", true).gameObject.AddComponent<CameraSizeChanged>();
			Camera("SkyCamera", false);
			Camera("StarCamera", false);
			Camera("StarLabelCamera", false);
			var panels = new GameObject("PanelManager");
			Child(panels, "BlurManager").AddComponent<BlurManager>();
			panels.AddComponent<Evrerel.SolarWalk.PanelManager>();
			new GameObject("SunLight", typeof(Light));
			new GameObject("hud");
			new GameObject("SolarSystem");
			new GameObject("SolarWalkUI", typeof(Evrerel.SolarWalk.InfoProvider));
		}

		static Camera Camera(string name, bool orthographic)
		{
			var camera = new GameObject(name).AddComponent<Camera>();
			camera.orthographic = orthographic;
			if (orthographic)
				camera.orthographicSize = Screen.height / 2f;
			return camera;
		}

		static GameObject Child(GameObject parent, string name)
		{
			var child = new GameObject(name);
			child.transform.parent = parent.transform;
			return child;
		}
	}

	// The prefabs and assets that Resources.Load returns, with what their callers look up.
	public static partial class Prefabs
	{
		public static void Register()
		{
			RegisterInfo();
		}
	}
}
