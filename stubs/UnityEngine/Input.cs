// Stand-in for the engine (Unity): input from mouse, touches and keys, set by the host a frame at a time.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Stationary is not defined in this stub, though Unity's TouchPhase has it between Moved and
	/// Ended.
	/// </summary>
	public enum TouchPhase { Began, Moved, Ended = 3, Canceled = 4 }
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, Mouse0 = 323, Mouse1 = 324 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static partial class Input
	{
		static Touch[] _touches = new Touch[0];
		static readonly bool[] _buttons = new bool[3];
		static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _keysBefore = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }
		// The characters typed this frame.
		public static string inputString { get; set; } = "";
		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;
		public static Touch[] touches { get { return _touches.ToArray(); } }
		public static int touchCount { get { return _touches.Length; } }
		public static Touch GetTouch(int index) { return _touches[index]; }

		public static bool GetMouseButton(int button) { return _buttons[button]; }
		public static bool GetKey(KeyCode key) { return _keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return _keys.Contains(key) && !_keysBefore.Contains(key); }
		/// <summary>
		/// An axis never set gives 0 here, where Unity throws an ArgumentException for an axis not
		/// set up in its input settings.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return _axes.TryGetValue(axisName, out v) ? v : 0f; }

		// The host's side: what the devices report for the coming frame.
		public static void SetTouches(params Touch[] touches) { _touches = touches ?? new Touch[0]; }
		public static void SetMouseButton(int button, bool down) { _buttons[button] = down; }
		public static void SetKey(KeyCode key, bool down) { if (down) _keys.Add(key); else _keys.Remove(key); }
		public static void SetAxis(string axisName, float value) { _axes[axisName] = value; }

		internal static void EndFrame()
		{
			_keysBefore.Clear();
			_keysBefore.UnionWith(_keys);
			inputString = "";
		}
		internal static void Reset()
		{
			_touches = new Touch[0];
			for (int i = 0; i < _buttons.Length; i++)
				_buttons[i] = false;
			_keys.Clear();
			_keysBefore.Clear();
			_axes.Clear();
			mousePosition = Vector3.zero;
			inputString = "";
		}
	}
}
