using System;
using UnityEngine;

/// <summary>
/// Watches the screen and raises OrientationChanged when it turns between portrait and landscape.
/// </summary>
public class Orientation : MonoBehaviour
{
	public event Action OrientationChanged;

	bool _portrait;

	void Awake()
	{
		_portrait = Screen.height > Screen.width;
	}

	void Update()
	{
		bool portrait = Screen.height > Screen.width;
		if (portrait == _portrait)
			return;
		_portrait = portrait;
		if (OrientationChanged != null)
			OrientationChanged();
	}
}
