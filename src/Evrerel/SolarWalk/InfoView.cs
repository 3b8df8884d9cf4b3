using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The info panel of the selected object; SolarWalkUI resumes time when it closes. Its bar shows
	/// the object's title, the thumbnails of the object's pictures ("GalleryStrip" on tablets,
	/// "GalleryGrid" on phones), and "BigGalleryList" the full-screen pictures over everything. Back
	/// (the bar's button or the back key) leaves the full-screen gallery first, then closes.
	/// </summary>
	public class InfoView : Panel
	{
		NavigationBar _bar;
		GalleryHList _strip;
		GalleryVList _grid;
		BigGalleryList _big;
		bool _shown;

		public override void Awake()
		{
			base.Awake();
			_bar = GetChild<NavigationBar>("InfoBar");
			_bar.ForceInit();
			_bar.BackButton.OnButtonClick = delegate(Button b) { OnBack(); };
			_strip = GetChild<GalleryHList>("GalleryStrip");
			_grid = GetChild<GalleryVList>("GalleryGrid");
			_big = GetChild<BigGalleryList>("BigGalleryList");
		}

		public override void WillOpen()
		{
			var provider = InfoProvider.Instance;
			_strip.infoProvider = _grid.infoProvider = _big.infoProvider = provider;
			_bar.Title.Text = provider.InfoObject != null ? provider.InfoObject.Title : "";
			(Device.IsTablet ? (ListControl)_grid : _strip).SetActive(false);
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

		ListControl Thumbs
		{
			get { return Device.IsTablet ? (ListControl)_strip : _grid; }
		}

		void OnBack()
		{
			if (_big.transform.parent.gameObject.activeSelf)
				HideBigGallery();
			else
				Close();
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
}
