// Stand-in for the iTween tween library: the camera fade (a full-screen GUITexture overlay whose
// alpha is tweened over a time), then the oncomplete message sent to oncompletetarget.
// It sits in the UnityEngine namespace rather than the global one: every caller imports UnityEngine,
// and FormMovie's alias "iTween" (for the program's own copy) would clash with a global type.
using System.Collections;

namespace UnityEngine
{
public class iTween : MonoBehaviour
{
	static GameObject _cameraFade;

	float _from, _to, _time, _elapsed;
	string _easeType;
	string _onComplete;
	GameObject _onCompleteTarget;
	object _onCompleteParams;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	// The overlay shows the texture untinted and starts invisible; callers that need it to cover the
	// screen at once raise its alpha themselves. Returns null when one already exists.
	public static GameObject CameraFadeAdd(Texture2D texture)
	{
		if (_cameraFade != null)
			return null;
		_cameraFade = new GameObject("iTween Camera Fade");
		var gui = _cameraFade.AddComponent<GUITexture>();
		gui.texture = texture;
		var tint = gui.color;
		tint.a = 0;
		gui.color = tint;
		return _cameraFade;
	}

	public static GameObject CameraFadeAdd()
	{
		var black = new Texture2D(1, 1);
		black.SetPixels(new[] { Color.black });
		black.Apply();
		return CameraFadeAdd(black);
	}

	public static void CameraFadeDestroy()
	{
		if (_cameraFade != null)
			Destroy(_cameraFade);
		_cameraFade = null;
	}

	public static void CameraFadeTo(Hashtable args)
	{
		if (_cameraFade == null)
		{
			Debug.LogError("CameraFadeTo: there is no fade overlay to fade");
			return;
		}
		// A new fade takes over from one still running: the older one stops and never completes.
		foreach (var running in _cameraFade.GetComponents<iTween>())
			DestroyImmediate(running);
		var tween = _cameraFade.AddComponent<iTween>();
		tween._from = _cameraFade.guiTexture.color.a;
		tween._to = args.ContainsKey("amount") ? System.Convert.ToSingle(args["amount"]) : 0f;
		tween._time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
		tween._easeType = args["easetype"] as string;
		tween._onComplete = args["oncomplete"] as string;
		tween._onCompleteTarget = args["oncompletetarget"] as GameObject ?? _cameraFade;
		tween._onCompleteParams = args["oncompleteparams"];
	}

	float Ease(float t)
	{
		if (_easeType == "easeInOutCubic")
			return t < 0.5f ? 4 * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 3) / 2;
		return t;
	}

	void Update()
	{
		_elapsed += Time.deltaTime;
		float t = _time > 0 ? Mathf.Clamp01(_elapsed / _time) : 1f;
		var gui = guiTexture;
		if (gui != null)
		{
			var c = gui.color;
			c.a = Mathf.Lerp(_from, _to, Ease(t));
			gui.color = c;
		}
		if (t < 1f)
			return;
		Destroy(this);
		if (!string.IsNullOrEmpty(_onComplete) && _onCompleteTarget != null)
			_onCompleteTarget.SendMessage(_onComplete, _onCompleteParams, SendMessageOptions.DontRequireReceiver);
	}
}
}
