/*
 * Plays short sound effects and background music from a single object that persists across scenes.
 * Awake reads a JSON list of sound names grouped by category. PlayOneOfCategory picks a random
 * entry from a category, avoiding the one picked last time. Each frame, Update compares the
 * IsMusicOn callback with the player's state: it restarts music after a short gap, or fades the
 * volume down when music is switched off. Callers must assign IsSoundsOn and IsMusicOn; while
 * either is null, the sounds or music it controls stay silent.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;

public class Audio : MonoBehaviour
{
	public float OneShotScale = 0.15f;

	private Dictionary<string, List<string>> soundsByCategory;
	private Dictionary<string, int> lastIndices;

	private AudioSource audioSource;

	private AnimatedFloat volumeFade;

	public AudioClip[] clip;

	public System.Func<bool> IsSoundsOn;
	public System.Func<bool> IsMusicOn;

	static Audio _instance;
	/// <summary>
	/// Creates the object and component on first use, but only when no GameObject named "Audio"
	/// exists yet.
	/// </summary>
	public static Audio Instance
	{
		get
		{
			if (_instance == null && GameObject.Find("Audio") == null)
			{
				GameObject obj = new GameObject("Audio");
				obj.AddComponent<Audio>();
				DontDestroyOnLoad(obj);
				_instance = obj.GetComponent<Audio>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Seconds that music has been switched on while the player was idle; it drives the restart
	/// delay in Update.
	/// </summary>
	private float playerStoppedTime = 0.0f;

	public static float Volume
	{
		get { return Instance.audioSource.volume; }
		set { Instance.audioSource.volume = value; }
	}

	void Awake()
	{
		if (gameObject.GetComponent<AudioSource>() == null)
		{
			gameObject.AddComponent<AudioSource>();
		}

		if (gameObject.GetComponent<AudioListener>() == null)
		{
			gameObject.AddComponent<AudioListener>();
		}

		audioSource = gameObject.audio;

		volumeFade = new AnimatedFloat();

		// The asset maps each category name to a list of file names; entries that are not strings
		// are dropped.
		var json = (Dictionary<string, object>)Json.Deserialize(Resources.Load<TextAsset>("Sounds/sounds").text);
		soundsByCategory = json.ToDictionary(x=>x.Key, x=>((List<object>)x.Value).OfType<string>().ToList());
		lastIndices = new Dictionary<string, int>();

		if (IsSoundsOn != null && IsSoundsOn())
		{
			Volume = 1.0f;
		}
	}

	void Start()
	{
	}

	void Update()
	{
		if (IsMusicOn == null)
		{
			return;
		}

		if (IsMusicOn() && !audioSource.isPlaying)
		{
			// Music restarts only once, on the frame where the idle time crosses 0.2 s. For
			// example, at 0.18 s plus a 0.03 s frame it crosses and starts, and later frames skip
			// this because the time is already past 0.2.
			if(playerStoppedTime < 0.2f && playerStoppedTime + Time.deltaTime >= 0.2f)
			{
				StartPlaying();
			}
			playerStoppedTime += Time.deltaTime;
		}
		else if (!IsMusicOn() && audioSource.isPlaying && !volumeFade.Processing)
		{
			StopPlaying();
		}

		if (volumeFade.Processing)
		{
			volumeFade.Update(Time.deltaTime);
			if (volumeFade.Processing)
			{
				Volume = volumeFade.Current;
			}
		}

		// Resetting here lets the 0.2 s delay apply again the next time music is turned on.
		if (!IsMusicOn())
		{
			playerStoppedTime = 0;
		}
	}

	void OnApplicationPause(bool isPaused)
	{
		if (!isPaused && Volume == 0)
		{
			// On resume, the volume is brought back gradually after two seconds, called by method
			// name.
			Invoke("FadeIn", 2.0f);
		}
		else if (isPaused)
		{
            Volume = 0;
		}
	}

	void StartPlaying()
	{
		volumeFade.StopAnimation();
		Volume = 1.0f;
		PlayNextMusic();
	}

	void StopPlaying()
	{
		// This handler unsubscribes itself in TurnSoundOff, so it runs for one fade only.
		volumeFade.OnFinish += TurnSoundOff;
		volumeFade.StartAnimation(0.01f, Volume, Curve.NonLinear, 1.0f);
	}

	void TurnSoundOff()
	{
		volumeFade.OnFinish -= TurnSoundOff;
		// The volume goes back to full after stopping, so the next start is not silent.
		Volume = 1.0f;
		audioSource.Stop();
	}

	void FadeIn()
	{
		volumeFade.StopAnimation();
		volumeFade.StartAnimation(1, 0, Curve.NonLinear, 1);
	}

	public static void PlayOneOfCategory(string category)
	{
		Instance.PlayOneOfCategory(category, oneShot: true);
	}

	private void PlayOneOfCategory(string category, bool oneShot)
	{
		var all = soundsByCategory.GetOrElse(category, null);
		if (all != null && all.Any())
		{
			var lastIndex = lastIndices.GetOrElse(category, -1);
			var index = RandomIndexWithoutRepeat(all.Count, lastIndex);
			lastIndices[category] = index;
			PlaySound(category + "/" + all[index], oneShot);
		}
	}

	/// <summary>
	/// Draws from one fewer slot and skips over the last index. For example, with count 4 and last
	/// index 2, Range(0,3) gives 0, 1 or 2, and 2 becomes 3, so the result is 0, 1 or 3.
	/// </summary>
	int RandomIndexWithoutRepeat(int count, int lastIndex)
	{
		if (lastIndex < 0 || count == 1)
		{
			return Random.Range(0, count);
		}

		var index = Random.Range(0, count - 1);
		if (index >= lastIndex)
		{
			index += 1;
		}
		return index;
	}

	public static void PlayClick()
	{
		Instance.PlayOneOfCategory("Buttons", oneShot: true);
	}


	void PlayNextMusic ()
	{
		this.PlayOneOfCategory("Background", oneShot: false);
	}

	IEnumerator LoadMusic(string musicPath){
		ResourceRequest resourceRequest = Resources.LoadAsync<AudioClip>(musicPath);

		while (!resourceRequest.isDone) 
		{
			yield return 0;
		}

		audioSource.clip = resourceRequest.asset as AudioClip;
		audioSource.Play();
		// Clearing the idle time lets Update start the next track after the 0.2 s gap once this
		// clip ends.
		playerStoppedTime = 0;
	}

	void PlaySound(string name, bool oneShot)
	{
		var isActive = oneShot ? (IsSoundsOn != null && IsSoundsOn()) : (IsMusicOn != null && IsMusicOn());
		if (isActive)
		{
			AudioClip current = null;
			if (oneShot)
			{
				current = Resources.Load<AudioClip>("Sounds/" + name);
				// The effect's volume follows the source volume: 0.15 × 1.0 gives 0.15.
				audioSource.PlayOneShot(current, OneShotScale * audioSource.volume);
			}
			else
			{
				StartCoroutine(LoadMusic("Sounds/" + name));
			}
		}
	}

	private void PlayMusic(AudioClip currentClip)
	{
		if (IsMusicOn != null && IsMusicOn())
		{
			audioSource.clip = currentClip;
			audioSource.Play();
		}
	}
}
