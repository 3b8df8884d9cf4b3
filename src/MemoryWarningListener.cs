/*
 * On a memory warning message, unloads unreferenced assets and forces a garbage collection.
 */
using System;
using UnityEngine;

public class MemoryWarningListener : MonoBehaviour
{
	public void WarningCallback(string msg)
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
}
