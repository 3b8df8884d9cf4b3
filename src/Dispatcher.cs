using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs work on the main thread: actions and coroutines queued from any thread are started in the
/// next Update of the one dispatcher object.
/// </summary>
public class Dispatcher : MonoBehaviour
{
	static Dispatcher _instance;
	static readonly Queue<object> _queue = new Queue<object>();

	public static void EnsureDispatcher()
	{
		if (_instance != null)
			return;
		var go = new GameObject("Dispatcher");
		DontDestroyOnLoad(go);
		_instance = go.AddComponent<Dispatcher>();
	}

	public static void Add(Action action)
	{
		lock (_queue)
			_queue.Enqueue(action);
	}

	public static void Add(IEnumerator routine)
	{
		lock (_queue)
			_queue.Enqueue(routine);
	}

	void Update()
	{
		while (true)
		{
			object work;
			lock (_queue)
			{
				if (_queue.Count == 0)
					return;
				work = _queue.Dequeue();
			}
			if (work is Action)
				((Action)work)();
			else
				StartCoroutine((IEnumerator)work);
		}
	}
}
