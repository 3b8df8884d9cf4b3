// Stand-in for the engine (Unity): the base of every engine object, with copying, destruction and look-up.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class MissingReferenceException : System.Exception
	{
		public MissingReferenceException(string message) : base(message) { }
	}

	/// <summary>
	/// Unity's HideFlags also has None, DontSaveInEditor, NotEditable, DontSaveInBuild,
	/// DontUnloadUnusedAsset and HideAndDontSave, which this stub leaves out.
	/// </summary>
	public enum HideFlags { HideInHierarchy = 1, HideInInspector = 2, DontSave = 52 }

	public partial class Object
	{
		static int _nextId;
		int _id = ++_nextId;
		internal bool _destroyed;
		string _name = "";

		public virtual string name { get { Alive(); return _name; } set { _name = value ?? ""; } }

		// A destroyed object's members can't be read, as in the engine.
		internal void Alive()
		{
			if (_destroyed)
				throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
		}
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return _id; }
		public override int GetHashCode() { return _id; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && _destroyed); }
		public override string ToString() { return _destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
				return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// Copies an object the way the engine does: a GameObject with its children and components,
		// references inside the copied hierarchy pointing at the copies; an asset (material, mesh, ...) by value.
		public static Object Instantiate(Object original)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var go = original as GameObject;
			var comp = original as Component;
			if (comp != null)
				go = comp.gameObject;
			if (go == null)
			{
				var copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var clone = go.CloneHierarchy(map, null);
			clone.name = go.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component)
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
			clone.ActivateIfNeeded();
			return comp != null ? (Object)map[comp] : clone;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var o = Instantiate(original);
			var t = o is GameObject ? ((GameObject)o).transform : o is Component ? ((Component)o).transform : null;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return o;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		protected internal virtual Object CloneAsset()
		{
			var copy = (Object)MemberwiseClone();
			copy._id = ++_nextId;
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
			for (var t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.DeclaringType == typeof(Transform) || f.IsInitOnly)
						continue;
					// Any public field counts as serialized here, whatever its type, while Unity
					// skips a public field of a type it cannot serialize, such as a Dictionary,
					// and so does not copy it.
					bool serialized = f.IsPublic && !f.IsNotSerialized || f.IsDefined(typeof(SerializeField), true);
					if (!engineType && !serialized)
						continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		static object Remap(object value, Dictionary<object, object> map)
		{
			object mapped;
			if (value == null)
				return null;
			if (map.TryGetValue(value, out mapped))
				return mapped;
			// Each copy gets arrays of its own, as the engine's copy does.
			if (value is Array)
			{
				var a = (Array)((Array)value).Clone();
				if (value.GetType().GetElementType().IsSubclassOf(typeof(Object)))
					for (int i = 0; i < a.Length; i++)
						a.SetValue(Remap(a.GetValue(i), map), i);
				return a;
			}
			var type = value.GetType();
			if (value is IList && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value)
					l.Add(Remap(item, map));
				return l;
			}
			// Any other reference, such as an instance of a [Serializable] class, is shared with
			// the original in this stub, while Unity serializes such a field by value, so its copy
			// gets an instance of its own.
			return value;
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (obj == null)
				return;
			Engine.ScheduleDestroy(obj, t);
		}
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DestroyImmediate(Object obj) { if (obj != null) obj.DestroyNow(); }
		internal virtual void DestroyNow() { _destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go != null)
				go.transform.root.gameObject._dontDestroy = true;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = Engine.AllObjects().Where(o => type.IsInstanceOfType(o)).ToArray();
			var result = Array.CreateInstance(type, found.Length);
			Array.Copy(found, result, found.Length);
			return (Object[])result;
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
