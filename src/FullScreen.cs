/*
 * Re-applies the full-screen resolution when full screen turns on, or some calls after the screen
 * resolution changes.
 */
using UnityEngine;

public static class FullScreen {
	static bool previousFullscreen = false;
	static Resolution previousResolution;
	
	public static void CheckFullScreen() {
		Resolution currentResolution = Screen.currentResolution;
		
		if (previousResolution.height != currentResolution.height || previousResolution.width != currentResolution.width)
			counter = 4;
		
		if (Screen.fullScreen && (!previousFullscreen || counter == 1)) {
			Screen.SetResolution (currentResolution.width, currentResolution.height, true);
		}
		
		previousFullscreen = Screen.fullScreen;
		previousResolution = currentResolution;
		counter = Mathf.Max(0, counter - 1);
	}
	
	static int counter = 0;
}
