/*
 * Drives the running main scene from MainSceneTests.Run through its search panel, bookmarks,
 * planet interior and second-display handling. Checks are made on the SolarSystem it returns and
 * on the static States. Search taps the HUD button once the button is fully visible, then feeds
 * text through Input.inputString. Pick taps one result's row on screen, so both helpers depend on
 * real screen positions and on stepped frames. Tests that turn off States.IsMirroring or change
 * the display mode restore them in finally blocks, because later tests read the same static
 * settings.
 */
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace Tests
{
	// Search, bookmarks, the planet interior and the external screen, in the main scene.
	public class SearchTests
	{
		static PanelManager Panels
		{
			// The manager is found again on each read by its root path, so the result always
			// belongs to the current scene.
			get { return GameObject.Find("/PanelManager").GetComponent<PanelManager>(); }
		}

		// Opens the search panel with its HUD button (hidden while the camera flies) and types text
		// into it.
		static SearchView Search(string text)
		{
			var button = GameObject.Find("SearchButton");
			// Steps up to 600 frames and finds the button again each time, because it can be
			// missing or faded while the camera flies. The tap only lands once alpha reaches 1.
			for (int i = 0; i < 600 && (button == null || button.GetComponent<Button>().alpha < 1f); i++, button = GameObject.Find("SearchButton"))
				Engine.Step();
			MainSceneTests.Tap(button.GetComponent<Button>().ScreenPixelRect.center);
			MainSceneTests.Steps(30);
			// The text arrives as typed input, and three frames let the view filter its results.
			Input.inputString = text;
			MainSceneTests.Steps(3);
			return Panels.GetPanel(PanelType.Search).GetComponent<SearchView>();
		}

		// Taps the row of the entry.
		static void Pick(SearchView view, string id)
		{
			// The row is taken from section 0 at the entry's index in Results, so the id has to be
			// among the results.
			var row = view.GetComponentInChildren<SearchList>().GetItem(0, view.Results.FindIndex(e => e.id == id));
			MainSceneTests.Tap(row.ScreenPixelRect.center);
			MainSceneTests.Steps(30);
		}

		// The word-prefix match takes the typed text as it is: a bracket or a dot is no pattern.
		[Fact]
		public void TheSearchFunctionMatchesTypedTextAsPlainText()
		{
			// "(neo" matches the word "(NEOWISE)", and "hal" matches "Halley", so matching ignores
			// case and starts at any word.
			Assert.True(Utils.SearchFunction("Comet C/2020 F3 (NEOWISE)", "(neo"));
			Assert.False(Utils.SearchFunction("Mars", "m.rs"));
			Assert.True(Utils.SearchFunction("Comet Halley", "hal"));
		}

		[Fact]
		public void TypingListsMatchesByCategoryAndPickingSelectsOrOpensTheStore()
		{
			var system = MainSceneTests.Run();
			var view = Search("saturn");
			// The body comes first and then its scene; results are sorted by category, and
			// categories 0, 1 and 4 are all present.
			Assert.Equal(new[] { "saturn", "Scene04" }, view.Results.Take(2).Select(e => e.id));
			var categories = view.Results.Select(e => e.category).ToList();
			Assert.Equal(categories.OrderBy(c => c), categories);
			Assert.Superset(new HashSet<int> { 0, 1, 4 }, categories.ToHashSet());
			Pick(view, "saturn");
			Assert.Equal("saturn", system.SelectedPlanet.name);
			foreach (var pick in new[] { "Phobos phobos", "hal halley", "cer ceres", "Vega star4" })
			{
				// Each string is the typed text, a space, then the id expected to become selected.
				var id = pick.Split(' ')[1];
				Pick(Search(pick.Split(' ')[0]), id);
				Assert.Equal(id, system.SelectedPlanet.name);
			}
			// Picking the ISS entry leaves star4 selected and opens the store panel instead.
			Pick(Search("ISS"), "sat25544");
			Assert.Equal("star4", system.SelectedPlanet.name);
			Assert.True(Panels.GetPanel(PanelType.Store).IsOpen());
		}

		[Fact]
		public void PickingABookmarkRestoresItsSelectionCameraAndDate()
		{
			var system = MainSceneTests.Run();
			var view = Search("apollo");
			// Exactly one result of category 4 matches "apollo", and it is the bookmark picked
			// next.
			Assert.Equal("The Moon as Apollo 11 sets off", view.Results.Single(e => e.category == 4).name);
			Pick(view, "bookmark002");
			Assert.Equal("moon", system.SelectedPlanet.name);
			Assert.False(States.isOrreryMode);
			// The bookmark sets orrery mode off, the time machine's Julian day to 2440423.5 and
			// the camera distance to 0.9555.
			Assert.Equal(2440423.5, TimeMachineManager.JD, 2);
			Assert.Equal(0.9555f, system.SolarCameraManager.Distance, 3);
			// A name that is no body of the system is a star, loaded into a star slot.
			Pick(Search("neighbouring"), "bookmark017");
			// The star goes into slot star1 and reports IsStar.
			Assert.Equal("star1", system.SelectedPlanet.name);
			Assert.True(system.SelectedPlanet.IsStar);
		}

		[Fact]
		public void ShowInteriorShowsTheLayersOfTheSelectedPlanetAndHidesThemAgain()
		{
			var system = MainSceneTests.Run();
			var earth = system.SelectedPlanet;
			system.ShowInterior(true);
			// 240 frames let the opening finish: the core hangs two levels under Earth's tilt
			// transform, the outer sector is scaled to zero and the surface is hidden.
			MainSceneTests.Steps(240);
			var core = GameObject.Find("Earth_Core");
			Assert.NotNull(core);
			Assert.Same(earth.TiltTransform, core.transform.parent.parent);
			Assert.Equal(Vector3.zero, GameObject.Find("Earth_Outer_Sector").transform.localScale);
			Assert.False(earth.SurfaceTransform.gameObject.activeInHierarchy);
			system.ShowInterior(false);
			MainSceneTests.Steps(20);
			float closing = GameObject.Find("Earth_Outer_Sector").transform.localScale.x;
			// Twenty frames into closing, the sector is only partly regrown, which shows that
			// closing animates rather than jumps.
			Assert.InRange(closing, 0.05f, 0.95f);
			MainSceneTests.Steps(100);
			// After 100 more frames the layers are destroyed and the surface is active again.
			Assert.Null(GameObject.Find("Earth_Core"));
			Assert.True(earth.SurfaceTransform.gameObject.activeInHierarchy);
		}

		[Fact]
		public void ASecondDisplayTakesTheCamerasOutputAndGivesItBack()
		{
			var system = MainSceneTests.Run();
			var main = system.SolarCameraManager.MainCamera.camera;
			// Mirroring is off before connecting; the finally block sets it back to true even if
			// an assertion fails.
			States.IsMirroring = false;
			try
			{
				Display.Connect(1920, 1080);
				Engine.Step();
				var texture = ExternalScreenManager.externalTexture;
				Assert.Equal(1920, texture.width);
				// The main camera now renders into the external texture, which matches the
				// connected display's 1920 width.
				Assert.Same(texture, main.targetTexture);
				var external = GameObject.Find("ExternalCamera").GetComponent<Camera>();
				// 1 << 27 is a mask holding layer 27 alone, and the single Sprite2D on that layer
				// shows the same texture.
				Assert.Equal(1 << 27, external.cullingMask);
				Assert.Same(texture, Object.FindObjectsOfType<Sprite2D>().Single(s => s.gameObject.layer == 27).material.mainTexture);
				Display.Disconnect();
				Engine.Step();
				// Disconnecting gives the main camera back its own output and destroys the
				// external camera and every Sprite2D.
				Assert.Null(main.targetTexture);
				Assert.Null(GameObject.Find("ExternalCamera"));
				Assert.Empty(Object.FindObjectsOfType<Sprite2D>());
			}
			finally
			{
				// Runs even when an assertion fails before the normal disconnect.
				Display.Disconnect();
				States.IsMirroring = true;
			}
		}

		// Side by side stereo on a square external screen: the device shows the whole left eye,
		// cropped top and bottom to its own 4:3.
		[Fact]
		public void StereoOnASecondDisplayShowsTheLeftEyeOnTheDevice()
		{
			MainSceneTests.Run();
			States.IsMirroring = false;
			try
			{
				Display.Connect(1080, 1080);
				States.displayMode = States.DisplayMode.StereoTV;
				MainSceneTests.Steps(2);
				var device = Object.FindObjectsOfType<Sprite2D>().Single(s => s.gameObject.layer == 28);
				// The device shows the left half of the texture in width, with 0.125 cut from both
				// the top and the bottom (0.125 + 0.75 + 0.125 = 1).
				Assert.Equal(new[] { 0f, 0.5f, 0.125f, 0.75f }, new[] { device.uv_left, device.uv_width, device.uv_top, device.uv_height });
			}
			finally
			{
				// The plain mode is restored before the display goes, and mirroring last.
				States.displayMode = States.DisplayMode.Plain;
				Display.Disconnect();
				States.IsMirroring = true;
			}
		}
	}
}
