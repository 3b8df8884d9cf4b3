// Stand-in for the engine (Unity): GameObject, Component, Behaviour and the Transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public partial class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		bool _activeSelf = true;
		internal bool _dontDestroy;
		internal bool _asset = Engine.BuildingAsset;
		/// <summary>
		/// A plain field with no range check here; Unity rejects layers outside 0 to 31.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string is accepted as a tag here; Unity throws for a tag that is not defined.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			AddInternal(new Transform());
			if (!_asset)
				Engine.Register(this);
			foreach (var t in components)
				AddComponent(t);
		}
		GameObject(string name, bool bare) { this.name = name; _asset = false; }

		public Transform transform { get { return (Transform)_components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy
		{
			get { return _activeSelf && !_destroyed && !_asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
				return;
			var before = Hierarchy().Where(g => g.activeInHierarchy).ToList();
			_activeSelf = value;
			foreach (var g in Hierarchy())
			{
				bool now = g.activeInHierarchy;
				if (now && !before.Contains(g))
					g.OnBecameActive();
				else if (!now && before.Contains(g))
					g.OnBecameInactive();
			}
		}

		internal IEnumerable<GameObject> Hierarchy()
		{
			yield return this;
			foreach (var c in transform._children.ToList())
				foreach (var g in c.gameObject.Hierarchy())
					yield return g;
		}

		void OnBecameActive()
		{
			foreach (var c in _components.ToList())
				if (c is Behaviour)
					((Behaviour)c).Activate();
		}
		void OnBecameInactive()
		{
			foreach (var c in _components.ToList())
				if (c is Behaviour)
					((Behaviour)c).Deactivate();
		}
		internal void ActivateIfNeeded()
		{
			foreach (var g in Hierarchy().ToList())
				if (g.activeInHierarchy)
					g.OnBecameActive();
		}

		void AddInternal(Component c)
		{
			c._gameObject = this;
			_components.Add(c);
		}

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			AddInternal(c);
			if (activeInHierarchy && c is Behaviour)
				((Behaviour)c).Activate();
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component[] GetComponents(Type type) { return Typed(_components.Where(c => type.IsInstanceOfType(c) && !c._destroyed), type); }
		public T[] GetComponents<T>() { return (T[])(object)GetComponents(typeof(T)); }
		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var all = Hierarchy().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g._components);
			return Typed(all.Where(c => type.IsInstanceOfType(c) && !c._destroyed), type);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return (T[])(object)GetComponentsInChildren(typeof(T), includeInactive); }
		public Component GetComponentInParent(Type type)
		{
			for (var t = transform; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		internal static Component[] Typed(IEnumerable<Component> items, Type type)
		{
			var list = items.ToArray();
			if (!typeof(Component).IsAssignableFrom(type))
				type = typeof(Component);
			var result = Array.CreateInstance(type, list.Length);
			Array.Copy(list, result, list.Length);
			return (Component[])result;
		}

		// Finds an active object by name, or by a path such as "/a/b" from a root.
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			var parts = name.Split('/');
			bool rooted = name.StartsWith("/");
			var first = rooted ? parts[1] : parts[0];
			var rest = string.Join("/", parts.Skip(rooted ? 2 : 1));
			foreach (var g in Engine.GameObjects().ToList())
			{
				if (g.name != first || !g.activeInHierarchy || (rooted && g.transform.parent != null))
					continue;
				var t = rest.Length == 0 ? g.transform : g.transform.Find(rest);
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (var c in _components.ToList())
				if (c is MonoBehaviour && !c._destroyed)
					received |= ((MonoBehaviour)c).Receive(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored and every object gets DontRequireReceiver, so
			// nothing is logged when no component receives; Unity logs an error in that case under
			// RequireReceiver.
			for (var t = transform; t != null; t = t.parent)
				t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}

		internal GameObject CloneHierarchy(Dictionary<object, object> map, Transform parent)
		{
			var copy = new GameObject(name, true) { layer = layer, tag = tag, _activeSelf = _activeSelf };
			map[this] = copy;
			foreach (var c in _components)
			{
				var nc = c is Transform ? new Transform() : (Component)Activator.CreateInstance(c.GetType());
				copy.AddInternal(nc);
				map[c] = nc;
			}
			var t = copy.transform;
			t._localPosition = transform._localPosition;
			t._localRotation = transform._localRotation;
			t._localScale = transform._localScale;
			Engine.Register(copy);
			foreach (var child in transform._children)
				child.gameObject.CloneHierarchy(map, t);
			if (parent != null)
			{
				t._parent = parent;
				parent._children.Add(t);
			}
			return copy;
		}

		internal override void DestroyNow()
		{
			if (_destroyed)
				return;
			foreach (var child in transform._children.ToList())
				child.gameObject.DestroyNow();
			foreach (var c in _components.ToList())
			{
				if (c is Behaviour)
					((Behaviour)c).Teardown();
				c._destroyed = true;
			}
			if (transform._parent != null)
				transform._parent._children.Remove(transform);
			base.DestroyNow();
			Engine.Unregister(this);
		}

		// Old engine shortcuts.
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
	}

	public partial class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject == null ? null : _gameObject.transform; } }
		public override string name { get { Alive(); return _gameObject == null ? base.name : _gameObject.name; } set { if (_gameObject != null) _gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }

		internal override void DestroyNow()
		{
			// Destroying a Transform is skipped without a word here; Unity logs an error that this
			// is not permitted.
			if (_destroyed || this is Transform)
				return;
			if (this is Behaviour)
				((Behaviour)this).Teardown();
			base.DestroyNow();
			gameObject._components.Remove(this);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
	}

	public partial class Behaviour : Component
	{
		bool _enabled = true;
		internal bool _awoken, _started, _live;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				if (gameObject == null || !gameObject.activeInHierarchy || !_awoken)
					return;
				if (value)
					Enable();
				else
					Disable();
			}
		}

		internal void Activate()
		{
			if (!_awoken)
			{
				_awoken = true;
				OnAwake();
			}
			if (_enabled && !_live && !_destroyed)
				Enable();
		}
		internal void Deactivate()
		{
			if (_live)
				Disable();
		}
		void Enable()
		{
			_live = true;
			OnEnabled();
			if (!_started)
				Engine.ScheduleStart(this);
		}
		void Disable()
		{
			_live = false;
			OnDisabled();
		}
		internal void Teardown()
		{
			if (_live)
				Disable();
			if (_awoken)
				OnDestroyed();
		}
		internal virtual void OnAwake() { }
		internal virtual void OnEnabled() { }
		internal virtual void OnDisabled() { }
		internal virtual void OnDestroyed() { }
	}

	public partial class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition = Vector3.zero;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}
		public void SetParent(Transform value, bool worldPositionStays = true)
		{
			if (value == _parent)
				return;
			var pos = position;
			var rot = rotation;
			var scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			if (_parent != null)
				_parent._children.Remove(this);
			_parent = value;
			if (value != null)
				value._children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				var ps = _parent == null ? Vector3.one : _parent.lossyScale;
				_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			bool isActive = gameObject.activeInHierarchy;
			if (isActive != wasActive)
				foreach (var g in gameObject.Hierarchy().ToList())
					if (isActive)
						g.ActivateIfNeeded();
					else
						foreach (var c in g._components)
							if (c is Behaviour)
								((Behaviour)c).Deactivate();
		}
		static float Div(float a, float b) { return b == 0 ? a : a / b; }

		public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount { get { return _children.Count; } }
		public Transform GetChild(int index) { return _children[index]; }
		public IEnumerator GetEnumerator() { return _children.ToList().GetEnumerator(); }

		// Finds a descendant by name or by a relative path "a/b", active or not.
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				if (part.Length == 0)
					continue;
				t = t._children.FirstOrDefault(c => c.name == part);
				if (t == null)
					return null;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var m = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
				return _parent == null ? m : _parent.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 lossyScale
		{
			get
			{
				var s = _localScale;
				for (var p = _parent; p != null; p = p._parent)
					s = Vector3.Scale(s, p._localScale);
				return s;
			}
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var dir = worldPosition - position;
			if (dir != Vector3.zero)
				rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
