using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Store configuration: the catalogue and layout file names, and the content server. The server
/// address is a setting (environment variable SOLAR_STORE_URL); without it the server is the shipped
/// folder "stubs/StoreServer" beside Assets, read through file:// URLs.
/// </summary>
public static class TuneStore
{
	public static string ServerURL = Environment.GetEnvironmentVariable("SOLAR_STORE_URL")
		?? new Uri(Path.Combine(Path.GetDirectoryName(Application.dataPath), "stubs", "StoreServer")).AbsoluteUri;

	public static string StoreFileName { get { return "store.json"; } }
	public static string StorePrefsName { get { return "store_prefs.json"; } }

	/// <summary>Where the layout prefs are refreshed from; ends with "/".</summary>
	public static string StoreServerURL { get { return ServerURL.TrimEnd('/') + "/Store/"; } }

	/// <summary>Base of the purchased content, without a trailing "/".</summary>
	public static string StorageURL { get { return ServerURL.TrimEnd('/') + "/Storage"; } }

	/// <summary>
	/// The content version, in the download path and the version check: every product's content is
	/// at version 1.
	/// </summary>
	public static int GetProductVersion(string inappID)
	{
		return 1;
	}
}
