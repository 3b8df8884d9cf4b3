using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel
{
	/// <summary>
	/// Main-thread queue: actions and coroutines added from any thread (also the finalizer thread)
	/// run in the next Update of the hidden dispatcher object.
	/// </summary>
	public class Dispatcher : MonoBehaviour
	{
		private static Dispatcher _instance;
		private static readonly List<object> _queue = new List<object>();

		public static void EnsureDispatcher()
		{
			Utils.PersistentComponent(ref _instance);
		}

		public static void Add(Action action)
		{
			lock (_queue)
				_queue.Add(action);
		}

		public static void Add(IEnumerator coroutine)
		{
			lock (_queue)
				_queue.Add(coroutine);
		}

		void Update()
		{
			object[] items;
			lock (_queue)
			{
				items = _queue.ToArray();
				_queue.Clear();
			}
			foreach (var item in items)
			{
				if (item is Action)
					((Action)item)();
				else
					StartCoroutine((IEnumerator)item);
			}
		}
	}
}
