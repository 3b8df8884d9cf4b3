/*
 * Fills the base manager's camera lists: main and star cameras are external, and device cameras
 * repeat them plus the HUD camera.
 */
using System.Collections.Generic;
using Evrerel.SolarWalk;
using UnityEngine;

public class SceneCameraManager : BaseCameraManager
{
	void Awake ()
	{
		_externalCameras = new List<Camera>();

		if (MainCamera)
			_externalCameras.Add(MainCamera.camera);
		
		if (StarCamera)
			_externalCameras.Add(StarCamera.camera);

		_deviceCameras = new List<Camera>(_externalCameras);
		
		if (HudCamera)
			_deviceCameras.Add(HudCamera.camera);
	}
}
