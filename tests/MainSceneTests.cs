/*
 * Drives the whole main scene with simulated frames, touches, drags, the mouse wheel and keys,
 * testing selection, the camera, time, saved state, display modes and the menu. Run resets the
 * engine and input registrations, clears PlayerPrefs if asked, sets a 1024×768 screen, loads the
 * host and steps frames; each test reaches it, directly or through RunProportional. InfoTests
 * reuses Run, Steps, StepUntil and Tap. Where bodies lie on screen depends on the date, so
 * EmptySky, InView and TurnToView search for free sky or a visible body instead of using fixed
 * points. Some tests change static state (culture, second display, mirroring) and put it back in
 * finally blocks.
 */
using System.Linq;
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
			// With clearPrefs false, what an earlier run saved is kept, which is how the tests
			// check that state carries over to the next start.
			if (clearPrefs)
				PlayerPrefs.DeleteAll();
			Screen.width = 1024;
			Screen.height = 768;
			Start.Host.Load();
			Steps(frames);
			return SolarSystem.Instance;
		}

		// Steps until done, giving threaded downloads time: at most frames steps, 2 ms apart.
		internal static void StepUntil(System.Func<bool> done, int frames = 10000)
		{
			// The loop ends as soon as done is true; if it never becomes true within the frames,
			// the final assertion fails the test. With the default 10000 frames, that is at least
			// 20 s of sleeping.
			for (int i = 0; i < frames && !done(); i++)
			{
				Engine.Step();
				System.Threading.Thread.Sleep(2);
			}
			Assert.True(done());
		}

		internal static void Steps(int frames)
		{
			for (int i = 0; i < frames; i++)
				Engine.Step();
		}

		internal static void Tap(Vector2 p)
		{
			// Both phases carry tapCount 1 and each gets its own step; the empty SetTouches
			// afterwards leaves no finger down for later frames.
			Input.SetTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Began, tapCount = 1 });
			Engine.Step();
			Input.SetTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Ended, tapCount = 1 });
			Engine.Step();
			Input.SetTouches();
		}

		internal static void Drag(Vector2 from, Vector2 to, int steps, bool fling = true)
		{
			Input.SetTouches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began });
			Engine.Step();
			for (int i = 1; i <= steps; i++)
			{
				// Positions move in even fractions of the way: from (300,300) to (500,300) in 10
				// steps, step i lies at x = 300 + 20i, and step 10 reaches the end point.
				Input.SetTouches(new Touch { fingerId = 0, position = from + (to - from) * ((float)i / steps), phase = TouchPhase.Moved });
				Engine.Step();
			}
			if (!fling)
			{
				// Held still before it lifts, so the view stops with it.
				Input.SetTouches(new Touch { fingerId = 0, position = to, phase = TouchPhase.Moved });
				Engine.Step();
			}
			// With fling true, the finger lifts right after the last move, so the view keeps the
			// speed of that move.
			Input.SetTouches(new Touch { fingerId = 0, position = to, phase = TouchPhase.Ended });
			Engine.Step();
			Input.SetTouches();
		}

		internal static void Wheel(float dy, int frames)
		{
			// The pointer sits at the centre of the 1024×768 screen; the axis is set anew each
			// frame and reset to 0 afterwards, so the zoom stops.
			Input.mousePosition = new Vector3(512, 384, 0);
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

		static Vector3 OnScreen(SolarSystem system, Planet planet)
		{
			// The z of a screen point is its depth in front of the camera, so a negative z means
			// the body is behind it.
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
			Assert.Null(GameObject.Find("iTween Camera Fade"));
			Assert.True(Vector3.Distance(system.SolarCameraManager.MainCamera.transform.position, system.earth.SurfaceTransform.position) < 60);
		}

		// Where a body lies on screen changes with the date: a point of the sky with no body near it now.
		internal static Vector2 EmptySky(SolarSystem system)
		{
			// The candidates lie near the four corners; the first one more than 60 px from every
			// body in front of the camera wins, and First throws if none qualifies.
			return new[] { new Vector2(900, 120), new Vector2(900, 600), new Vector2(124, 120), new Vector2(124, 600) }.First(p =>
				system.AllPlanets.All(b =>
				{
					Vector3 s = OnScreen(system, b);
					return s.z < 0 || ((Vector2)s - p).magnitude > 60;
				}));
		}

		// Whether a body's point lies on screen clear of the buttons, and not behind the Earth's disc.
		static bool InView(SolarSystem system, Planet planet)
		{
			var camera = system.SolarCameraManager.MainCamera.camera;
			Vector3 p = OnScreen(system, planet);
			var hit = new RaycastHit();
			// The rectangle leaves a 60 px margin on each side of the 1024×768 screen (60 + 904 =
			// 964, 60 + 648 = 708). A ray that hits the Earth's collider nearer than the body
			// means the body is hidden behind the Earth.
			return p.z > 0 && new Rect(60, 60, 904, 648).Contains(p) && (!system.earth.ColliderHitTest(camera.ScreenPointToRay(p), ref hit)
				|| hit.distance > Vector3.Distance(camera.transform.position, planet.SurfaceTransform.position));
		}

		// Turns the view about the Earth until a body that fits lies in view: where each lies changes with the date.
		static Planet TurnToView(SolarSystem system, System.Func<Planet, bool> fits)
		{
			// Up to 100 turns are tried: each drags 100 px right without a fling and waits 30
			// frames for the view to settle; the final First throws if no body ever comes into
			// view.
			for (int i = 0; i < 100 && !system.AllPlanets.Any(p => fits(p) && InView(system, p)); i++)
			{
				Drag(new Vector2(300, 400), new Vector2(400, 400), 10, false);
				Steps(30);
			}
			return system.AllPlanets.First(p => fits(p) && InView(system, p));
		}

		[Fact]
		public void TappingTheMoonSelectsIt()
		{
			var system = Run();
			var camera = system.SolarCameraManager.MainCamera.transform;
			// A satellite not bought opens the store at its page. Satellites show only within their element sets'
			// dates, so the clock is kept there.
			TimeMachineManager.JD = System.Math.Min(TimeMachineManager.JD, system.AllPlanets.Where(p => p.IsArtificialSatellite).Min(p => p.MaxValidDate));
			Steps(60);
			var satellite = TurnToView(system, p => p.IsArtificialSatellite);
			// Tapping a satellite not yet bought opens the store; its two back buttons lead out of
			// the page and then out of the store.
			Tap(OnScreen(system, satellite));
			Steps(30);
			var store = Object.FindObjectOfType<StoreView>();
			Assert.True(store.IsOpen());
			Assert.Equal(StoreProvider.Instance.GetStoreEntryByInAppID("Satellites").title, store.GetChild<NavigationBar>("DescriptionBar").Title.Text);
			Tap(store.GetChild<NavigationBar>("DescriptionBar").BackButton.ScreenPixelRect.center);
			Steps(30);
			Tap(store.GetChild<NavigationBar>("StoreBar").BackButton.ScreenPixelRect.center);
			Steps(30);
			Assert.False(store.gameObject.activeSelf);
			// A tap on empty sky keeps the Earth selected.
			Tap(EmptySky(system));
			Steps(60);
			Assert.Equal("earth", system.SelectedPlanet.name);
			Assert.Null(GameObject.Find("SolarWalkUI/MenuButton"));
			TurnToView(system, p => p == system.moon);
			float before = Vector3.Distance(camera.position, system.moon.SurfaceTransform.position);
			Tap(OnScreen(system, system.moon));
			Steps(150);
			Assert.Equal("moon", system.SelectedPlanet.name);
			// Within 150 frames of the tap, the camera flies toward the Moon and at least halves
			// its distance to it.
			Assert.True(Vector3.Distance(camera.position, system.moon.SurfaceTransform.position) < before / 2);
			Assert.Equal("Moon", SolarWalkUI.Instance.GetComponentsInChildren<DynamicLabel>(true).First(l => l.name == "BottomDynamicButton").Caption);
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
			// A distance ratio between 0.95 and 1.05 shows the drag orbits rather than zooms; more
			// than 1° during the drag and more than 30° after release shows the fling kept
			// turning.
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
			// In proportional mode, the Earth's scale rounds to 1 at two decimals; Run(100, false)
			// keeps the saved prefs, so the mode comes back.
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
			// Dragging the spinner 80 px up over 8 steps moves the date about two days: at
			// precision 1, JD − now must round to 2.0, so it lies between 1.95 and 2.05.
			Drag(Centre("SolarWalkUI/TimeSpinner"), Centre("SolarWalkUI/TimeSpinner") - new Vector2(0, 80), 8);
			Assert.False(States.isNow);
			Assert.Equal(2, TimeMachineManager.JD - now, 1);
			Tap(Centre("SolarWalkUI/TimePicker/NowButton"));
			Steps(2);
			Assert.True(States.isNow);
			// The Now button takes the system clock, some seconds on from the game's.
			Assert.Equal(now, TimeMachineManager.JD, 5e-4);
		}

		[Fact]
		public void ASatelliteKeepsTheDateWithinItsElementSets()
		{
			var system = Run();
			var satellite = system.AllPlanets.Find(p => p.name == "sat25544");
			system.SetSelectedPlanet(satellite, false, false);
			Steps(10);
			TimeMachineManager.JD = satellite.MaxValidDate + 400;
			Steps(2);
			// The date is set 400 days past the satellite's range and is pulled back to its edge
			// within two frames; precision 3 means it agrees to three decimals of a day.
			Assert.Equal(satellite.MaxValidDate, TimeMachineManager.JD, 3);
			TimeMachineManager.JD = satellite.MinValidDate - 400;
			Steps(2);
			Assert.Equal(satellite.MinValidDate, TimeMachineManager.JD, 3);
		}
	

		static SolarSystem RunProportional()
		{
			Engine.Reset();
			PlayerPrefs.DeleteAll();
			// OrreryMode 0 is stored after the prefs are cleared, and Run is told not to clear
			// them, so the scene starts in proportional mode.
			PlayerPrefs.SetInt("OrreryMode", 0);
			return Run(200, false);
		}

		[Fact]
		public void TheWheelZoomsAndTheDistanceSpringsBackToItsLimit()
		{
			var system = RunProportional();
			var camera = system.SolarCameraManager.MainCamera.transform;
			float start = camera.position.magnitude;
			// A positive wheel value zooms in: 0.3 for 20 frames brings the camera below 80 % of
			// its start distance. 3 for 60 frames pushes it past the limit, and 180 frames later
			// it rests between 0.99 and 1.1 times MinDistance.
			Wheel(0.3f, 20);
			Steps(60);
			Assert.True(camera.position.magnitude < start * 0.8f);
			Wheel(3f, 60);
			Steps(180);
			Assert.InRange(camera.position.magnitude, system.SolarCameraManager.MinDistance * 0.99f, system.SolarCameraManager.MinDistance * 1.1f);
		}

		[Fact]
		public void TheInfoButtonOpensTheInfoPanelAndClosingItReturns()
		{
			var system = RunProportional();
			var camera = system.SolarCameraManager.MainCamera.transform;
			float start = camera.position.magnitude;
			Tap(Centre("SolarWalkUI/BottomDynamicButton/InfoButton"));
			Steps(180);
			Assert.Equal(SolarSystem.State.InfoScreen, SolarSystem.SLWState);
			Assert.Same(system.earth, InfoProvider.Instance.InfoObject);
			var info = GameObject.Find("SolarWalkUI/InfoView").GetComponent<InfoView>();
			Assert.True(info.IsOpen());
			// The info screen brings the camera nearer; after closing, the distance matches the
			// start to one decimal.
			Assert.True(camera.position.magnitude < start);
			info.Close();
			Steps(180);
			Assert.Equal(SolarSystem.State.ProportionalMode, SolarSystem.SLWState);
			Assert.Equal(start, camera.position.magnitude, 1);
		}

		// The state is written under a decimal-comma language and read back under another, as when
		// the device's language changes between two runs.
		[Fact]
		public void TheViewIsSavedOnLeavingAndRestoredAtTheNextStart()
		{
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			try
			{
				var system = Run();
				system.SetSelectedPlanet(system.mars, false, false);
				Steps(100);
				Wheel(0.3f, 10);
				Steps(60);
				float distance = system.SolarCameraManager.Distance;
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				// The assertion right after Engine.Reset reads a state that names mars, so the
				// reset is where the state gets written, here under German number formatting.
				Engine.Reset();
				Assert.StartsWith("mars", PlayerPrefs.GetString("CurrentState"));
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
				// The next start, under US formatting, must read the same state back and restore
				// the selection and the distance to one decimal.
				system = Run(100, false);
				Assert.Equal("mars", system.SelectedPlanet.name);
				Assert.Equal(distance, system.SolarCameraManager.Distance, 1);
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}

		// A saved selection that is not loaded this run (an element set dropped since) leaves the
		// default selection.
		[Fact]
		public void ASavedSelectionNotLoadedThisRunStartsOnEarth()
		{
			Engine.Reset();
			PlayerPrefs.DeleteAll();
			// The state is a newline-joined list whose first entry, sat99999, is no body of this
			// run, so Run falls back to the Earth.
			PlayerPrefs.SetString("CurrentState", string.Join("\n", "sat99999", "False", "2.4566585000E+006", "0.0000000000E+000",
				"3.4638705E+000", "0.0000000E+000", "3.0000000E+000", "(0.000000E+000, 1.000000E+000, 0.000000E+000)",
				"(0.000000E+000, 0.000000E+000, 0.000000E+000, 1.000000E+000)", "2.500000E+000", "0.0000000E+000", "0.0000000E+000",
				"0.0000000E+000", "(0.0000000E+000, 0.0000000E+000, 0.0000000E+000)", "True", "False", "0"));
			var system = Run(100, false);
			Assert.Equal("earth", system.SelectedPlanet.name);
		}

		// The scene is switched off and on again, as a flow that hides it does.
		[Fact]
		public void TheSceneIsStillTheInstanceAfterItIsSwitchedOffAndOn()
		{
			var system = Run();
			// Disabled for two frames and enabled again, the scene must not give up its place as
			// the Instance or lose its selection.
			system.enabled = false;
			Steps(2);
			system.enabled = true;
			Steps(10);
			Assert.Same(system, SolarSystem.Instance);
			Assert.Equal("earth", system.SelectedPlanet.name);
		}

		[Fact]
		public void DisplayModesSwitchTheCamerasAndStereoTvNeedsASecondScreen()
		{
			var system = Run();
			// Anaglyph adds left and right main cameras; StereoTV without a second display falls
			// back to Plain and removes them.
			States.displayMode = States.DisplayMode.Anaglyph;
			Steps(5);
			Assert.NotNull(GameObject.Find("MainCameraLeft"));
			Assert.NotNull(GameObject.Find("MainCameraRight"));
			States.displayMode = States.DisplayMode.StereoTV;
			Steps(5);
			Assert.Equal(States.DisplayMode.Plain, States.displayMode);
			Assert.Null(GameObject.Find("MainCameraLeft"));
		}

		// Stereo TV on a second display, zoomed out so the near plane stays put: the main eye cameras
		// keep the stereo (background) projection the star camera has, not the default one their new
		// target texture left them with.
		[Fact]
		public void StereoTvGivesTheEyeCamerasTheStereoProjection()
		{
			var cameras = Run().SolarCameraManager;
			// A negative wheel value zooms out.
			Wheel(-3f, 60);
			Steps(120);
			// Mirroring is turned off, so the connected display gets its own stereo output; the
			// finally block restores the mode, the display and mirroring.
			States.IsMirroring = false;
			try
			{
				Display.Connect(1920, 1080);
				States.displayMode = States.DisplayMode.StereoTV;
				Steps(60);
				Assert.Equal(cameras.StarCamera.camera.projectionMatrix, cameras.Main.Left.projectionMatrix);
				Assert.Equal(cameras.StarCamera.camera.projectionMatrix, cameras.Main.Right.projectionMatrix);
			}
			finally
			{
				States.displayMode = States.DisplayMode.Plain;
				Display.Disconnect();
				States.IsMirroring = true;
			}
		}

		[Fact]
		public void TheHdSurfaceIsOfferedUntilBought()
		{
			var system = Run();
			system.SetSelectedPlanet(system.mars, false, false);
			Steps(60);
			var offer = GameObject.Find("SolarWalkUI/TopDynamicButton").GetComponent<DynamicLabel>();
			// An alpha above 0.5 means the offer label is showing, while the HD surface stays off
			// for Mars.
			Assert.True(offer.alpha > 0.5f);
			Assert.False(system.mars.HiSurfActive);
		}

		[Fact]
		public void SinglePlanetModeKeepsTheSelectionOnItsPlanet()
		{
			var system = Run();
			SolarSystem.SetSinglePlanetMode("mars");
			Steps(150);
			Assert.Equal("mars", system.SelectedPlanet.name);
			// In single-planet mode, selecting Jupiter is undone within 10 frames, while a moon of
			// Mars may be selected; an unknown name clears the only planet.
			system.SetSelectedPlanet(system.jupiter, false, false);
			Steps(10);
			Assert.Equal("mars", system.SelectedPlanet.name);
			system.SetSelectedPlanet(system.mars.Children[0], false, false);
			Steps(10);
			Assert.Equal(system.mars.Children[0], system.SelectedPlanet);
			SolarSystem.SetSinglePlanetMode("nothing");
			Assert.Null(SolarSystem.TheOnlyPlanet);
		}
	

		[Fact]
		public void TheMenusHelpShowsTheAboutPageAndHandsItsLinksOn()
		{
			Run();
			Tap(Centre("SolarWalkUI/MenuButton"));
			Steps(30);
			Tap(Centre("SolarWalkUI/MenuView/HelpButton"));
			var webView = GameObject.Find("SolarWalkUI/MenuView/HelpView").GetComponent<WebView>();
			// The newest .html file in the local HTML folder is taken as the page written for the
			// help view.
			var page = System.IO.File.ReadAllText(System.IO.Directory.GetFiles(webView.LocalHtmlPath(), "*.html").OrderBy(System.IO.File.GetLastWriteTimeUtc).Last());
			Assert.Contains("<h1>About</h1>", page);
			Assert.Contains("About/starabout_iphone.css", page);
			Assert.False(webView.OnUrlLoading(webView, "file:///x/HTML/http.esa"));
			Assert.True(webView.OnUrlLoading(webView, "file:///x/HTML/About/about.html"));
			// A link to the bundled page, then another URL: the bundled page stays on disk.
			var about = System.IO.Path.Combine(webView.LocalHtmlPath(), "About", "about.html");
			// The bundled page is reported as loaded and then another URL is loaded; the file must
			// still exist afterwards.
			webView.OnLoadingMessageAndroid(new System.Uri(about).AbsoluteUri);
			webView.LoadURL("https://vendor.example/");
			Assert.True(System.IO.File.Exists(about));
		}

		// The share dialog opens on the screenshot once it is written; the stand-in's refusal of
		// that dialog raises no alert.
		[Fact]
		public void TheMenusShareWritesTheScreenshotAndOpensTheShareDialog()
		{
			Run();
			var screenshot = System.IO.Path.Combine(Application.persistentDataPath, "screenshot.png");
			// The old screenshot is deleted first, so File.Exists proves the share wrote a new
			// one.
			System.IO.File.Delete(screenshot);
			var finished = new System.Collections.Generic.List<Sharing.SharingMode>();
			Sharing.SharingFinishedHandler record = (mode, result) => finished.Add(mode);
			Sharing.Instance.onSharingFinished += record;
			Tap(Centre("SolarWalkUI/MenuButton"));
			Steps(30);
			Tap(Centre("SolarWalkUI/MenuView/ShareButton"));
			Steps(60);
			// The handler is removed before the checks; exactly one finish, in mode Other, must
			// have been reported.
			Sharing.Instance.onSharingFinished -= record;
			Assert.Equal(new[] { Sharing.SharingMode.Other }, finished);
			Assert.True(System.IO.File.Exists(screenshot));
			Assert.Null(GameObject.Find("SolarWalkUI/AlertOk"));
		}

		[Fact]
		public void TheMenusMirroringSwitchShowsWithASecondDisplayAndTurnsExternalOnAndOff()
		{
			Run();
			var menuButton = Centre("SolarWalkUI/MenuButton");
			Tap(menuButton);
			Steps(30);
			// Without a second display the mirroring checkbox is hidden; the tap on empty sky
			// closes the menu before the display is connected.
			Assert.False(GameObject.Find("SolarWalkUI/MenuView").transform.Find("MirroringCheckBox").gameObject.activeSelf);
			Tap(EmptySky(SolarSystem.Instance));
			Steps(60);
			try
			{
				Display.Connect(1920, 1080);
				Tap(menuButton);
				Steps(30);
				var mirroring = Centre("SolarWalkUI/MenuView/MirroringCheckBox");
				// The switch takes effect within Tap's own steps: External gets a texture as wide
				// as the connected 1920×1080 display and a DeviceCamera, and a second tap returns
				// to Mirroring and drops the texture.
				Tap(mirroring);
				Assert.Equal(ScreenStatus.External, States.screenStatus);
				Assert.Equal(1920, ExternalScreenManager.externalTexture.width);
				Assert.NotNull(GameObject.Find("DeviceCamera"));
				Tap(mirroring);
				Assert.Equal(ScreenStatus.Mirroring, States.screenStatus);
				Assert.Null(ExternalScreenManager.externalTexture);
			}
			finally
			{
				Display.Disconnect();
				States.IsMirroring = true;
			}
		}
	}
}
