using UnityEngine;

/// <summary>
/// Build identity, and the oldest version of the app ever installed on this device (kept in
/// PlayerPrefs from the first run on).
/// </summary>
public static class Versions
{
	public const string BundleId = "com.example.viewer";
	public const string Version = "3.0.0";
	public const string GitHash = "0000000";

	public static System.Version OldestVersion
	{
		get
		{
			if (!PlayerPrefs.HasKey("OldestVersion"))
			{
				PlayerPrefs.SetString("OldestVersion", Version);
				PlayerPrefs.Save();
			}
			return new System.Version(PlayerPrefs.GetString("OldestVersion"));
		}
	}
}
