using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Interface
{
/// <summary>
/// Turns the engine's touches (or the mouse when there are none) into the input hooks of the
/// enabled Controls. A touch goes to the front-most control under it that takes input, and stays
/// with it until it ends: OnBegin, OnMove while dragging, then at release OnSlide when the finger
/// was still moving (a fling), OnClick when it never dragged, and OnEnd. Two fingers give OnMove2,
/// a right-button drag OnMoveRight and the scroll wheel OnWheel.
/// </summary>
public static class MouseManager
{
	// A press that moves this many pixels from where it began is a drag, not a tap.
	const float DragThreshold = 8f;

	class Track
	{
		public Control target;
		public Vector2 start, last, lastDelta;
		public float lastDt;
		public bool moved, gesture;
	}

	static readonly List<Control> _controls = new List<Control>();
	static readonly Dictionary<int, Track> _tracks = new Dictionary<int, Track>();
	static Track _right;
	static Vector2 _rightLast;

	public static void Register(Control c)
	{
		if (!_controls.Contains(c))
			_controls.Add(c);
	}

	public static void Unregister(Control c)
	{
		_controls.Remove(c);
		foreach (var t in _tracks.Values)
			if (t.target == c)
				t.target = null;
		if (_right != null && _right.target == c)
			_right = null;
	}

	public static void UnregisterAll()
	{
		_controls.Clear();
		_tracks.Clear();
		_right = null;
	}

	static bool TakesInput(Control c)
	{
		if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || !c.MouseControl)
			return false;
		// A control that handles no press passes it on to the control behind; a panel covers
		// what lies behind it.
		var type = c.GetType();
		bool takes;
		if (!_handles.TryGetValue(type, out takes))
		{
			takes = typeof(Panel).IsAssignableFrom(type) || type.GetMethods()
				.Any(m => _hooks.Contains(m.Name) && m.DeclaringType != typeof(Control));
			_handles[type] = takes;
		}
		return takes;
	}

	static readonly string[] _hooks = { "OnBegin", "OnClick", "OnMove", "OnSlide", "OnWheel", "OnMove2", "OnMoveRight" };
	static readonly Dictionary<System.Type, bool> _handles = new Dictionary<System.Type, bool>();

	// The order controls are drawn in under one root: a control after its parent, and after an
	// earlier sibling with all that sibling holds, as a panel opened later lies over those before
	// it. Controls under different roots compare by their depth in the hierarchy.
	static int DrawOrder(Transform a, Transform b)
	{
		var pa = Ancestry(a);
		var pb = Ancestry(b);
		int i = 0;
		while (i < pa.Count && i < pb.Count && pa[i] == pb[i])
			i++;
		if (i == 0 || i == pa.Count || i == pb.Count)
			return pa.Count.CompareTo(pb.Count);
		return SiblingIndex(pa[i]).CompareTo(SiblingIndex(pb[i]));
	}

	// The transforms from the root down to t.
	static List<Transform> Ancestry(Transform t)
	{
		var path = new List<Transform>();
		for (; t != null; t = t.parent)
			path.Insert(0, t);
		return path;
	}

	static int SiblingIndex(Transform t)
	{
		int i = 0;
		while (t.parent.GetChild(i) != t)
			i++;
		return i;
	}

	// The front-most control under the point: the last drawn, then the nearest to the camera, then
	// the smallest; only those that also pass, when it is given.
	public static Control ControlAt(Vector2 pos, System.Func<Control, bool> also = null)
	{
		return _controls.Where(c => TakesInput(c) && (also == null || also(c)) && c.ScreenPixelRect.Contains(pos))
			.OrderByDescending(c => c.transform, Comparer<Transform>.Create(DrawOrder))
			.ThenBy(c => c.transform.position.z)
			.ThenBy(c => c.ScreenPixelRect.width * c.ScreenPixelRect.height)
			.FirstOrDefault();
	}

	// A drag that starts on a control which cannot scroll moves the scrollable control around it.
	static Control ScrollableAround(Control c)
	{
		if (c.IsScrollable())
			return c;
		for (var t = c.transform.parent; t != null; t = t.parent)
		{
			var p = t.GetComponent<Control>();
			if (p != null && p.IsScrollable() && TakesInput(p))
				return p;
		}
		return c;
	}

	public static void Update()
	{
		var touches = Input.touches;
		if (touches.Length == 0)
			touches = MouseTouches();
		float dt = Time.deltaTime;

		foreach (var t in touches)
		{
			Track tr;
			_tracks.TryGetValue(t.fingerId, out tr);
			if (t.phase == TouchPhase.Began || tr == null)
			{
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
					continue;
				tr = new Track { start = t.position, last = t.position, target = ControlAt(t.position) };
				_tracks[t.fingerId] = tr;
				if (tr.target != null)
					tr.target.OnBegin(t.position);
				continue;
			}
			var delta = t.position - tr.last;
			tr.last = t.position;
			if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
			{
				_tracks.Remove(t.fingerId);
				var c = tr.target;
				if (c == null)
					continue;
				if (tr.moved && !tr.gesture && tr.lastDelta.sqrMagnitude > 1f && t.phase == TouchPhase.Ended)
					c.OnSlide(t.position, tr.lastDelta, tr.lastDt);
				if (!tr.moved && !tr.gesture && t.phase == TouchPhase.Ended)
					c.OnClick(t.position);
				c.OnEnd();
				continue;
			}
			tr.lastDelta = delta;
			tr.lastDt = dt;
			if (!tr.moved && (t.position - tr.start).magnitude >= DragThreshold)
			{
				tr.moved = true;
				var s = tr.target != null ? ScrollableAround(tr.target) : null;
				if (s != tr.target)
				{
					tr.target.OnEnd();
					tr.target = s;
					s.OnBegin(tr.start);
				}
			}
			if (tr.moved && !tr.gesture && tr.target != null && _tracks.Count == 1 && delta != Vector2.zero)
				tr.target.OnMove(t.position, delta);
		}

		TwoFingers(touches);
		RightDrag();
		Wheel();
	}

	static void TwoFingers(Touch[] touches)
	{
		var live = touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled && _tracks.ContainsKey(t.fingerId)).Take(2).ToArray();
		if (live.Length < 2)
			return;
		var first = _tracks[live[0].fingerId];
		var second = _tracks[live[1].fingerId];
		var pos = new[] { live[0].position, live[1].position };
		// A button takes no gesture: it lets go of the press, and the finger moves on to the
		// control behind it.
		foreach (var tr in new[] { first, second })
			if (!tr.gesture && tr.target is Button)
			{
				tr.target.OnMove2(pos, new Vector2[2]);
				tr.target = ControlAt(tr.start, c => !(c is Button));
				if (tr.target != null)
					tr.target.OnBegin(tr.start);
			}
		first.gesture = second.gesture = true;
		var target = first.target ?? second.target;
		if (target == null)
			return;
		var delta = new[] { first.lastDelta, second.lastDelta };
		if (live[0].phase == TouchPhase.Began)
			delta[0] = Vector2.zero;
		if (live[1].phase == TouchPhase.Began)
			delta[1] = Vector2.zero;
		target.OnMove2(pos, delta);
		first.lastDelta = second.lastDelta = Vector2.zero;
	}

	// The left mouse button acts as finger 0.
	static bool _mouseDown;
	static Touch[] MouseTouches()
	{
		bool down = Input.GetMouseButton(0);
		if (!down && !_mouseDown)
			return new Touch[0];
		var phase = down && !_mouseDown ? TouchPhase.Began : (!down ? TouchPhase.Ended : TouchPhase.Moved);
		_mouseDown = down;
		return new[] { new Touch { fingerId = 0, position = (Vector2)Input.mousePosition, phase = phase } };
	}

	static void RightDrag()
	{
		Vector2 pos = Input.mousePosition;
		if (!Input.GetMouseButton(1))
		{
			_right = null;
			return;
		}
		if (_right == null)
		{
			_right = new Track { target = ControlAt(pos) };
			_rightLast = pos;
			return;
		}
		var delta = pos - _rightLast;
		_rightLast = pos;
		if (_right.target != null && delta != Vector2.zero)
			_right.target.OnMoveRight(pos, delta);
	}

	static void Wheel()
	{
		float dy = Input.GetAxis("Mouse ScrollWheel");
		if (dy == 0)
			return;
		var c = ControlAt(Input.mousePosition);
		if (c != null)
			c.OnWheel(dy);
	}
}

/// <summary>
/// Hardware keys: the back key (Escape, Android back) raises BackPressed.
/// </summary>
public static class HardwareInputManager
{
	public static event System.Action BackPressed;

	public static void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && BackPressed != null)
			BackPressed();
	}
}
}
