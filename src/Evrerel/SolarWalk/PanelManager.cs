using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Opens, closes and switches the panels, each made from its prefab on first use under
	/// parentObject, with a short appearance animation, and tells BlurManager which screen areas
	/// the visible panels cover.
	/// </summary>
	public class PanelManager : MonoBehaviour, IPanelManager
	{
		public delegate void PanelEventHandler(object sender, Panel panel);
		public event PanelEventHandler PanelDidClosed;

		public GameObject parentObject;

		/// <summary>
		/// Seconds a panel takes to appear or go.
		/// </summary>
		public float animationTime = 0.3f;

		Dictionary<PanelType, string> _paths = new Dictionary<PanelType, string>();
		Dictionary<PanelType, Panel> _panels = new Dictionary<PanelType, Panel>();
		// Appearance progress of each panel that is opening, open or closing, and where it is heading.
		Dictionary<Panel, float> _progress = new Dictionary<Panel, float>();
		Dictionary<Panel, bool> _opening = new Dictionary<Panel, bool>();
		// The frame each panel was last opened in: the touch that opens a panel doesn't close it as it ends.
		Dictionary<Panel, int> _openedFrame = new Dictionary<Panel, int>();
		BlurManager _blurManager;

		void Awake()
		{
			Transform blur = transform.Find("BlurManager");
			if (blur != null)
				_blurManager = blur.GetComponent<BlurManager>();
		}

		public RenderTexture CurrentTexture
		{
			get { return _blurManager != null && _blurManager.begin ? _blurManager.screenTexture : null; }
		}

		public void AddPanelPath(PanelType type, string path)
		{
			_paths[type] = path;
		}

		public Panel GetPanel(PanelType type)
		{
			Panel panel;
			if (_panels.TryGetValue(type, out panel) && panel != null)
				return panel;
			var prefab = Resources.Load("Prefabs/Interface/" + _paths[type]);
			var panelObject = (GameObject)Instantiate(prefab);
			panelObject.name = prefab.name;
			if (parentObject != null)
				panelObject.transform.parent = parentObject.transform;
			Utils.ColorizeRecursively(panelObject.transform, Styles.Instance.ColorByKey);
			panel = panelObject.GetComponent<Panel>();
			panel.Owner = this;
			panelObject.SetActive(false);
			_panels[type] = panel;
			return panel;
		}

		public void Open(PanelType type)
		{
			Open(GetPanel(type));
		}

		void Open(Panel panel)
		{
			if (panel.IsOpen() || panel.IsOpening)
				return;
			panel.gameObject.SetActive(true);
			panel.WillOpen();
			_progress[panel] = _progress.ContainsKey(panel) ? _progress[panel] : 0f;
			_opening[panel] = true;
			_openedFrame[panel] = Time.frameCount;
		}

		public void Close(PanelType type)
		{
			Panel panel;
			if (_panels.TryGetValue(type, out panel) && panel != null)
				Close(panel);
		}

		public void Close(Panel panel)
		{
			if (!_progress.ContainsKey(panel) || (panel.IsClosing))
				return;
			panel.WillClose();
			_opening[panel] = false;
		}

		public void CloseAll()
		{
			foreach (var panel in _progress.Keys.Where(p => _openedFrame[p] != Time.frameCount).ToList())
				Close(panel);
		}

		public void Switch(PanelType type)
		{
			var panel = GetPanel(type);
			foreach (var other in _progress.Keys.Where(p => p != panel).ToList())
				Close(other);
			Open(panel);
		}

		public bool IsAnyOpen()
		{
			return _progress.Count > 0;
		}

		/// <summary>
		/// Shows the one-button alert, or the two-button one when there is a cancel caption. OK
		/// closes the alert and then calls onOk.
		/// </summary>
		public void ShowAlert(string title, string text, string okCaption, string cancelCaption, Button.OnClickDelegate onOk)
		{
			var type = cancelCaption == null ? PanelType.AlertOk : PanelType.AlertOkCancel;
			var panel = GetPanel(type);
			// Opening activates the panel, so that its texts can be found.
			Open(panel);
			SetText(panel, "Title", title);
			SetText(panel, "Text", text);
			SetText(panel, "OkButton", okCaption);
			var ok = panel.transform.Find("OkButton").GetComponent<Button>();
			ok.OnButtonClick = delegate(Button b)
			{
				Close(panel);
				if (onOk != null)
					onOk(b);
			};
			if (cancelCaption != null)
			{
				SetText(panel, "CancelButton", cancelCaption);
				panel.transform.Find("CancelButton").GetComponent<Button>().OnButtonClick = delegate(Button b) { Close(panel); };
			}
		}

		static void SetText(Panel panel, string child, string text)
		{
			var t = panel.transform.Find(child);
			t.GetComponentInChildren<SpriteText>().Text = text;
		}

		void Update()
		{
			float step = animationTime > 0 ? Time.deltaTime / animationTime : 1f;
			bool redraw = false;
			foreach (var panel in _progress.Keys.ToList())
			{
				bool opening = _opening[panel];
				float p = Mathf.Clamp01(_progress[panel] + (opening ? step : -step));
				_progress[panel] = p;
				panel.UpdateAppearanceProgress(p);
				redraw |= panel.NeedRedraw(p);
				if (opening && p >= 1f && panel.IsOpening)
					panel.DidOpen();
				else if (!opening && p <= 0f)
				{
					panel.DidClose();
					panel.gameObject.SetActive(false);
					_progress.Remove(panel);
					_opening.Remove(panel);
					if (PanelDidClosed != null)
						PanelDidClosed(this, panel);
				}
			}
			if (_blurManager != null)
			{
				var rects = _progress.Keys.Where(p => p.gameObject.activeSelf).Select(p => p.Rects()).Where(r => r != null).SelectMany(r => r).ToArray();
				_blurManager.bluredRects = rects.Length > 0 ? rects : null;
				_blurManager.needRedraw = redraw;
			}
		}
	}
}
