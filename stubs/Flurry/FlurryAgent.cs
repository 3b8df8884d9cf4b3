// Stand-in for the Flurry analytics plugin: the analytics service cannot be reached here, so
// events are dropped.
using System.Collections.Generic;
using UnityEngine;

public class FlurryAgent
{
	static readonly FlurryAgent _instance = new FlurryAgent();

	public static FlurryAgent Instance
	{
		get { return _instance; }
	}

	public void logEvent(string eventName) { }
	public void logEvent(string eventName, Dictionary<string, string> parameters) { }
}

// The component that would start the analytics session with ApiKey.
public class FlurryScript : MonoBehaviour
{
	public string ApiKey;
}
