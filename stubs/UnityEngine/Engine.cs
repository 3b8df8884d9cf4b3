// Stand-in for the engine (Unity): the player loop that the host drives a frame at a time, the object
// registry, levels and the destroy queue. Not an engine type: the host and tests call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<Behaviour> _pendingStart = new List<Behaviour>();
		static readonly List<(Object obj, float time)> _destroyQueue = new List<(Object, float)>();
		static readonly Dictionary<string, Action> _levels = new Dictionary<string, Action>();
		static readonly HashSet<string> _bundleLevels = new HashSet<string>();
		static string _levelToLoad;

		// While set, new GameObjects are assets (prefabs): outside the scene, never awake.
		public static bool BuildingAsset { get; set; }
		public static bool QuitRequested { get; internal set; }

		// A level that Application.LoadLevel can load: the builder creates its objects. A level that ships in
		// an asset bundle loads only while a loaded bundle holds it.
		public static void RegisterLevel(string name, Action build, bool inBundle = false)
		{
			_levels[name] = build;
			if (inBundle)
				_bundleLevels.Add(name);
		}

		internal static void Register(GameObject go) { _objects.Add(go); }
		internal static void Unregister(GameObject go) { _objects.Remove(go); }
		internal static IEnumerable<GameObject> GameObjects() { return _objects; }
		internal static IEnumerable<Object> AllObjects()
		{
			foreach (var g in _objects.ToList())
			{
				if (!g.activeInHierarchy)
					continue;
				yield return g;
				foreach (var c in g._components)
					if (!(c is Behaviour) || ((Behaviour)c).enabled)
						yield return c;
			}
		}

		internal static void ScheduleStart(Behaviour b) { if (!_pendingStart.Contains(b)) _pendingStart.Add(b); }
		internal static void ScheduleDestroy(Object o, float t) { _destroyQueue.Add((o, Time.time + t)); }
		internal static void ScheduleLevel(string name) { _levelToLoad = name; }

		static IEnumerable<MonoBehaviour> Live()
		{
			foreach (var g in _objects.ToList())
				foreach (var c in g._components.ToList())
				{
					var m = c as MonoBehaviour;
					if (m != null && m._live && m._started && !m._destroyed && m.gameObject.activeInHierarchy)
						yield return m;
				}
		}

		static void RunStarts()
		{
			while (_pendingStart.Count > 0)
			{
				var list = _pendingStart.ToList();
				_pendingStart.Clear();
				foreach (var b in list)
				{
					if (b._started || b._destroyed || !b._live)
						continue;
					b._started = true;
					var m = b as MonoBehaviour;
					if (m != null)
						m.Message("Start");
				}
			}
		}

		// One frame in the engine's order.
		public static void Step()
		{
			// Time moves on by one fixed step before anything runs, and FixedUpdate then runs once
			// per frame; Unity runs FixedUpdate zero or more times a frame to keep its own fixed
			// timestep.
			Time.Advance();
			RunStarts();
			// One physics step a frame.
			foreach (var m in Live())
				m.Message("FixedUpdate");
			foreach (var m in Live())
				m.Message("Update");
			foreach (var m in Live())
				m.RunInvokes();
			ResumeCoroutines(false);
			Animation.StepAll(Time.deltaTime);
			RunStarts();
			foreach (var m in Live())
				m.Message("LateUpdate");
			ResumeCoroutines(true);
			Input.EndFrame();
			RunDestroyQueue();
			if (_levelToLoad != null)
				LoadLevelNow();
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !QuitRequested; i++)
				Step();
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (var g in _objects.ToList())
				foreach (var c in g._components.OfType<MonoBehaviour>().ToList())
					foreach (var co in c._coroutines.ToList())
					{
						if (co.done || co.endOfFrame != endOfFrame || !c.gameObject.activeInHierarchy)
							continue;
						if (co.waitingFor != null && !co.waitingFor.done)
							continue;
						if (co.waitingObject != null && !IsDone(co.waitingObject))
							continue;
						if (co.wakeTime > Time.time + 1e-5f)
							continue;
						Advance(co);
					}
		}

		static bool IsDone(object o)
		{
			var p = o.GetType().GetProperty("isDone");
			return p == null || (bool)p.GetValue(o);
		}

		internal static void Advance(Coroutine co)
		{
			co.endOfFrame = false;
			co.wakeTime = 0f;
			co.waitingFor = null;
			co.waitingObject = null;
			while (co.stack.Count > 0 && !co.done)
			{
				var top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
					co.stack.Clear();
					break;
				}
				if (!more)
				{
					co.stack.Pop();
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator)
				{
					co.stack.Push((IEnumerator)y);
					continue;
				}
				// Any other non-null yield, or an AsyncOperation, holds the coroutine until its
				// isDone property, read by reflection, is true; an object with no isDone resumes
				// on the next pass. In Unity, an object that is not one of its own yield types
				// only waits a frame, whatever its properties.
				if (y is WaitForEndOfFrame)
					co.endOfFrame = true;
				else if (y is WaitForSeconds)
					co.wakeTime = Time.time + ((WaitForSeconds)y).seconds;
				else if (y is Coroutine)
					co.waitingFor = (Coroutine)y;
				else if (y != null && !(y is YieldInstruction) || y is AsyncOperation)
					co.waitingObject = y;
				return;
			}
			co.done = true;
			co.owner._coroutines.Remove(co);
		}

		static void RunDestroyQueue()
		{
			var due = _destroyQueue.Where(d => d.time <= Time.time + 1e-5f).ToList();
			foreach (var d in due)
			{
				_destroyQueue.Remove(d);
				d.obj.DestroyNow();
			}
		}

		static void LoadLevelNow()
		{
			var name = _levelToLoad;
			_levelToLoad = null;
			Action build;
			if (!_levels.TryGetValue(name, out build) || _bundleLevels.Contains(name) && !AssetBundle.HoldsScene(name))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			Unload(_objects.Where(g => g.transform.parent == null && !g._dontDestroy).ToList());
			build();
			foreach (var m in _objects.ToList().SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList())
				if (m._live)
					m.Message("OnLevelWasLoaded");
		}

		// A scene goes as the engine unloads it: every object is disabled before any is destroyed.
		static void Unload(List<GameObject> roots)
		{
			foreach (var g in roots.SelectMany(r => r.Hierarchy()).ToList())
				foreach (var b in g._components.OfType<Behaviour>().ToList())
					b.Deactivate();
			foreach (var g in roots)
				g.DestroyNow();
		}

		// Ends the running scene: every object goes, as when the player stops (tests call it between runs).
		public static void Reset()
		{
			foreach (var m in Live().ToList())
				m.Message("OnApplicationQuit");
			Unload(_objects.Where(g => g.transform.parent == null).ToList());
			_objects.Clear();
			_pendingStart.Clear();
			_destroyQueue.Clear();
			_levelToLoad = null;
			AssetBundle.UnloadAll();
			QuitRequested = false;
			Time.Reset();
			Input.Reset();
			Resources.ClearCache();
		}

		internal static void Quit()
		{
			if (QuitRequested)
				return;
			QuitRequested = true;
			foreach (var m in Live().ToList())
				m.Message("OnApplicationQuit");
		}
	}
}
