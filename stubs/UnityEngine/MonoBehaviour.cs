// Stand-in for the engine (Unity): MonoBehaviour messages, coroutines and Invoke, and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }
	public class WaitForEndOfFrame : YieldInstruction { }
	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public partial class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal float wakeTime;
		internal bool endOfFrame, done;
		internal Coroutine waitingFor;
		internal object waitingObject;
	}

	public partial class MonoBehaviour : Behaviour
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
		internal readonly List<Coroutine> _coroutines = new List<Coroutine>();
		internal readonly List<(string method, float time)> _invokes = new List<(string, float)>();

		internal static MethodInfo FindMethod(Type type, string name)
		{
			MethodInfo m;
			if (_methods.TryGetValue((type, name), out m))
				return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(Flags | BindingFlags.DeclaredOnly).Where(x => x.Name == name && x.GetParameters().Length <= 1)
					.OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			_methods[(type, name)] = m;
			return m;
		}

		// Calls a message by name; returns whether this behaviour has it.
		internal bool Receive(string name, object value)
		{
			var m = FindMethod(GetType(), name);
			if (m == null)
				return false;
			Call(m, value);
			return true;
		}
		internal void Message(string name)
		{
			var m = FindMethod(GetType(), name);
			if (m != null)
				Call(m, null);
		}
		void Call(MethodInfo m, object value)
		{
			var args = m.GetParameters().Length == 0 ? null : new[] { value };
			object result;
			try
			{
				result = m.Invoke(this, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return;
			}
			// Here any message that returns IEnumerator runs as a coroutine, Awake included; Unity
			// does not allow that for Awake.
			if (result is IEnumerator && m.ReturnType == typeof(IEnumerator))
				StartCoroutine((IEnumerator)result);
		}

		internal override void OnAwake() { Message("Awake"); }
		internal override void OnEnabled() { Message("OnEnable"); }
		internal override void OnDisabled()
		{
			Message("OnDisable");
			foreach (var c in _coroutines)
				c.done = true;
			_coroutines.Clear();
		}
		internal override void OnDestroyed()
		{
			Message("OnDestroy");
			_invokes.Clear();
		}

		/// <summary>
		/// This starts even on an inactive object; Unity logs an error there instead.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine { owner = this };
			c.stack.Push(routine);
			_coroutines.Add(c);
			Engine.Advance(c);
			return c;
		}

		public void Invoke(string methodName, float time) { _invokes.Add((methodName, Time.time + time)); }

		internal void RunInvokes()
		{
			for (int i = 0; i < _invokes.Count; i++)
			{
				var inv = _invokes[i];
				if (inv.time > Time.time + 1e-5f)
					continue;
				_invokes.RemoveAt(i--);
				Message(inv.method);
			}
		}
	}
}
