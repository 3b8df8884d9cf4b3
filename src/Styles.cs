/*
 * Loads a JSON style table from streaming assets into named color tags, font size tags and modes,
 * where each mode maps keys to colors and font sizes. Instance creates the single object on first
 * access, loads the table and selects the normal mode. Lookups read the current mode and fall back
 * to yellow or 100 when the table did not load or a key is missing. Switching CurrentModeTag to a
 * loaded mode raises OnModeChanged.
 */
using System.Collections.Generic;
using System.IO;
using System;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Loader and manager for styles.json
/// </summary>
public class Styles
{
	// Path to JSON table of styles
	private const string StyleTablePath = "styles.json";

	// Singleton Instance
	private static Styles _instance;

	// Tags and Values
	private Dictionary<string, Color> colorTags;
	private Dictionary<string, int> fontSizeTags;

	// Modes
	private Dictionary<string, Mode> modes;
	private string _currentModeTag;

	// Flags
	private bool isLoaded;

	// Events
	private Action modeChanged;
	public event Action OnModeChanged {
		add { modeChanged += value; }
		remove { modeChanged -= value; }
	}

	private Styles()
	{

	}

	public static Styles Instance
	{
		get {
			// If loading fails, setting the normal mode only logs an error and the tag stays null.
			// Lookups still return their fallbacks because isLoaded is false.
			if(_instance == null){
				_instance = new Styles();
				_instance.Load(StyleTablePath);
				_instance.CurrentModeTag = "normal";
			}
			return _instance;
		}
	}

	public string CurrentModeTag  {
		get {
			return _currentModeTag;
		}
		set {
			// Setting the same tag again raises no event. An unknown tag is logged and ignored.
			if (value == _currentModeTag) {
				return;
			}
			if (!isLoaded || !modes.ContainsKey(value)) {
				Debug.LogError(string.Format("Styles Error: mode {0} not loaded", value));
				return;
			}
			_currentModeTag = value;
			if(modeChanged != null) {
				modeChanged();
			}
		}
	}

	/// <summary>
	/// Open and load data from file
	/// </summary>
	/// <param name="fileName">File name</param>
	private void Load(string fileName)
	{
		var path = Path.Combine(Application.streamingAssetsPath, fileName); 
		var text = Utils.LoadTextFromStreamingAssets(path);
		if(string.IsNullOrEmpty(text)){
			Debug.LogError("Styles Error: can't load");
			return; }
		var djson = Json.Deserialize(text) as Dictionary<string, object>;
		if(djson == null) {
			Debug.LogError("Styles Error: can't parse");
			return; }

		// The order matters: modes are read last because UpdateMode resolves tag names through the
		// color and font size tables. isLoaded is set only when all three steps succeed.
		if(!LoadColorTags(djson)) {
			Debug.LogError("Styles Error: can't load color tags");
			return; }
		if(!LoadFontSizeTags(djson)) {
			Debug.LogError("Styles Error: can't load fontSize tags");
			return; }
		if(!LoadModes(djson)) {
			Debug.LogError("Styles Error: can't load modes");
			return; }

		isLoaded = true;
	}

	private bool LoadColorTags(Dictionary<string, object> djson)
	{
		var jsonColors = djson["colors"] as Dictionary<string, object>;
		if (jsonColors == null) {
			return false;
		}
		this.colorTags = new Dictionary<string, Color>();
		// A value that is not a channel list is logged and skipped, and the table still counts as
		// loaded.
		foreach (var key in jsonColors.Keys) {
			var color = this.ColorFromList(jsonColors[key]);
			if(color != null) {
				this.colorTags[key] = (Color)color;
			} else {
				Debug.LogError(string.Format("Styles Error: tag {0} isn't color", key));
			}
		}
		return true;
	}

	private bool LoadFontSizeTags(Dictionary<string, object> djson)
	{
		var jsonFontSizes = djson["fontSizes"] as Dictionary<string, object>;
		if (jsonFontSizes == null) {
			return false;
		}
		this.fontSizeTags = new Dictionary<string, int>();
		// Values that Convert.ToInt32 cannot handle are skipped without a log.
		foreach (var pair in jsonFontSizes) {
			try {
				this.fontSizeTags[pair.Key] = Convert.ToInt32(pair.Value);
			} catch(Exception) {
			}
		}
		return this.fontSizeTags != null;
	}

