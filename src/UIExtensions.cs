using System;
using UnityEngine;

public static class UIExtensions
{
	public static void SetLayerRecursively(this GameObject obj, int layer)
	{
		Utils.SetLayerRecursively(obj, layer);
	}

	// Raises an event that may have no subscribers.
	public static void Raise(this Action a)
	{
		if (a != null)
			a();
	}

	public static void Raise<T>(this Action<T> a, T value)
	{
		if (a != null)
			a(value);
	}
}
