/*
 * Subclasses FlurryScript and sets its ApiKey in the constructor.
 */
using UnityEngine;

public class SolarFlurry : FlurryScript {
	public SolarFlurry()
	{
		ApiKey="FLURRY_API_KEY";
	}
}
