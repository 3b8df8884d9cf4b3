using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The info panel of the selected object; SolarWalkUI resumes time when it closes. Its bar shows
	/// the object's title, "Facts" under it the object's figures; below are the thumbnails of the
	/// object's pictures ("GalleryStrip" on tablets, "GalleryGrid" on phones), and "BigGalleryList"
	/// shows them full-screen over everything. Back (the bar's button or the back key) leaves the
	/// full-screen gallery first, then closes. For a body with an atlas, the bar's "AtlasButton" shows
	/// "AtlasList" in place of the thumbnails and the places' labels on the body; for a body with an
	/// interior model, its "InteriorButton" opens and closes the cut-away (closing the panel closes
	/// it too).
	/// </summary>
	public class InfoView : Panel
	{
		NavigationBar _bar;
		GalleryHList _strip;
		GalleryVList _grid;
		BigGalleryList _big;
		AtlasList _atlas;
		bool _shown;
		bool _interior;
		SpriteText _facts;
		static Dictionary<string, object> _factKeys;

		public override void Awake()
		{
			base.Awake();
			_bar = GetChild<NavigationBar>("InfoBar");
			_bar.ForceInit();
			_bar.BackButton.OnButtonClick = delegate(Button b) { OnBack(); };
			_strip = GetChild<GalleryHList>("GalleryStrip");
			_grid = GetChild<GalleryVList>("GalleryGrid");
			_big = GetChild<BigGalleryList>("BigGalleryList");
			_atlas = GetChild<AtlasList>("AtlasList");
			_bar.GetChild<Button>("AtlasButton").OnButtonClick = delegate(Button b) { ShowAtlas(!_atlas.gameObject.activeSelf); };
			_facts = GetChild<SpriteText>("Facts");
			_bar.GetChild<Button>("InteriorButton").OnButtonClick = delegate(Button b) { SolarSystem.Instance.ShowInterior(_interior = !_interior); };
		}

		public override void WillOpen()
		{
			var provider = InfoProvider.Instance;
			_strip.infoProvider = _grid.infoProvider = _big.infoProvider = provider;
			_bar.Title.Text = provider.InfoObject != null ? provider.InfoObject.Title : "";
			_facts.Text = provider.InfoObject != null ? Facts(provider.InfoObject) : "";
			(Device.IsTablet ? (ListControl)_grid : _strip).SetActive(false);
			_atlas.SetActive(false);
			_bar.GetChild<Button>("AtlasButton").SetActive(provider.InfoObject != null && provider.InfoObject.AtlasAvailability);
			var body = provider.InfoObject as Planet;
			_bar.GetChild<Button>("InteriorButton").SetActive(body != null && Resources.Load("PlanetSection/" + body.name + "/dissection") != null);
			_interior = false;
			HideBigGallery();
			// The lists keep the pictures of the object shown before until they are rebuilt.
			if (_shown)
			{
				Thumbs.ResetContent();
				_big.ResetContent();
			}
			_shown = true;
			base.WillOpen();
			Layout(null);
		}

		public override void DidOpen()
		{
			base.DidOpen();
			HardwareInputManager.BackPressed += OnBack;
		}

		public override void WillClose()
		{
			if (_atlas.gameObject.activeSelf)
				ShowAtlas(false);
			base.WillClose();
		}

		public override void DidClose()
		{
			HardwareInputManager.BackPressed -= OnBack;
			base.DidClose();
		}

		// A level load destroys the panel even while it is open.
		public override void OnDestroy()
		{
			HardwareInputManager.BackPressed -= OnBack;
			base.OnDestroy();
		}

		/// <summary>
		/// A row for each key of the first of the object's facts identifiers that has a key list
		/// (StreamingAssets/Localization/facts.json): the key's name and the object's value, for
		/// the keys the object has a value for.
		/// </summary>
		static string Facts(IInfoObject o)
		{
			if (_factKeys == null)
				_factKeys = MiniJSON.Json.Deserialize(Utils.LoadTextFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, Path.Combine("Localization", "facts.json")))) as Dictionary<string, object>;
			var id = o.GetFactsIdentifiers().FirstOrDefault(i => _factKeys.ContainsKey(i));
			if (id == null)
				return "";
			var keys = ((List<object>)_factKeys[id]).Cast<string>().Where(k => o.GetValueForKey(k) != null);
			return string.Join("\n", keys.Select(k => Localization.Localize(k) + ": " + o.GetValueForKey(k)).ToArray());
		}

		ListControl Thumbs
		{
			get { return Device.IsTablet ? (ListControl)_strip : _grid; }
		}

		void OnBack()
		{
			if (_big.transform.parent.gameObject.activeSelf)
				HideBigGallery();
			else if (!_atlas.gameObject.activeSelf || !_atlas.Back())
				Close();
		}

		void ShowAtlas(bool on)
		{
			Thumbs.SetActive(!on);
			_atlas.SetActive(on);
			SolarSystem.Instance.ShowAtlas(on);
			if (on)
				_atlas.Search("");
		}

		/// <summary>
		/// Opens the full-screen gallery at the picture, in place of the thumbnails.
		/// </summary>
		public void ShowBigGallery(int index)
		{
			var holder = _big.transform.parent.gameObject;
			Thumbs.SetActive(false);
			holder.SetActive(true);
			_big.ScrollToItem(0, index, false);
			holder.GetComponent<Control>().Layout(null);
		}

		public void HideBigGallery()
		{
			_big.transform.parent.gameObject.SetActive(false);
			Thumbs.SetActive(true);
		}
	}

	/// <summary>
	/// The atlas of the selected body: its categories, the places of the open category, or, while
	/// text is typed, the places with a word that begins with it. A tap opens a category or turns
	/// the body to the place.
	/// </summary>
	public class AtlasList : ListControl
	{
		public float rowHeight = 40f;
		readonly AtlasProvider _provider = new AtlasProvider();
		string _text = "";

		public override int ItemCount(int section) { return _provider.GetItemsCount(section); }
		public override float GetItemSpace(int section, int index) { return rowHeight; }

		public override Control CreateItem(int section, int index)
		{
			var row = new GameObject("Row").AddComponent<SpriteText>();
			row.Text = _provider.GetAtlasItem(section, index).Title;
			return row;
		}

		public override void OnItemClick(int section, int index)
		{
			if (_provider.ShouldOpenGroup(section, index))
			{
				_provider.CurrentGroup = index;
				Refresh();
			}
			else
				_provider.SelectItem(section, index);
		}

		public void Search(string text)
		{
			_text = text;
			_provider.UpdateSearchResults(text);
			Refresh();
		}

		/// <summary>
		/// From an open category back to the categories; false when none is open.
		/// </summary>
		public bool Back()
		{
			if (_provider.CurrentGroup == -1)
				return false;
			_provider.CurrentGroup = -1;
			Refresh();
			return true;
		}

		void Refresh()
		{
			ResetContent();
			ScrollToItem(0, 0, false);
			Layout(transform.parent.GetComponent<Control>());
		}

		protected override void Update()
		{
			base.Update();
			foreach (char c in Input.inputString)
				Search(c != '\b' ? _text + c : _text.Substring(0, System.Math.Max(0, _text.Length - 1)));
		}
	}
}
