/*
 * Exercises the in-app store from content download up to its screens. RemoteFileLoader fetches
 * into temporary folders, ThreadedExtractor unpacks zips, DownloadFile refreshes a dated local
 * copy, and StoreView and NagScreen panels are built under a PanelManager to check tabs, prices,
 * descriptions and purchase buttons. FreshStore drops the StoreProvider singleton through
 * reflection, wipes PlayerPrefs and deletes the storage folder, so tests using it start with
 * nothing bought or installed. Panels calls FreshStore after resetting the engine and registering
 * the store prefabs. Work completes only as frames are stepped, with Engine.Run or the
 * MainSceneTests helpers that poll a condition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Network;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class StoreTests
	{
		static string TempDir()
		{
			// The GUID in "N" format is 32 hex digits without dashes, so each call gets its own
			// new folder under the system temp path.
			var dir = Path.Combine(Path.GetTempPath(), "storetests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// Fetches url to path through the loader as a store entry does; returns the last progress.
		static long Fetch(string url, string path, List<RemoteFile.LoadStatus> results)
		{
			// Stays -1 if no progress callback ever fires.
			long progress = -1;
			// The handler is attached only around CreateRemoteFile, so it registers the file this
			// call adds and no later one.
			RemoteFileLoader.RemoteFileAdded += Register;
			RemoteFileLoader.Instance.CreateRemoteFile(url, path);
			RemoteFileLoader.RemoteFileAdded -= Register;
			RemoteFileLoader.Instance.StartFileProcessing(path, "Item");
			// Waits for the first status only; progress then holds the last byte count reported.
			MainSceneTests.StepUntil(() => results.Count > 0);
			return progress;

			void Register(string local)
			{
				// The local function captures progress and results, so the delegates write into
				// this call's variables under the same "Item" group that processing uses.
				RemoteFileLoader.Instance.RegisterDelegates("Item", local, (bytes, p) => progress = bytes, (status, p) => results.Add(status));
			}
		}

		[Fact]
		public void ContentDownloadsFromTheLocalServerFolderResumesAndUnzips()
		{
			Engine.Reset();
			var storage = TempDir();
			// Follows the inappID/platform/version/file layout of the content folder; new
			// Uri(zip).LocalPath needs the storage URL to be a file URI.
			var zip = TuneStore.StorageURL + "/HDmars/" + Device.PlatformName + "/1/Mars.zip";
			var bytes = File.ReadAllBytes(new Uri(zip).LocalPath);
			var local = Path.Combine(storage, "Mars.zip");
			// Only the first 100 bytes are on disk, so the loader has to resume; the last progress
			// must still equal the full length and the file must match byte for byte.
			File.WriteAllBytes(local, bytes.Take(100).ToArray());

			var results = new List<RemoteFile.LoadStatus>();
			long progress = Fetch(zip, local, results);
			Assert.Equal(RemoteFile.LoadStatus.Complete, results.Single());
			Assert.Equal(bytes.Length, progress);
			Assert.Equal(bytes, File.ReadAllBytes(local));

			bool extracted = false;
			// The completion callback only sets a flag, which is polled frame by frame.
			ThreadedExtractor.Extract(local, Path.Combine(storage, "HDmars"), ThreadedExtractor.ExtractMode.FolderMode, () => extracted = true);
			MainSceneTests.StepUntil(() => extracted);
			Assert.True(File.Exists(Path.Combine(storage, "HDmars", "Mars", "MainTex_0_0.zlib")));
		}

		[Fact]
		public void MissingContentInterruptsAndABadZipNeverReportsExtracted()
		{
			Engine.Reset();
			var dir = TempDir();
			var results = new List<RemoteFile.LoadStatus>();
			// A URL to a file that does not exist yields exactly one Interrupted status, and
			// nothing is left loading in the "Item" group.
			Fetch(new Uri(Path.Combine(dir, "absent.zip")).AbsoluteUri, Path.Combine(dir, "local.zip"), results);
			Assert.Equal(RemoteFile.LoadStatus.Interrupted, results.Single());
			Assert.False(RemoteFileLoader.Instance.IsLoadingAnyFile("Item"));

			File.WriteAllText(Path.Combine(dir, "bad.zip"), "not a zip");
			bool extracted = false;
			ThreadedExtractor.Extract(Path.Combine(dir, "bad.zip"), Path.Combine(dir, "out"), ThreadedExtractor.ExtractMode.FolderMode, () => extracted = true);
			// Thirty frames pass and a text file named .zip must never report extraction.
			Engine.Run(30);
			Assert.False(extracted);
		}

		[Fact]
		public void CopyFromStreamingAssetsKeepsABinaryFileByteForByte()
		{
			var copy = Path.Combine(TempDir(), "Stars.dat");
			StoreUtils.CopyFileFromStreamingAssets("Stars.dat", copy);
			// Compares every byte, so any text conversion during the copy would fail the test.
			Assert.Equal(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "Stars.dat")), File.ReadAllBytes(copy));
		}

		[Fact]
		public void StorePrefsRefreshOnlyWhenTheServerCopyIsNewer()
		{
			Engine.Reset();
			var dir = TempDir();
			var remote = Path.Combine(dir, "store_prefs.json");
			var local = Path.Combine(dir, "store_prefs.json_t");
			File.WriteAllText(remote, "{\"Tabs\":[]}");
			var statuses = new List<DownloadFile.DownloadStatus>();
			Action<DownloadFile.DownloadStatus> done = statuses.Add;

			// The first download reports Success; repeating it against the unchanged server file
			// gives NotModified; an absent URL gives Error.
			DownloadFile.LoadWithDate(new Uri(remote), local, done, false);
			MainSceneTests.StepUntil(() => statuses.Count == 1);
			DownloadFile.LoadWithDate(new Uri(remote), local, done, false);
			MainSceneTests.StepUntil(() => statuses.Count == 2);
			DownloadFile.LoadWithDate(new Uri(Path.Combine(dir, "absent.json")), local, done, false);
			MainSceneTests.StepUntil(() => statuses.Count == 3);

			Assert.Equal(new[] { DownloadFile.DownloadStatus.Success, DownloadFile.DownloadStatus.NotModified, DownloadFile.DownloadStatus.Error }, statuses);
			// The failed third call leaves the copy from the first download in place.
			Assert.Equal("{\"Tabs\":[]}", File.ReadAllText(local));
		}

		/// <summary>
		/// Six named ids, Movie01 to Movie08 from Range(1, 8), and Scene00 to Scene05 from Range(0,
		/// 6): 20 ids in all.
		/// </summary>
		static readonly string[] Gated = new[] { "FullVersion", "Satellites", "HDearth", "HDmars", "HDmoon", "HDvenus" }
			.Concat(Enumerable.Range(1, 8).Select(n => "Movie0" + n)).Concat(Enumerable.Range(0, 6).Select(n => "Scene0" + n)).ToArray();

		// The store as on a first start: nothing remembered as bought, no content on disk.
		static StoreProvider FreshStore()
		{
			// The private static field is read directly; an existing instance is cleared, and the
			// field is set to null so the Instance read at the end builds a new one.
			var field = typeof(StoreProvider).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
			((StoreProvider)field.GetValue(null))?.Clear();
			field.SetValue(null, null);
			// Purchases and extraction flags kept in PlayerPrefs are erased before the new
			// instance can read them.
			PlayerPrefs.DeleteAll();
			if (Directory.Exists(StoreEntry.StorageDir()))
				Directory.Delete(StoreEntry.StorageDir(), true);
			return StoreProvider.Instance;
		}

		// The panel manager, under a full-screen control as SolarWalkUI holds it, with the store's panels.
		static PanelManager Panels()
		{
			Engine.Reset();
			MouseManager.UnregisterAll();
			// A fixed 1024×768 screen keeps panel layout and positions the same in every run.
			Screen.width = 1024;
			Screen.height = 768;
			Start.Prefabs.RegisterStore();
			FreshStore();
			var ui = new GameObject("SolarWalkUI").AddComponent<Control>();
			ui.Anchor = new[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
			var panels = new GameObject("PanelManager").AddComponent<PanelManager>();
			// The panels hang under a full-screen control anchored to both sides on both axes.
			panels.parentObject = ui.gameObject;
			panels.AddPanelPath(PanelType.Store, "Store/StoreView");
			panels.AddPanelPath(PanelType.NagScreen, "NagScreen/NagScreen");
			return panels;
		}

		static StoreView OpenStore()
		{
			var panels = Panels();
			panels.Open(PanelType.Store);
			// Thirty frames let the opening finish before the panel is read.
			Engine.Run(30);
			return (StoreView)panels.GetPanel(PanelType.Store);
		}

		static StoreActionButton ButtonOf(Control view)
		{
			return view.GetChild<StoreActionButton>("ActionButton");
		}

		static void Click(Button b)
		{
			// Calls the click delegate directly, with no touch or hit test involved.
			b.OnButtonClick(b);
		}

		[Fact]
		public void StoreOpensWithTabsItemsPricesAndAnItemSlidesInAndBack()
		{
			var store = OpenStore();
			var tabs = store.GetComponentInChildren<StoreTabbedView>().GetChild<Control>("TabBar").GetComponentsInChildren<SpriteText>();
			Assert.Equal(new[] { "Featured", "Movies", "Scenes" }, tabs.Select(t => t.Text));
			var page = store.GetComponentInChildren<StorePageWithBanner>();
			var banner = page.GetItem(0, 0);
			Assert.Equal("All movies", banner.GetChild<SpriteText>("Title").Text);
			// The banner shows a crossed-out base price, and the next item's action button shows
			// the billing price.
			Assert.True(banner.GetChild<CrossedText>("BasePrice").gameObject.activeSelf);
			Assert.Equal(GooglePlayBilling.Price, ButtonOf(page.GetItem(0, 1)).Text);
			Assert.Equal("Satellites", page.GetItem(0, 1).GetChild<SpriteText>("Title").Text);

			Click(tabs[2].GetComponentInParent<Button>());
			Assert.Equal(2, page.TabIndex);
			Assert.Equal("Apollo 11", page.GetItem(0, 0).GetChild<SpriteText>("Title").Text);

			// Opening an item switches back to tab 0 and hides the page behind the description;
			// Back shows the page again and hides the description.
			store.OpenItem("HDmars", false);
			Engine.Run(20);
			var description = store.GetChild<StoreDescriptionViewBase>("DescriptionView");
			Assert.Equal(0, page.TabIndex);
			Assert.Equal("Mars in high resolution.", description.GetChild<SpriteText>("Description").Text);
			Assert.False(page.gameObject.activeInHierarchy);
			Click(store.GetChild<NavigationBar>("DescriptionBar").BackButton);
			Engine.Run(20);
			Assert.True(page.gameObject.activeInHierarchy);
			Assert.False(description.gameObject.activeSelf);
		}

		static string IconOf(Control cell)
		{
			return cell.GetChild<CroppedSprite>("Icon").GetChild<Evrerel.Interface.Sprite>("Sprite").material.mainTexture.name;
		}

		// HDmars bought before, its content on the device.
		[Fact]
		public void CellsShowTheirPicturesAndAnInstalledItemIsRemovedFromItsDescription()
		{
			var store = OpenStore();
			var page = store.GetComponentInChildren<StorePageWithBanner>();
			// The banner texture's name ends in the Moviespack entry's bannerIndex.
			Assert.Equal("Textures/Store/Moviespack_banner" + StoreProvider.Instance.GetStoreEntryByInAppID("Moviespack").bannerIndex, IconOf(page.GetItem(0, 0)));
			Assert.Equal("Textures/Store/Satellites", IconOf(page.GetItem(0, 1)));

			var content = Path.Combine(StoreEntry.StorageDir(), "HDmars");
			// Sets up an installed item by hand: a content folder holding a 16-byte file, the
			// "HDmars_extracted" flag and a granted purchase.
			Directory.CreateDirectory(content);
			File.WriteAllBytes(Path.Combine(content, "surface.bin"), new byte[16]);
			PlayerPrefs.SetInt("HDmars_extracted", 1);
			GooglePlayBilling.GrantPurchase("slw.hdmars");
			store.OpenItem("HDmars", false);
			Engine.Run(30);
			var description = store.GetChild<Control>("DescriptionView");
			var remove = description.GetChild<Button>("RemoveButton");
			Assert.Equal("Open", ButtonOf(description).Text);
			Assert.True(remove.gameObject.activeInHierarchy);
			Click(remove);
			Engine.Run(30);
			// Remove deletes the content folder, and the button goes back from Open to Install.
			Assert.False(Directory.Exists(content));
			Assert.Equal("Install", ButtonOf(description).Text);
			Assert.False(remove.gameObject.activeSelf);
		}

		[Fact]
		public void RestoreBringsNothingBackAndEveryGatedItemStaysLocked()
		{
			var store = OpenStore();
			Click(store.GetChild<NavigationBar>("StoreBar").RestoreButton);
			Engine.Run(5);
			// Every one of the 20 gated ids stays neither bought nor installed; the id is passed
			// as the message to name the one that fails.
			Assert.All(Gated, id => Assert.False(StoreProvider.Instance.ItemBought(id), id));
			Assert.All(Gated, id => Assert.False(StoreProvider.Instance.ItemInstalled(id), id));
		}

		// The content server's folder holds <inappID>/<platform>/<version>/<file>, each file of the
		// size the catalogue gives. Opened, HD Mars is selected and its surface shows when the camera
		// comes close.
		[Fact]
		public void AGrantedPurchaseDownloadsUnzipsOpensAndShowsTheHdSurface()
		{
			// The store is reset before the main scene starts, so the scene sees nothing bought.
			FreshStore();
			var system = MainSceneTests.Run();
			MainSceneTests.Tap(GameObject.Find("StoreButton").GetComponent<Button>().ScreenPixelRect.center);
			MainSceneTests.Steps(30);
			var store = UnityEngine.Object.FindObjectOfType<StoreView>();
			var se = StoreProvider.Instance.GetStoreEntryByInAppID("HDmars");
			store.OpenItem("HDmars", true);
			var button = ButtonOf(store.GetChild<Control>("DescriptionView"));

			GooglePlayBilling.GrantPurchase("slw.hdmars");
			// Checked at once, with no frame stepped: granting the purchase sets the Download
			// state on its own.
			Assert.Equal(StoreActionButtonState.Download, se.ButtonState);
			MainSceneTests.StepUntil(() => se.State == StoreItemState.Installed);
			Assert.True(File.Exists(Path.Combine(StoreEntry.StorageDir(), "HDmars", "Mars", "MainTex_0_0.zlib")));
			Engine.Run(30);
			Assert.Equal("Open", button.Text);
			Click(button);
			MainSceneTests.Steps(150);
			Assert.Equal("mars", system.SelectedPlanet.name);
			// Wheel input brings the camera close enough for the high-resolution surface to
			// replace the normal one.
			MainSceneTests.Wheel(3f, 60);
			MainSceneTests.Steps(60);
			Assert.True(system.mars.HiSurfActive);
			Assert.True(system.mars.TiltTransform.GetComponentInChildren<HiSurface>().IsReady);
			Assert.False(system.mars.SurfaceTransform.gameObject.activeSelf);
		}

		[Fact]
		public void NagScreenListsFeaturesShowsPricesAndItsButtonsStartThePurchase()
		{
			var panels = Panels();
			panels.Open(PanelType.NagScreen);
			var nag = (NagScreen)panels.GetPanel(PanelType.NagScreen);
			var full = StoreProvider.Instance.GetStoreEntryByInAppID("FullVersion");
			// Loads the FullVersion and Moviespack entries; laying out after the frames gives both
			// button titles the billing price.
			nag.LoadData(full, StoreProvider.Instance.GetStoreEntryByInAppID("Moviespack"));
			Engine.Run(30);
			nag.Layout(null);
			var buttons = nag.GetChild<NagListItemWithButtons>("NagListItemWithButtons");
			Assert.Equal(GooglePlayBilling.Price, buttons.Button1Title);
			Assert.Equal(GooglePlayBilling.Price, buttons.Button2Title);
			var list = nag.GetChild<NagList>("NagList");
			Assert.Equal("All planets and moons", ((NagListItemWithCheckmarks)list.GetItem(0, 0)).Title.Text);

			var purchases = new List<string>();
			Billing.BillingPurchaseResult onPurchase = (id, result) => purchases.Add(id + " " + result);
			Billing.Instance.onPurchaseResult += onPurchase;
			Click(buttons.Button1);
			// The result is already recorded once the handler is removed, so it arrives during the
			// click itself: slw.full reports BillingUnavailable and FullVersion stays unbought.
			Billing.Instance.onPurchaseResult -= onPurchase;
			Assert.Equal(new[] { "slw.full BillingUnavailable" }, purchases);
			Assert.False(StoreProvider.Instance.ItemBought("FullVersion"));
		}

		// The line is tilted to rise 1.2 character sizes over the text's width and lengthened to
		// reach both ends.
		[Fact]
		public void CrossedTextLineSpansTheTextCornerToCorner()
		{
			Engine.Reset();
			var crossed = new GameObject("Price", typeof(CrossedText));
			new GameObject("Text", typeof(SpriteText)).transform.parent = crossed.transform;
			new GameObject("Line", typeof(Evrerel.Interface.Sprite)).transform.parent = crossed.transform;
			var c = crossed.GetComponent<CrossedText>();
			// Awake is called by hand because the children are added after the component exists.
			c.Awake();
			c.Text = "$1.99";
			var text = crossed.transform.Find("Text").GetComponent<SpriteText>();
			float w = text.GetTextWidth("$1.99"), h = text.BaseCharacterSize * 1.2f;
			Assert.Equal(w, c.DesignSize.x, 3);
			// The line is the diagonal of a w by h box; for example, w = 40 and h = 30 give a
			// length of 50 and a slope of 0.75.
			Assert.Equal(Mathf.Sqrt(w * w + h * h), crossed.transform.Find("Line").GetComponent<Control>().DesignSize.x, 3);
			var along = crossed.transform.Find("Line").localRotation * Vector3.right;
			Assert.Equal(h / w, along.y / along.x, 3);
		}

		[Fact]
		public void TheMainSceneOpensTheStoreFromItsButtonAndAtALockedHdSurface()
		{
			FreshStore();
			MainSceneTests.Run();
			MainSceneTests.Tap(GameObject.Find("StoreButton").GetComponent<Button>().ScreenPixelRect.center);
			MainSceneTests.Steps(30);
			var store = UnityEngine.Object.FindObjectOfType<StoreView>();
			Assert.True(store.IsOpen());
			// The main scene's store shows three tab buttons, and Back hides the whole panel.
			Assert.Equal(3, store.GetComponentInChildren<StoreTabbedView>().GetChild<Control>("TabBar").GetComponentsInChildren<Button>().Length);
			Click(store.GetChild<NavigationBar>("StoreBar").BackButton);
			MainSceneTests.Steps(30);
			Assert.False(store.gameObject.activeSelf);

			// The HD surface button opens the store straight at the Earth in HD description, with
			// its price on the action button.
			SolarWalkUI.Instance.OnBuyHiSurfaceClick();
			MainSceneTests.Steps(30);
			Assert.True(store.IsOpen());
			Assert.Equal("Earth in HD", store.GetChild<NavigationBar>("DescriptionBar").Title.Text);
			Assert.Equal(GooglePlayBilling.Price, ButtonOf(store.GetChild<Control>("DescriptionView")).Text);
		}
	}
}
