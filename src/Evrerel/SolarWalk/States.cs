/*
 * Holds the app's settings as static state: display mode, screen status, and the orrery, sound,
 * music and mirroring flags, each of which raises its own static event from its setter. Load and
 * Save move the flags and the display mode through PlayerPrefs, and Save also stores the time
 * manager's JD value as two floats. The server address is read lazily from PlayerPrefs and can be
 * replaced by the text of a downloaded file.
 */
using System;
using UnityEngine;
using Evrerel.Network;

namespace Evrerel.SolarWalk
{
public class States
{
	public enum DisplayMode
	{
		Plain,
		Anaglyph,
		StereoTV
	}

	public delegate void OnChangedDelegate();
	public static event OnChangedDelegate OnDisplayModeChanged;
	public static event OnChangedDelegate OnOrreryChanged;
	public static event OnChangedDelegate OnSoundChanged;
	public static event OnChangedDelegate OnMusicChanged;
	public static event OnChangedDelegate OnScreenStatusChanged;
	public static event OnChangedDelegate OnMirroringChanged;

	private static Uri serverURL = null;
	private static string serverURLFileURL = "http://config.example/static.txt";
	
	private static DisplayMode _displayMode = DisplayMode.Plain;
	private static ScreenStatus _screenStatus;

	private static bool _isNow = true;
	private static bool _isOrreryMode = true;
	private static bool _isSounds = true;
	private static bool _isMusic = true;
	private static bool _isMirroring = true;
    
	private static string JDKey = "JD";
	private static string JD2Key = "JD2";
	private static string serverURLKey = "ServerUrl";
	private static string isNowKey = "Now";
	private static string isOrreryModeKey = "OrreryMode";
	private static string isSoundsKey = "Sound";
	private static string isMusicKey = "Music";
	
	public static string PlanetFixedName
	{
		get { return System.Convert.ToString("none"); }
	}
	
	public static int GetVersionType
	{
		get { return System.Convert.ToInt32("0"); }
	}
	
	public static string GetVersionPlanet
	{
		get { return System.Convert.ToString("saturn"); }
	}
	
	
	public static bool ShowStereoInfo {
		get {
			// Reading has a side effect: the first read returns true, then the flag is set to 0
			// and saved, so every later read, even after a restart, returns false.
			bool value = PlayerPrefs.GetInt("NeedShowStereoInfo", 1) != 0;
			PlayerPrefs.SetInt("NeedShowStereoInfo", 0);
			PlayerPrefs.Save();
			return value;
		}
	}

	public static bool isNow
	{
		get { return _isNow; }
		set { _isNow = value; }
	}
	
	public static DisplayMode displayMode
	{
		get { return _displayMode; }
		set
		{
			Debug.Log ("States.DisplayMode: " + _displayMode + " -> " + value);
			// An equal value returns here, so no event fires and the style tag is left alone;
			// Plain and StereoTV both map to the "normal" tag, and the tag is set before the event
			// so handlers already see it.
			if (_displayMode == value) {
				return;
			}
			
			_displayMode = value;
			Styles.Instance.CurrentModeTag = _displayMode != DisplayMode.Anaglyph ? "normal" : "anaglyph";
			if (OnDisplayModeChanged != null) {
				OnDisplayModeChanged();
			}
		}
	}
	
	public static ScreenStatus screenStatus 
	{
		get { return _screenStatus; }
		set 
		{
			Debug.Log ("States.ScreenStatus: " + _screenStatus + " -> " + value);
			if (_screenStatus == value) {
				return;
			}
			
			_screenStatus = value;
			if (OnScreenStatusChanged != null) OnScreenStatusChanged();
		}
	}

	public static bool IsAnaglyphDisplayMode
	{
		get { return displayMode == DisplayMode.Anaglyph; }
	}

	public static bool isOrreryMode
	{
		get { return _isOrreryMode; }
		set 
		{
			// Unlike displayMode and IsMirroring, this setter and those of isSounds and isMusic
			// raise their event on every assignment, even an unchanged one.
			_isOrreryMode = value;
			if (OnOrreryChanged != null) {
				OnOrreryChanged ();
			}
		}
	}

