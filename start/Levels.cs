// The levels that Application.LoadLevel loads besides the main scene, as their scene files hold them:
// the movie levels, "SceneBlank" that loads a 3D scene from its bundle, and the 3D scenes.
using Evrerel.Interface;
using UnityEngine;

namespace Start
{
	public static class Levels
	{
		// The main level's name as FormMovie and SLW_SceneMain load it.
		public const string MainLevel = "Solar Walk";
		public const int MovieCount = 8;
		public const int SceneCount = 6;
		// Every movie's timeline, in seconds (the voice-over clip has the same length).
		public const float MovieLength = 40f;

		public static void Register()
		{
			Engine.RegisterLevel(MainLevel, MainScene.Build);
			for (int i = 1; i <= MovieCount; i++)
			{
				string name = "Movie0" + i;
				Engine.RegisterLevel(name, () => Movie(name));
			}
			Engine.RegisterLevel("SceneBlank", () => new GameObject("Main Camera", typeof(Camera), typeof(SLW_3DScenesManager)));
			for (int i = 0; i < SceneCount; i++)
			{
				string name = "Scene0" + i;
				Engine.RegisterLevel(name, () => Scene(name), true);
			}
		}

		static Control.anchor[] Anchor(Control.anchor x, Control.anchor y)
		{
			return new[] { x, y };
		}

		// A movie level: the FormMovie object with its cameras and its AnimationObject, whose "Take 001"
		// clip moves the camera over the movie's length; a "Planet" child turns on its own clip.
		static void Movie(string name)
		{
			var movie = new GameObject("FormMovie");
			movie.SetActive(false);
			var form = movie.AddComponent<FormMovie>();
			var animationObject = MainScene.Child(movie, "AnimationObject");
			animationObject.transform.position = new Vector3(0f, 0f, 1000f);
			animationObject.AddComponent<Control>().Anchor = Anchor(Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE);
			var main = MainScene.Camera(animationObject, "MainCamera", false);
			main.farClipPlane = 1e5f;
			main.gameObject.AddComponent<CameraSizeChanged>();
			Clip(animationObject, "MainCamera", "m_LocalPosition.z", -50f, -10f);
			var planet = MainScene.Child(animationObject, "Planet");
			planet.AddComponent<MeshFilter>();
			planet.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
			Clip(planet, "", "m_LocalScale.x", 1f, 2f);
			var hud = MainScene.Camera(movie, "HudCamera", true);
			hud.gameObject.AddComponent<Control>();
			hud.gameObject.AddComponent<CameraSizeChanged>();

			form.AnimationObject = animationObject;
			form.MainCameraCurrent = main;
			form.MainCameraBase = main;
			form.hudCamera = hud;
			form.interfaceCamera = MainScene.Camera(movie, "InterfaceCamera", true);
			form.TitlesPath = name + "_titles";
			form.SubtitlesPath = name + "_subtitles";
			form.VoicePath = "Sounds/Movies/" + name;
			movie.SetActive(true);
		}

		// The "Take 001" clip of go's Animation: one property of the child at path from a to b over the
		// movie, held at the end.
		static void Clip(GameObject go, string path, string property, float a, float b)
		{
			var clip = new AnimationClip { name = "Take 001", wrapMode = WrapMode.ClampForever };
			clip.SetCurve(path, typeof(Transform), property, AnimationCurve.Linear(0f, a, MovieLength, b));
			go.AddComponent<Animation>().AddClip(clip, clip.name);
		}

		// A 3D scene: its object with the info, a turning part, the orbit camera driven by touch, the
		// HUD camera, the panel manager, the overlay with its close button, and the scene's settings.
		static void Scene(string name)
		{
			var panels = new GameObject("PanelManager");
			MainScene.Child(panels, "BlurManager").AddComponent<BlurManager>();
			panels.AddComponent<Evrerel.SolarWalk.PanelManager>();
			new GameObject("InfoProvider", typeof(Evrerel.SolarWalk.InfoProvider));

			var model = new GameObject("Model");
			model.AddComponent<MeshFilter>();
			model.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
			model.AddComponent<SphereCollider>().radius = 1f;
			var info = model.AddComponent<Evrerel.SolarWalk.SceneInfoObject>();
			info.sceneName = name;
			info.objectName = name.ToLower() + "_model";
			var antenna = MainScene.Child(model, "Antenna");
			antenna.transform.localPosition = new Vector3(0f, 1.2f, 0f);
			var rotate = antenna.AddComponent<SLW_RotateObject>();
			rotate.speed = 30f;
			rotate.axis = Vector3.up;

			var managerObject = new GameObject("CameraManager");
			managerObject.SetActive(false);
			var manager = managerObject.AddComponent<SceneCameraManager>();
			var main = MainScene.Camera(null, "Main Camera", false);
			main.tag = "MainCamera";
			main.nearClipPlane = 0.1f;
			var control = main.gameObject.AddComponent<ControlCamera>();
			control.targetTransform = model.transform;
			control.cameraTransform = main.transform;
			control.minDistance = 2f;
			control.maxDistance = 20f;
			control.startCameraDistance = 6f;
			control.startUp = Vector3.up;
			main.gameObject.AddComponent<TouchEvents>();
			manager.MainCamera = main.gameObject;
			manager.HudCamera = MainScene.Camera(null, "HudCamera", true).gameObject;
			managerObject.SetActive(true);

			var ui = new GameObject("SceneInterface");
			ui.SetActive(false);
			var close = MainScene.Child(ui, "CloseButton").AddComponent<Button>();
			close.DesignSize = new Vector2(44f, 44f);
			close.Anchor = Anchor(Control.anchor.MIN_SIDE, Control.anchor.MAX_SIDE);
			close.BorderMin = close.BorderMax = new Vector2(10f, 10f);
			ui.AddComponent<SceneInterface>().Anchor = Anchor(Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE);
			ui.SetActive(true);

			var sceneMain = new GameObject("SceneMain").AddComponent<SLW_SceneMain>();
			sceneMain.infoObject = info;
			sceneMain.fog = true;
			sceneMain.fogMode = FogMode.Linear;
			sceneMain.fogColor = new Color(0.1f, 0.05f, 0.02f);
			sceneMain.fogStartDistance = 10f;
			sceneMain.fogEndDistance = 40f;
			sceneMain.ambientLight = new Color(0.3f, 0.3f, 0.3f);
			new GameObject("Sun", typeof(Light)).transform.rotation = Quaternion.Euler(50f, -30f, 0f);
		}
	}
}
