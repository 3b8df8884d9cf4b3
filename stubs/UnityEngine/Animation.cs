// Stand-in for the engine (Unity): legacy Animation with clips, curves bound by reflection to fields by
// path, and AnimationEvents sent as messages; sampled once a frame after Update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	public partial class AnimationCurve
	{
		List<Keyframe> _keys;
		public AnimationCurve(params Keyframe[] keys) { _keys = keys.OrderBy(k => k.time).ToList(); }
		public Keyframe[] keys { get { return _keys.ToArray(); } set { _keys = value.OrderBy(k => k.time).ToList(); } }
		public int length { get { return _keys.Count; } }
		public Keyframe this[int index] { get { return _keys[index]; } }

		/// <summary>
		/// Here a key at a time that already has a key is added anyway, and its index is returned.
		/// Unity instead leaves the curve unchanged and returns -1.
		/// </summary>
		public int AddKey(Keyframe key)
		{
			_keys.Add(key);
			_keys = _keys.OrderBy(k => k.time).ToList();
			return _keys.FindIndex(k => k.time == key.time);
		}

		// Cubic Hermite between the keys, clamped outside them.
		public float Evaluate(float time)
		{
			if (_keys.Count == 0)
				return 0f;
			if (time <= _keys[0].time)
				return _keys[0].value;
			if (time >= _keys[_keys.Count - 1].time)
				return _keys[_keys.Count - 1].value;
			int i = 1;
			while (_keys[i].time < time)
				i++;
			Keyframe a = _keys[i - 1], b = _keys[i];
			float dt = b.time - a.time;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}

	public partial class AnimationEvent
	{
		public string functionName { get; set; }
		public string stringParameter { get; set; }
		public float time { get; set; }
		public AnimationState animationState { get; internal set; }
	}

	public partial class AnimationClip : Object
	{
		internal readonly List<(string path, Type type, string property, AnimationCurve curve)> _curves = new List<(string, Type, string, AnimationCurve)>();
		internal readonly List<AnimationEvent> _events = new List<AnimationEvent>();
		public WrapMode wrapMode { get; set; }
		public float length
		{
			get
			{
				float end = _curves.Count == 0 ? 0f : _curves.Max(c => c.curve.length == 0 ? 0f : c.curve[c.curve.length - 1].time);
				return _events.Count == 0 ? end : Mathf.Max(end, _events.Max(e => e.time));
			}
		}
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			_curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
			if (curve != null)
				_curves.Add((relativePath, type, propertyName, curve));
		}
		public void AddEvent(AnimationEvent evt) { _events.Add(evt); }
	}

	public partial class AnimationState
	{
		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public bool enabled { get; set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return length == 0f ? 0f : time / length; } set { time = value * length; } }
		internal Animation owner;
	}

	public partial class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> _states = new List<AnimationState>();
		readonly Queue<string> _queued = new Queue<string>();
		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }
		public bool isPlaying { get { return _states.Any(s => s.enabled); } }
		public AnimationState this[string name] { get { return _states.FirstOrDefault(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return _states.ToList().GetEnumerator(); }
		public int GetClipCount() { return _states.Count; }

		public void AddClip(AnimationClip clip, string newName)
		{
			_states.RemoveAll(s => s.name == newName);
			_states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : wrapMode, owner = this });
			if (this.clip == null)
				this.clip = clip;
		}
		public AnimationClip GetClip(string name) { var s = this[name]; return s == null ? null : s.clip; }

		public bool Play() { return clip != null && Play(_states.First(s => s.clip == clip).name); }
		public bool Play(string animation)
		{
			var state = this[animation];
			if (state == null)
				return false;
			// The states it stops are rewound; the played one goes on from its own time.
			foreach (var s in _states.Where(s => s != state && s.layer == state.layer))
			{
				s.enabled = false;
				s.time = 0f;
			}
			state.enabled = true;
			return true;
		}
		public void Stop() { _queued.Clear(); foreach (var s in _states) { s.enabled = false; s.time = 0f; } }
		// CompleteOthers starts the clip once nothing else plays; PlayNow starts it at once.
		public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers)
		{
			if (queue == QueueMode.PlayNow || !isPlaying)
				Play(animation);
			else
				_queued.Enqueue(animation);
			// A queued animation replays the named state itself, and that state is what is
			// returned. Unity creates and returns a separate queued copy of the state.
			return this[animation];
		}
		public void Stop(string name)
		{
			var s = this[name];
			if (s != null)
			{
				s.enabled = false;
				s.time = 0f;
			}
		}
		public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }
		public void Sample() { foreach (var s in _states.Where(s => s.enabled).ToList()) Apply(s, WrappedTime(s)); }

		internal override void OnAwake()
		{
			if (clip != null)
			{
				if (!_states.Any(s => s.clip == clip))
					AddClip(clip, clip.name);
				Play();
			}
		}

		internal static void StepAll(float dt)
		{
			foreach (var a in FindObjectsOfType<Animation>())
				a.Step(dt);
		}

		void Step(float dt)
		{
			foreach (var s in _states.Where(s => s.enabled).ToList())
			{
				if (!s.enabled)
					continue;
				float before = s.time;
				s.time += dt * s.speed;
				var mode = s.wrapMode == WrapMode.Default ? WrapMode.Once : s.wrapMode;
				bool ended = (mode == WrapMode.Once) && s.time >= s.length;
				Apply(s, WrappedTime(s));
				foreach (var e in s.clip._events.Where(e => e.time > before && e.time <= s.time || before == 0f && e.time == 0f).OrderBy(e => e.time).ToList())
					if (s.enabled)
						Fire(e, s);
				if (ended && s.enabled)
				{
					s.enabled = false;
					s.time = 0f;
				}
			}
			if (!isPlaying && _queued.Count > 0)
				Play(_queued.Dequeue());
		}

		static float WrappedTime(AnimationState s)
		{
			float len = s.length;
			if (len <= 0f)
				return 0f;
			switch (s.wrapMode)
			{
				case WrapMode.Loop:
					return Mathf.Repeat(s.time, len);
				case WrapMode.PingPong:
					return Mathf.PingPong(s.time, len);
				default:
					return Mathf.Clamp(s.time, 0f, len);
			}
		}

		void Fire(AnimationEvent e, AnimationState s)
		{
			e.animationState = s;
			foreach (var m in GetComponents<MonoBehaviour>())
			{
				var method = MonoBehaviour.FindMethod(m.GetType(), e.functionName);
				// A behaviour without the named method is skipped silently, and an event that
				// nobody receives does nothing here. Unity logs an error that the event has no
				// receiver.
				if (method == null)
					continue;
				var p = method.GetParameters();
				// Only a string parameter gets a value of its own here. A method taking a float,
				// int or object parameter is handed the AnimationEvent itself, where Unity passes
				// floatParameter, intParameter or objectReferenceParameter.
				object arg = p.Length == 0 ? null : p[0].ParameterType == typeof(string) ? (object)e.stringParameter : e;
				try
				{
					method.Invoke(m, p.Length == 0 ? null : new[] { arg });
				}
				catch (TargetInvocationException ex)
				{
					Debug.LogException(ex.InnerException);
				}
			}
		}

		void Apply(AnimationState s, float time)
		{
			foreach (var c in s.clip._curves)
			{
				var target = c.path.StartsWith("/") ? GameObject.Find(c.path) : c.path.Length == 0 ? gameObject : Find(c.path);
				if (target == null)
					continue;
				float value = c.curve.Evaluate(time);
				if (c.type == typeof(Material))
				{
					var r = target.GetComponent<Renderer>();
					if (r != null && r.sharedMaterial != null)
						SetMember(r.material, c.property, value);
					continue;
				}
				var comp = target.GetComponent(c.type);
				if (comp != null)
					SetMember(comp, c.property, value);
			}
		}

		GameObject Find(string path)
		{
			var t = transform.Find(path);
			return t == null ? null : t.gameObject;
		}

		// "Field", "Field.x", a Transform's "m_LocalPosition.x", or a material's "_Color.a".
		static void SetMember(object target, string property, float value)
		{
			var parts = property.Split('.');
			if (target is Material)
			{
				var mat = (Material)target;
				var col = mat.GetColor(parts[0]);
				mat.SetColor(parts[0], (Color)WithPart(col, parts.Length > 1 ? parts[1] : "a", value));
				return;
			}
			var name = parts[0];
			if (target is Transform && name.StartsWith("m_"))
				name = char.ToLowerInvariant(name[2]) + name.Substring(3);
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var type = target.GetType();
			var f = type.GetField(name, flags);
			var p = f == null ? type.GetProperty(name, flags) : null;
			if (f == null && p == null)
				return;
			object current = f != null ? f.GetValue(target) : p.GetValue(target);
			object next;
			if (parts.Length == 1)
				next = current is double ? (object)(double)value : current is int ? (object)(int)value : current is bool ? (object)(value != 0f) : value;
			else
				next = WithPart(current, parts[1], value);
			if (f != null)
				f.SetValue(target, next);
			else
				p.SetValue(target, next);
		}

		static object WithPart(object v, string part, float value)
		{
			if (v is Vector3)
			{
				var x = (Vector3)v;
				if (part == "x") x.x = value; else if (part == "y") x.y = value; else x.z = value;
				return x;
			}
			if (v is Vector2)
			{
				var x = (Vector2)v;
				if (part == "x") x.x = value; else x.y = value;
				return x;
			}
			if (v is Color)
			{
				var x = (Color)v;
				if (part == "r") x.r = value; else if (part == "g") x.g = value; else if (part == "b") x.b = value; else x.a = value;
				return x;
			}
			if (v is Quaternion)
			{
				var x = (Quaternion)v;
				if (part == "x") x.x = value; else if (part == "y") x.y = value; else if (part == "z") x.z = value; else x.w = value;
				return x;
			}
			return v;
		}
	}
}