	public static bool isSounds
	{
		get { return _isSounds; }
		set
		{
			_isSounds = value;

			if (OnSoundChanged != null) {
				OnSoundChanged();
			}
		}
	}

	public static bool isMusic
	{
		get { return _isMusic; }
		set
		{
			_isMusic = value;

			if (OnMusicChanged != null) {
				OnMusicChanged();
			}
		}
	}
	
	public static bool IsMirroring
	{
		get { return _isMirroring; }
		set
		{
			Debug.Log ("States.IsMirroring: " + _isMirroring + " -> " + value);
			if (_isMirroring != value) {
				_isMirroring = value;
				if (OnMirroringChanged != null) {
					OnMirroringChanged ();
				}
			}
		}
	}
	
	public static bool IsStereoTv {
		get;
		set;
	}
	
	public static Uri ServerURL
	{
		get {
			// The first read builds the Uri from PlayerPrefs and caches it; after that only
			// UpdateServerURL replaces it, and a malformed stored string makes the Uri constructor
			// throw.
			if (null == serverURL) {
				serverURL = new Uri (PlayerPrefs.GetString (serverURLKey, "http://static.config.example"));
			}
			
			return serverURL;
		}
	}
	
	private static void UpdateServerURL ()
	{
		// The download goes to the temporary cache path under the remote file's own name; on
		// success its whole text becomes the new address and is persisted, while any exception is
		// logged and keeps the old address.
		string filePath = System.IO.Path.Combine (Application.temporaryCachePath, System.IO.Path.GetFileName(serverURLFileURL));
		DownloadFile.LoadWithDate (new System.Uri (serverURLFileURL), filePath, (DownloadFile.DownloadStatus status) => {
			if (status == DownloadFile.DownloadStatus.Success) {
				try {
					serverURL = new Uri (System.IO.File.ReadAllText(filePath));
					Debug.Log ("serverURL updated: " + serverURL);
					PlayerPrefs.SetString(serverURLKey, serverURL.ToString());
				
				} catch {
					Debug.Log ("can't update serverURL");
				}
			}
		}, false);
	}
	
	private static bool LoadBool(string key, bool defaultValue) 
	{
		// Only a stored 1 reads as true; any other stored integer reads as false.
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}
	
	private static void SaveBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static void Load()
	{
		// A missing key gives 0, which is Plain; these assignments go through the setters, so
		// change events can fire during Load.
		displayMode = (DisplayMode)PlayerPrefs.GetInt("DisplayMode");
		if (displayMode == DisplayMode.StereoTV && !ExternalScreenManager.HasMultipleDisplays) {
			displayMode = DisplayMode.Plain;
		}
		
		isNow = LoadBool(isNowKey, true);
		isOrreryMode = LoadBool(isOrreryModeKey, true);
		isSounds = LoadBool(isSoundsKey, true);
		isMusic = LoadBool(isMusicKey, true);
	}
	
	public static void Save()
	{
		PlayerPrefs.SetInt("DisplayMode", (int)displayMode);

		SaveBool(isNowKey, isNow);
		SaveBool(isOrreryModeKey, isOrreryMode);
		SaveBool(isSoundsKey, isSounds);
		SaveBool(isMusicKey, isMusic);
		// Skipped when no SolarWalkUI instance exists, leaving the earlier saved value in place.
		if (SolarWalkUI.Instance != null) {
			SaveJD(SolarWalkUI.Instance.timeManager.JD);
		}
	}

	public static double LoadJD()
	{
		double JD = PlayerPrefs.GetFloat(JDKey, 2456400f);
		JD += PlayerPrefs.GetFloat(JD2Key, 0.5f);
		return JD;
	}
	
	public static void SaveJD(double JD)
	{
		// A float near 2.4 million has a step of 0.25, so the whole part and the fraction go in
		// separate floats: 2456400.75 is stored as 2456400 and 0.75, and LoadJD adds them back;
		// with nothing saved it returns 2456400.5.
		PlayerPrefs.SetFloat(JDKey, (float)System.Math.Floor(JD));
		PlayerPrefs.SetFloat (JD2Key, (float)(JD - System.Math.Floor (JD)));
	}
}
}
