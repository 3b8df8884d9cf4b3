using Evrerel.Interface;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The main scene as the start builds it, run behind the licence check: the app has asked to
	// quit, and the test steps the frames itself.
	public class MainSceneTests
	{
		internal static SolarSystem Run(int frames = 200, bool clearPrefs = true)
		{
			Engine.Reset();
			MouseManager.UnregisterAll();
			if (clearPrefs)
				PlayerPrefs.DeleteAll();
			Screen.width = 1024;
			Screen.height = 768;
			Start.Host.Load();
			Steps(frames);
			return SolarSystem.Instance;
		}

		internal static void Steps(int frames)
		{
			for (int i = 0; i < frames; i++)
				Engine.Step();
		}

		internal static void Tap(Vector2 p)
		{
			Input.SetTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Began, tapCount = 1 });
			Engine.Step();
			Input.SetTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Ended, tapCount = 1 });
			Engine.Step();
			Input.SetTouches();
		}

		static Vector2 OnScreen(SolarSystem system, Planet planet)
		{
			return system.SolarCameraManager.MainCamera.camera.WorldToScreenPoint(planet.SurfaceTransform.position);
		}

		[Fact]
		public void StartsOnEarthBehindTheLicenceCheck()
		{
			var system = Run();
			Assert.True(Engine.QuitRequested);
			Assert.Equal("earth", system.SelectedPlanet.name);
			Assert.Equal(55, system.AllPlanets.Count);
			Assert.True(States.isOrreryMode);
		}

		[Fact]
		public void TappingTheMoonSelectsIt()
		{
			var system = Run();
			var camera = system.SolarCameraManager.MainCamera.transform;
			float before = Vector3.Distance(camera.position, system.moon.SurfaceTransform.position);
			Tap(OnScreen(system, system.moon));
			Steps(150);
			Assert.Equal("moon", system.SelectedPlanet.name);
			Assert.True(Vector3.Distance(camera.position, system.moon.SurfaceTransform.position) < before / 2);
		}
	}
}