	private bool LoadModes(Dictionary<string, object> djson)
	{
		var jsonModes = djson["modes"] as Dictionary<string, object>;
		if (jsonModes == null) {
			return false;
		}
		this.modes = new Dictionary<string, Mode> ();
		foreach (var pair in jsonModes) {
			// A mode whose value is not a JSON object is skipped.
			var modeInfo = pair.Value as Dictionary<string, object>;
			if(modeInfo == null) {
				continue;
			}
			var mode = new Mode();
			foreach(var key in modeInfo.Keys) {
				UpdateMode(key, modeInfo[key], ref mode);
			}
			this.modes.Add(pair.Key, mode);
		}
		return true;
	}

	/// <summary>
	/// Values resolve in this order. A channel list becomes a color, so [255,0,0,255] is opaque
	/// red. An integer or numeric string, such as 18 or "18", becomes a font size. Any other string
	/// is looked up as a font size tag, then as a color tag.
	/// </summary>
	private void UpdateMode(string key, object value, ref Mode mode) {
		var color = this.ColorFromList(value);
		if(color != null) {
			mode.colors[key] = (Color)color;
			return;
		}

		try {
			mode.fontSize[key] = Convert.ToInt32(value);
		}
		catch(Exception) {
			var tag = value as string;
			if(tag == null) {
				Debug.LogError(string.Format("Styles Error: color tag {0} isn't tag or color", key));
				return;
			}

			int fontSize;

			if(this.fontSizeTags.TryGetValue(tag, out fontSize)) {
				mode.fontSize[key] = fontSize;
				return;
			}

			Color tagColor;
			if(this.colorTags.TryGetValue(tag, out tagColor)) {
				mode.colors[key] = tagColor;
				return;
			}
			Debug.LogError(string.Format("Styles Error: there isn't tag {0}", tag));
		}
	}

	/// <summary>
	/// Returns the color by Tag from the current mode
	/// </summary>
	/// <param name="key">Color Tag</param>
	/// <returns>Color if exist otherwise yellow</returns>
	public Color ColorByKey(string key)
	{
		if(!this.isLoaded) {
			return Color.yellow;
		}

		Color result;

		if(this.modes[CurrentModeTag].colors.TryGetValue(key, out result)) {
			return result;
		}
		Debug.LogError(string.Format("Styles Error: color tag {0} not exist", key));
		return Color.yellow;
	}

	/// <summary>
	/// Returns the color by Tag or by default Tag from the current mode
	/// </summary>
	/// <param name="key">Color Tag</param>
	/// <returns>Color if exist otherwise yellow</returns>
	public Color ColorByKey(string key, string defaultKey)
	{
		if(!this.isLoaded) {
			return Color.yellow;
		}

		Color result;

		// The default key is tried only in the current mode, and the logged error names the first
		// key.
		if(this.modes[CurrentModeTag].colors.TryGetValue(key, out result)) {
			return result;
		}
		else if(this.modes[CurrentModeTag].colors.TryGetValue(defaultKey, out result)) {
			return result;
		}

		Debug.LogError(string.Format("Styles Error: color tag {0} not exist", key));
		return Color.yellow;
	}

	public int FontSizeByKey(string key)
	{
		// Before a successful load this returns 100 without logging.
		if(!this.isLoaded) {
			return 100;
		}

		int result;
		if(this.modes[CurrentModeTag].fontSize.TryGetValue(key, out result)) {
			return result;
		}
		Debug.LogError(string.Format("Styles Error: font tag {0} not exist", key));
		return 100;
	}

	private Color? ColorFromList(object value)
	{
		var channels = value as List<object>;
		if (channels == null) {
			return null;
		}

		// Channels must be boxed longs from 0 to 255, so 128 gives about 0.502.
		var r = (long)channels[0] / 255f;
		var g = (long)channels[1] / 255f;
		var b = (long)channels[2] / 255f;
		var a = (long)channels[3] / 255f;
		var result = new Color(r,g,b,a);
		return result;
	}
	// Class of mode that contain color change tags
	private class Mode
	{
		/// <summary>
		/// These map keys to resolved values, not to tag names.
		/// </summary>
		public Dictionary<string, Color> colors;
		public Dictionary<string, int> fontSize;

		public Mode()
		{
			this.colors = new Dictionary<string, Color>();
			this.fontSize = new Dictionary<string, int>();
		}
	}
}
