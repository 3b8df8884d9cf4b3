/*
 * Lazily creates one shared LegacyStoreiOS, and handles a restore message by marking a fixed list
 * of in-app entries as installed in the store provider.
 */
using UnityEngine;
using System.Collections.Generic;

public class LegacyStoreiOS
{
	static LegacyStoreiOS _instance;

	public static LegacyStoreiOS Instance
	{
		get
		{
			if (_instance == null)
				_instance = new LegacyStoreiOS();
			return _instance;
		}
	}
}

public class LegacyStoreiOSHandler : MonoBehaviour
{
	public void RestoreStoreCallback(string msg)
	{
		Debug.Log("version " + Versions.OldestVersion.ToString());

		List<string> purchaseInAppList = new List<string>()
		{
			"Satellites",
			"Moviespack",
			"Movie01",
			"Movie02",
			"Movie03",
			"Movie04",
			"Movie05",
			"Movie06",
			"Movie07",
			"Movie08"

		};

		// System.Version compares part by part, so 2.2.5 and 2.1.9 pass but 2.2.6 and 2.3 do not.
		if (Versions.OldestVersion <= new System.Version("2.2.5"))
		{
			Debug.Log("LegacyStoreRestore");
			foreach (var inAppID in purchaseInAppList)
			{
				StoreProvider.Instance.GetStoreEntryByInAppID(inAppID).State = StoreItemState.Installed;
			}
		}
	}

}
