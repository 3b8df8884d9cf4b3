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

		internal static void Drag(Vector2 from, Vector2 to, int steps)
		{
			Input.SetTouches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began });
			Engine.Step();
			for (int i = 1; i <= steps; i++)
			{
				Input.SetTouches(new Touch { fingerId = 0, position = from + (to - from) * ((float)i / steps), phase = TouchPhase.Moved });
				Engine.Step();
			}
			Input.SetTouches(new Touch { fingerId = 0, position = to, phase = TouchPhase.Ended });
			Engine.Step();
			Input.SetTouches();
		}

		internal static void Wheel(float dy, int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				Input.SetAxis("Mouse ScrollWheel", dy);
				Engine.Step();
			}
			Input.SetAxis("Mouse ScrollWheel", 0f);
		}

		static Vector2 Centre(string path)
		{
			return GameObject.Find(path).GetComponent<Control>().ScreenPixelRect.center;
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
	

		[Fact]
		public void DraggingOrbitsTheCameraAndAFlingKeepsTurning()
		{
			var system = Run();
			var camera = system.SolarCameraManager.MainCamera.transform;
			var start = camera.position;
			Drag(new Vector2(300, 300), new Vector2(500, 300), 10);
			var released = camera.position;
			Steps(100);
			Assert.InRange(camera.position.magnitude / start.magnitude, 0.95f, 1.05f);
			Assert.True(Vector3.Angle(start, released) > 1);
			Assert.True(Vector3.Angle(released, camera.position) > 30);
		}

		[Fact]
		public void TheMenuSwitchesToProportionalViewAndTheNextStartKeepsIt()
		{
			var system = Run();
			Tap(Centre("SolarWalkUI/MenuButton"));
			Steps(30);
			Tap(Centre("SolarWalkUI/MenuView/ViewModeButton"));
			Steps(300);
			Assert.Equal(SolarSystem.State.ProportionalMode, SolarSystem.SLWState);
			Assert.Equal(1f, system.earth.SurfaceTransform.lossyScale.x, 2);
			Run(100, false);
			Assert.Equal(SolarSystem.State.ProportionalMode, SolarSystem.SLWState);
		}

		[Fact]
		public void TheTimeWheelChangesTheDateAndNowReturnsToIt()
		{
			Run();
			double now = TimeMachineManager.JD;
			Tap(Centre("SolarWalkUI/TimePicker"));
			Steps(30);
			Drag(Centre("SolarWalkUI/TimeSpinner"), Centre("SolarWalkUI/TimeSpinner") - new Vector2(0, 80), 8);
			Assert.False(States.isNow);
			Assert.Equal(2, TimeMachineManager.JD - now, 1);
			Tap(Centre("SolarWalkUI/TimePicker/NowButton"));
			Steps(2);
			Assert.True(States.isNow);
			Assert.Equal(now, TimeMachineManager.JD, 2);
		}
	}
}
