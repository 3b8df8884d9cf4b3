/*
 * Tests the info panel by stepping the engine one frame at a time. Open builds a panel manager and
 * info provider by hand and opens the info panel on a scene object. InfoOf instead runs the full
 * main scene from MainSceneTests and taps the label's info button, as a user would. Tap, Back and
 * Shown send a touch, press the escape key and read a sprite's texture. The gallery tests wait on
 * RemoteFileLoader and check files under the persistent data path, so Open first lets earlier
 * fetches finish and then empties the gallery folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Evrerel.Interface;
using Evrerel.Network;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class InfoTests
	{
		// The main level's panel manager and info provider, the info panel open on a scene object
		// whose gallery is Mars; the content server holds the pictures, the device none.
		static InfoView Open(float dpi = 0)
		{
			// Pictures the test before still fetches land before the device's folder is emptied.
			MainSceneTests.StepUntil(() => !RemoteFileLoader.Instance.IsLoadingAnyFile("gallery"));
			// Engine, mouse registrations and screen size are static and shared between tests, so
			// each is reset here; a dpi of 0 shows the thumbnail grid, while 132 shows the strip
			// instead.
			Engine.Reset();
			MouseManager.UnregisterAll();
			Screen.width = 1024;
			Screen.height = 768;
			Screen.dpi = dpi;
			Start.Prefabs.Register();
			var local = Path.Combine(Application.persistentDataPath, "Gallery");
			// With the whole folder gone, every picture must be downloaded again, so the later
			// File.Exists checks prove that a download wrote the file.
			if (Directory.Exists(local))
				Directory.Delete(local, true);
			var info = new GameObject("SolarWalkUI").AddComponent<InfoProvider>();
			var scene = new GameObject("Scene").AddComponent<SceneInfoObject>();
			scene.sceneName = "Scene01";
			scene.objectName = "mars";
			info.InfoObject = scene;
			var panels = new GameObject("PanelManager").AddComponent<PanelManager>();
			panels.AddPanelPath(PanelType.Info, "InfoView");
			panels.Open(PanelType.Info);
			// One step lets the panel manager create the view, so GameObject.Find can locate it by
			// name.
			Engine.Step();
			return GameObject.Find("InfoView").GetComponent<InfoView>();
		}

		static void Tap(Control c)
		{
			// Each phase is followed by an engine step and then MouseManager.Update, so the
			// control sees a touch begin and end at its centre; clearing the touches afterwards
			// leaves no finger down for the next step.
			var p = c.ScreenPixelRect.center;
			foreach (var phase in new[] { TouchPhase.Began, TouchPhase.Ended })
			{
				Input.SetTouches(new[] { new Touch { fingerId = 0, position = p, phase = phase } });
				Engine.Step();
				MouseManager.Update();
			}
			Input.SetTouches(new Touch[0]);
		}

		static Texture Shown(Transform t)
		{
			return t.GetComponent<Evrerel.Interface.Sprite>().material.mainTexture;
		}

		[Fact]
		public void ThumbnailsListThePicturesFetchMissingOnesAndATapOpensTheFullScreenGallery()
		{
			var view = Open();
			var grid = view.GetChild<GalleryVList>("GalleryGrid");
			var row = grid.GetItem(0, 0).transform;
			// The child names give the order of the first row: the thumbnails of the first three
			// pictures.
			Assert.Equal(new[] { "thumb0", "thumb1", "thumb2" }, new[] { row.GetChild(0).name, row.GetChild(1).name, row.GetChild(2).name });

			// The missing thumbnails come from the server and take the placeholder's place.
			MainSceneTests.StepUntil(() => Shown(row.Find("thumb2")).width == 128);
			// Passing true gives the thumbnail path; the full picture's path (false) exists only
			// after the big gallery shows it, where it is 1024 wide against the thumbnail's 128.
			Assert.True(File.Exists(InfoProvider.imagePath("mars_valles", true)));

			// After button1 is tapped, the full-screen gallery's item at index 1 is the one whose
			// full-size picture gets loaded and written.
			Tap(view.GetChild<Button>("button1"));
			var big = view.GetChild<BigGalleryList>("BigGalleryList");
			Assert.True(big.gameObject.activeInHierarchy);
			Assert.False(grid.gameObject.activeSelf);
			var page = big.GetItem(0, 1).transform.Find("itemImage");
			MainSceneTests.StepUntil(() => Shown(page).width == 1024);
			Assert.True(File.Exists(InfoProvider.imagePath("mars_valles", false)));

			// A tap anywhere on the full-screen gallery hides it and brings the grid back.
			Tap(big);
			Assert.False(big.gameObject.activeInHierarchy);
			Assert.True(grid.gameObject.activeSelf);
		}

		static void Back()
		{
			// HardwareInputManager.Update runs while the key is down and one step follows; the key
			// is then released with a further step, so the press counts only once.
			Input.SetKey(KeyCode.Escape, true);
			HardwareInputManager.Update();
			Engine.Step();
			Input.SetKey(KeyCode.Escape, false);
			Engine.Step();
		}

		[Fact]
		public void BackLeavesTheFullScreenGalleryThenClosesAndReopeningShowsTheNewObject()
		{
			var view = Open();
			// PanelDidClosed is hooked only once the view is open, so the handler records the
			// close caused by the second Back alone.
			MainSceneTests.StepUntil(() => view.IsOpen());
			Panel closed = null;
			GameObject.Find("PanelManager").GetComponent<PanelManager>().PanelDidClosed += (s, p) => closed = p;
			var big = view.GetChild<BigGalleryList>("BigGalleryList");
			Tap(view.GetChild<Button>("button2"));
			// The first Back leaves only the full-screen gallery and the panel stays open; the
			// second one closes the panel.
			Back();
			Assert.False(big.gameObject.activeInHierarchy);
			Assert.True(view.IsOpen());
			Back();
			MainSceneTests.StepUntil(() => closed == view);

			// The moon's gallery replaces the pictures of Mars.
			var scene = GameObject.Find("Scene").GetComponent<SceneInfoObject>();
			// The same scene object is reused under a new name, and reassigning InfoObject before
			// reopening makes the view rebuild its gallery: the moon's two pictures leave two
			// children in the row and no button2.
			scene.objectName = "moon";
			InfoProvider.Instance.InfoObject = scene;
			GameObject.Find("PanelManager").GetComponent<PanelManager>().Open(PanelType.Info);
			Engine.Step();
			var row = view.GetChild<GalleryVList>("GalleryGrid").GetItem(0, 0).transform;
			Assert.Equal(2, row.childCount);
			Assert.Null(view.GetChild<Button>("button2", false));
		}

		[Fact]
		public void APictureTheServerLacksKeepsThePlaceholderAndAnObjectWithoutGalleryListsNothing()
		{
			var server = TuneStore.ServerURL;
			// The server URL points to a file URI of a fresh temporary folder that is never
			// created, so every fetch fails; the finally block restores the static URL for later
			// tests.
			TuneStore.ServerURL = new Uri(Path.Combine(Path.GetTempPath(), "infotests-" + Guid.NewGuid().ToString("N"))).AbsoluteUri;
			try
			{
				var view = Open();
				var row = view.GetChild<GalleryVList>("GalleryGrid").GetItem(0, 0).transform;
				MainSceneTests.StepUntil(() => !RemoteFileLoader.Instance.IsLoadingAnyFile("gallery"));
				// Ten more frames after the loader goes idle give any late texture swap time to
				// happen before the placeholder is checked.
				Engine.Run(10);
				Assert.StartsWith("dummy", Shown(row.Find("thumb2")).name);
				Assert.False(File.Exists(InfoProvider.imagePath("mars_gale", true)));
			}
			finally
			{
				TuneStore.ServerURL = server;
			}

			// Clearing the info object leaves no gallery entries to list.
			InfoProvider.Instance.InfoObject = null;
			Assert.Empty(InfoProvider.Instance.galleryDescription);
		}

		[Fact]
		public void OnATabletTheThumbnailsAreAStrip()
		{
			var view = Open(132);
			var strip = view.GetChild<GalleryHList>("GalleryStrip");
			Assert.False(view.GetChild<GalleryVList>("GalleryGrid").gameObject.activeSelf);
			// In the strip, each item holds one thumbnail, so item 2 carries button2; tapping it
			// still fills the full-screen gallery, whose item 2 exists.
			Assert.Equal("button2", strip.GetItem(0, 2).transform.Find("thumb").GetChild(0).name);
			Tap(view.GetChild<Button>("button2"));
			Assert.NotNull(view.GetChild<BigGalleryList>("BigGalleryList").GetItem(0, 2));
			// The dpi is static, so it is put back for tests that expect the grid.
			Screen.dpi = 0;
		}

		// The body's info panel, opened from its label's info button as a user does.
		static InfoView InfoOf(SolarSystem system, Planet body)
		{
			// Selecting starts the camera's flight to the body; 150 frames let it land so the
			// label and its info button belong to the body.
			system.SetSelectedPlanet(body, false, false);
			MainSceneTests.Steps(150);
			MainSceneTests.Tap(GameObject.Find("SolarWalkUI/BottomDynamicButton/InfoButton").GetComponent<Control>().ScreenPixelRect.center);
			MainSceneTests.StepUntil(() => GameObject.Find("SolarWalkUI/InfoView") != null && GameObject.Find("SolarWalkUI/InfoView").GetComponent<InfoView>().IsOpen());
			return GameObject.Find("SolarWalkUI/InfoView").GetComponent<InfoView>();
		}

		static void CloseInfo(InfoView view)
		{
			view.Close();
			// 180 frames let the close finish before the next InfoOf selects another body.
			MainSceneTests.Steps(180);
		}

		[Fact]
		public void TheInteriorButtonOpensAndClosesTheCutAwayOfABodyWithAnInteriorModel()
		{
			var system = MainSceneTests.Run();
			var view = InfoOf(system, system.earth);
			var button = view.GetChild<Button>("InteriorButton");
			// The first tap shows the cut-away object Earth_Core and hides the surface; the second
			// tap removes it again.
			MainSceneTests.Tap(button.ScreenPixelRect.center);
			MainSceneTests.Steps(240);
			Assert.NotNull(GameObject.Find("Earth_Core"));
			Assert.False(system.earth.SurfaceTransform.gameObject.activeInHierarchy);
			MainSceneTests.Tap(button.ScreenPixelRect.center);
			MainSceneTests.Steps(120);
			Assert.Null(GameObject.Find("Earth_Core"));
			CloseInfo(view);

			view = InfoOf(system, system.mars.Children.First(c => c.name == "phobos"));
			// Phobos has no interior model, so the panel hides the button.
			Assert.False(view.GetChild<Button>("InteriorButton").gameObject.activeSelf);
		}

		[Fact]
		public void TheInfoPanelListsTheFiguresOfTheBodyOrOfItsGroup()
		{
			var system = MainSceneTests.Run();
			var view = InfoOf(system, system.earth);
			var facts = view.GetChild<SpriteText>("Facts");
			// The figures follow a fixed layout: thousands separators, powers of ten written with
			// ^, and the distance in millions of km.
			Assert.Equal("Radius: 6,371 km\nMass: 5.97 × 10^24 kg\nRotation period: 23 h 56 min\nOrbital period: 365.26 days\nDistance from parent: 149.6 million km", facts.Text);
			CloseInfo(view);
			// The facts variable still belongs to the first view, so these checks rely on the same
			// InfoView object being reopened for each body.
			InfoOf(system, system.moon);
			Assert.Contains("Distance from parent: 384,400 km", facts.Text);
			CloseInfo(view);
			InfoOf(system, system.AllPlanets.Find(p => p.name == "sat25544"));
			// An artificial satellite lists mass, orbital period and altitude, with no radius,
			// rotation or distance from parent.
			Assert.Equal("Mass: about 420,000 kg\nOrbital period: 92.9 min\nAltitude: 417 km", facts.Text);
		}

		static string[] Rows(AtlasList list)
		{
			var rows = new System.Collections.Generic.List<string>();
			// Items are read from index 0 until GetItem returns null, and each one is taken to be
			// a SpriteText row.
			for (int i = 0; list.GetItem(0, i) != null; i++)
				rows.Add(((SpriteText)list.GetItem(0, i)).Text);
			return rows.ToArray();
		}

		[Fact]
		public void TheAtlasListsCategoriesPlacesAndSearchAndATapTurnsTheBodyToThePlace()
		{
			var system = MainSceneTests.Run();
			// InfoAppear opens the info panel directly, without the label's button.
			system.InfoAppear(true);
			MainSceneTests.StepUntil(() => GameObject.Find("InfoView") != null && GameObject.Find("InfoView").GetComponent<InfoView>().IsOpen());
			var view = GameObject.Find("InfoView").GetComponent<InfoView>();
			MainSceneTests.Tap(view.GetChild<Button>("AtlasButton").ScreenPixelRect.center);
			var list = view.GetChild<AtlasList>("AtlasList");
			Assert.True(system.SelectedPlanet.IsAtlasOnTarget);
			Assert.Equal(new[] { "Places", "Mountains", "Seas" }, Rows(list));

			// Item 1 of the top level is Mountains; clicking it lists that category's places.
			list.OnItemClick(0, 1);
			Assert.Equal(new[] { "Mount Everest", "Kilimanjaro" }, Rows(list));
			var surface = system.SelectedPlanet.SurfaceTransform;
			// The surface is first left still for 150 frames, so the rotation measured afterwards
			// comes from the click on Kilimanjaro (item 1), over 130 frames.
			MainSceneTests.Steps(150);
			var before = surface.localRotation;
			list.OnItemClick(0, 1);
			MainSceneTests.Steps(130);
			Assert.True(Quaternion.Angle(before, surface.localRotation) > 10);

			// Typing searches word beginnings; back returns from a category, then closes.
			list.Search("sea");
			Assert.Equal(new[] { "Caspian Sea", "Mediterranean Sea" }, Rows(list));
			// "ea" begins no word, only sits inside "Sea", so nothing matches.
			list.Search("ea");
			Assert.Empty(Rows(list));
			// Clearing the search brings the categories back, so item 2 opens Seas; list.Back then
			// returns true and shows the 3 categories, and the escape key closes the atlas.
			list.Search("");
			list.OnItemClick(0, 2);
			Assert.True(list.Back());
			Assert.Equal(3, Rows(list).Length);
			Back();
			MainSceneTests.Steps(30);
			Assert.False(system.SelectedPlanet.IsAtlasOnTarget);
		}

		// Text typed while the selection has no atlas finds nothing.
		[Fact]
		public void TheAtlasSearchFindsNothingWhileTheSelectionHasNoAtlas()
		{
			var system = MainSceneTests.Run();
			system.SetSelectedPlanet(system.jupiter, false, false);
			MainSceneTests.Steps(10);
			// A new provider with Jupiter selected has no places to search, so section 0 stays
			// empty.
			var provider = new AtlasProvider();
			provider.UpdateSearchResults("mons");
			Assert.Equal(0, provider.GetItemsCount(0));
		}
	}
}
