/*
 * Drives the movie player's controls. It finds the buttons and seek slider by scene object name,
 * wires their clicks to the shared FormMovie, and stores the voice-over and subtitle choices in
 * PlayerPrefs. Each frame it syncs the controls from FormMovie, fades them in or out and formats
 * the playback time. A tap hides the controls, and the next touch shows them again without also
 * hiding them.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Lib;
using System;

public class MovieInterface : Control
{
	Button closeButton;
	CheckBox playbackCheckBox;
	CheckBox audioCheckBox;
	CheckBox textCheckBox;
	Slider slider;

	bool showTimeInMovie = true;
	public SpriteText timerText;

	//------------------------------------------------------------------------------

	public bool subtitlesOn = true;

	bool hideInterface = false;
	bool touchUsed = false;
	public bool VoiceOverOn { get; private set; }

	Control[] controls;

	public override void Awake()
	{
		base.Awake();

		if (showTimeInMovie)
		{
			GameObject timerObject = GameObject.Find("TimerText");
			if (timerObject != null)
				timerText = timerObject.GetComponent<SpriteText>();
			if (timerText != null)
				timerText.Text = "Time: " + 0.ToString();
		}
		
		// Each Find result is dereferenced directly, so every named object must exist in the scene
		// when Awake runs.
		closeButton = GameObject.Find("CloseButton").GetComponent<Button>();
		playbackCheckBox = GameObject.Find("PlaybackCheckBox").GetComponent<CheckBox>();
		slider = GameObject.Find("MovieSlider").GetComponent<Slider>();
		audioCheckBox = GameObject.Find("AudioCheckBox").GetComponent<CheckBox>();
		textCheckBox = GameObject.Find("TextCheckBox").GetComponent<CheckBox>();

		if (PlayerPrefs.HasKey("subtitles"))
			subtitlesOn = PlayerPrefs.GetInt("subtitles") == 1;

		// Voice-over defaults to on when the key was never saved; only a stored 0 turns it off.
		VoiceOverOn = !PlayerPrefs.HasKey("voiceOver") ||
			PlayerPrefs.GetInt("voiceOver") == 1;

		audioCheckBox.OnButtonClick = delegate(Button who)
		{
			Audio.PlayClick();
			bool state = audioCheckBox.GetOn();
			// Turning voice-over on during playback lowers the main volume to QuietVolume; any
			// other case restores NormalVolume.
			Audio.Volume = state && FormMovie.Instance.isPlaying ? FormMovie.QuietVolume : FormMovie.NormalVolume;

			FormMovie.Instance.VoiceOverActive = state;
			PlayerPrefs.SetInt("voiceOver", FormMovie.Instance.VoiceOverActive ? 1 : 0);
		};

		textCheckBox.OnButtonClick = delegate (Button who)
		{
			Audio.PlayClick();
			FormMovie.Instance.SubtitlesActive = textCheckBox.GetOn();

			PlayerPrefs.SetInt("subtitles", FormMovie.Instance.SubtitlesActive ? 1 : 0);
		};

		playbackCheckBox.OnButtonClick = delegate (Button who)
		{
			Audio.PlayClick();
			// The checkbox being on means paused, matching Update, which sets it from whether the
			// animation is not playing.
			if (playbackCheckBox.GetOn())
				FormMovie.Instance.Pause();
			else
				FormMovie.Instance.Play();
		};

		controls = new Control[] { closeButton, playbackCheckBox, slider, audioCheckBox, textCheckBox };
		
		Utils.ColorizeRecursively(transform, Styles.Instance.ColorByKey);
	}

	void Start()
	{

	
		slider.OnChanged = delegate(Slider who, float position, bool moving)
		{
			FormMovie.Instance.Progress = position;
		};

		slider.Progress = FormMovie.Instance.Progress;

		closeButton.OnButtonClick = delegate(Button who)
		{
			Debug.Log("Close button - OnButtonClick");
			Audio.PlayClick();
			Close();
		};

		HardwareInputManager.BackPressed += Close;
	}

	void Close()
	{
		HardwareInputManager.BackPressed -= Close;
		FormMovie.Instance.CloseForm();
	}

	void Update()
	{
		Layout();

		slider.Progress = FormMovie.Instance.Progress;

		// animate visibility
		foreach (Control control in controls)
		{
			// Each alpha is stepped toward 0 or 1 with a rate of deltaTime/0.5. A control takes
			// input only above alpha 0.5 and is deactivated once its alpha reaches 0.
			MathEx.go_to(ref control.alpha, hideInterface ? 0 : 1, Time.deltaTime / 0.5f);
			control.MouseControl = (control.alpha > 0.5f);
			control.SetActive(control.alpha > 0);
		}

		playbackCheckBox.SetOn(!FormMovie.Instance.ActiveAnimation.isPlaying);
		
		textCheckBox.SetOn(FormMovie.Instance.SubtitlesActive);

		if (audioCheckBox.gameObject.activeSelf != FormMovie.Instance.VoiceOverAvailable)
			audioCheckBox.gameObject.SetActive(FormMovie.Instance.VoiceOverAvailable);

		audioCheckBox.SetOn(FormMovie.Instance.VoiceOverActive);
		
		if (timerText != null)
		{
			// Splits elapsed seconds into h:m:s,ms. For example, 3725.5 s gives 3725500 ms, which
			// is 1 h, 2 min, 5 s and 500 ms, shown as 01:02:05,500.
			long total_ms = (long)Math.Floor(FormMovie.Instance.time * 1000.0);
			long hour = total_ms / (60*60*1000);
			total_ms = total_ms - hour * 60*60*1000;
			long minute = total_ms / (60 * 1000);
			total_ms = total_ms - minute * 60 * 1000;
			long second = total_ms / 1000;
			total_ms = total_ms - second * 1000;
			long ms = total_ms;
			timerText.Text = "Time: " +
				(hour < 10 ? "0" : "")    + hour + ":" +
				(minute < 10 ? "0" : "")  + minute + ":" +
				(second < 10 ? "0" : "")  + second + "," +
				(ms < 10 ? "00" : (ms < 100 ? "0" : "")) + ms;
		}
	}

	public override void OnBegin(Vector2 pos)
	{
		if (hideInterface)
		{
			hideInterface = false;
			touchUsed = true;
		}
	}

	public override void OnClick(Vector2 clickPos)
	{

		Debug.Log("MovieInterface OnClick");
		// The touch that revealed hidden controls set touchUsed in OnBegin, so its click does not
		// hide them again; OnEnd clears the flag for the next tap.
		if (hideInterface == false)
		{
			if (!touchUsed)
				hideInterface = true;	
		}
	}

	public override void OnEnd()
	{
		touchUsed = false;
	}


	public	void UpdateProgress(float value)
	{
		slider.Progress = value;
	}

	public void OnApplicationFocus(bool focus)
	{
		// On regaining focus, creates an Android Java plugin object, calls SetFullscreen(true) on
		// it and disposes it.
		if (focus)
		{
			AndroidJavaObject plugin = new AndroidJavaObject("com.renranix.plugin.FullscreenPlugin");
			if (plugin != null)
			{
				plugin.Call("SetFullscreen", true);
				plugin.Dispose();
			}
		}
	}
}
