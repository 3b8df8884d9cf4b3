/*
 * Builds the help and about pages shown in a WebView and handles clicks on their links.
 * LoadHtmlFromTemplate reads a template, fills its fixed %NAME% placeholders, then replaces each
 * %%KEY%% with its localized text. OnUrlLoading matches the last path segment of a clicked address
 * against a link table built on first use. It then opens the mapped address, or a support e-mail
 * whose body comes from GetSupportMailBody.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Evrerel.Interface;

public class HtmlProvider
{
	/// <summary>
	/// SearchName is compared with the clicked address's file name; LogName is only written to the
	/// log.
	/// </summary>
	private class LinkItem
	{
		public LinkItem(string searchName, string url, string logName)
		{
			SearchName = searchName;
			Url = url;
			LogName = logName;
		}

		public string SearchName { get; private set; }
		public string Url { get; private set; }
		public string LogName { get; private set; }
	}

	#region private fields

	/// <summary>
	/// Null until the first OnUrlLoading call fills it.
	/// </summary>
	private LinkItem[] _links;

	#endregion

	#region public methods

	/// <summary>
	/// One "label: value" line per property; padded labels give lines such as "Version : ...".
	/// </summary>
	public string GetSupportMailBody()
	{
		string versionString = GetVersionString();

		var sbody = new StringBuilder();
		sbody.AppendFormat("{0}: {1}\n", "OS", UnityEngine.SystemInfo.operatingSystem);
		sbody.AppendFormat("{0}: {1}\n", "Model", UnityEngine.SystemInfo.deviceModel);
		sbody.AppendFormat("{0}: {1}\n", "Version ", versionString);
		sbody.AppendFormat("{0}: {1}\n", "Quality ", Evrerel.Device.Quality);
		sbody.AppendFormat("{0}: {1}\n", "System Memory Size", UnityEngine.SystemInfo.systemMemorySize);
		sbody.AppendFormat("{0}: {1}\n", "Graphics Memory Size", UnityEngine.SystemInfo.graphicsMemorySize);
		sbody.AppendFormat("{0}: {1}\n", "Graphics Device ID", UnityEngine.SystemInfo.graphicsDeviceID);
		sbody.AppendFormat("{0}: {1}\n", "Graphics Device Vendor ID", UnityEngine.SystemInfo.graphicsDeviceVendorID);
		sbody.AppendFormat("{0}: {1}\n", "Graphics API Version", UnityEngine.SystemInfo.graphicsDeviceVersion);
		sbody.AppendFormat("{0}: {1}\n", "Graphics PixelFillrate", UnityEngine.SystemInfo.graphicsPixelFillrate);
		sbody.AppendFormat("{0}: {1}\n", "Graphics ShaderLevel", UnityEngine.SystemInfo.graphicsShaderLevel);
		sbody.AppendFormat("{0}: {1}\n", "Graphics ComputeShaders", UnityEngine.SystemInfo.supportsComputeShaders);
		sbody.AppendFormat("{0}: {1}\n", "Graphics RenderTextures", UnityEngine.SystemInfo.supportsRenderTextures);

		return sbody.ToString();
	}

	public string GetVersionString()
	{
		// Bundle id, version and hash, joined by single spaces.
		return String.Format("{0} {1} {2}", Versions.BundleId, Versions.Version, Versions.GitHash);
	}

	public string LoadHtmlFromTemplate(WebView webView, string template)
	{
		// Template "help" reads <LocalHtmlPath>/About/help.html.
		var htmlPath = webView.LocalHtmlPath() + "/About/" + template + ".html";

		string body = webView.ReadTextLocalHtmlResource(htmlPath);

		string css = "About/starabout_iphone";
		body = body.Replace("%CSS_TAG%", css);

		float scale = Utils.PixelScale(1);
		// A pixel scale of 2 or more picks the "@2x" variants: "green@2x" here and the same suffix
		// for %screenscale%.
		string nightModeColorName = String.Format("{0}{1}", "green", (scale >= 2) ? "@2x" : string.Empty);

		// update the text
		string versionString = GetVersionString();

		body = body.Replace("%screenscale%", (scale >= 2) ? "@2x" : string.Empty);
		body = body.Replace("%nightmode%", nightModeColorName);
		body = body.Replace("%video_height%", "320");
		body = body.Replace("%video_width%", "320");
		body = body.Replace("%SOLAR_WALK_VERSION%", versionString);
		// Runs after the fixed replacements, so placeholders inside localized text stay as
		// written.
		body = TranslateHtmlBody(body);

		return body;
	}

	public bool OnUrlLoading(WebView who, string url)
	{
		LoadLinks();

		// Only the part after the last separator counts: "pages/http.esa" gives "http.esa".
		string filename = Path.GetFileName(url);

		var linkItem = _links.FirstOrDefault(link => link.SearchName == filename);
		if (linkItem != null)
		{
			UnityEngine.Debug.Log("HelpViewScript.OnUrlLoading: " + linkItem.LogName);
			UnityEngine.Application.OpenURL(linkItem.Url);
		}
		else if (filename == "mailto")
		{
			UnityEngine.Debug.Log("HelpViewScript.OnUrlLoading: go to mail");
			Sharing.Instance.ShareEmail(GetSupportMailBody(), null, "Support", "support@vendor.example");
		}
		else
		{
			// True only when the name matches neither a link nor "mailto"; handled clicks return
			// false.
			return true;
		}
		return false;
	}

	#endregion

	#region private methods

	private string TranslateHtmlBody(string body)
	{
		int start = 0;
		string src = body;

		while (start < src.Length)
		{
			int idx = src.IndexOf("%%", start);
			if (idx == -1)
				break;
			// The search for the closing marker begins past the opening one, so the two never
			// overlap: "%%%" holds no pair, and "%%%%" is an empty key.
			start = idx + 2;

			int idx2 = src.IndexOf("%%", start);
			// An opening marker with no closing one ends translation and leaves the rest of the
			// text as is.
			if (idx2 == -1)
				break;

			// Scanning restarts from 0 because Replace changes the string's length and swaps every
			// copy of the key at once. Example: "a %%HI%% b" finds markers at 2 and 6 and the key
			// "HI".
			start = 0;
			string whole = src.Substring(idx, idx2 - idx + 2);
			string repl = src.Substring(idx + 2, idx2 - idx - 2);
			src = src.Replace(whole, Localization.Localize(repl));
		}
		return src;
	}

	private void LoadLinks()
	{
		if (_links == null)
		{
			// Built once, so the localized first entry keeps the language that was in effect at
			// first use.
			_links = new[]
				{
					new LinkItem("http.spectrum", Localization.Localize("HELP_SPECTRUM_WIKI"), "SpectrumWiki"),
					new LinkItem("http.solarwalk", "http://ad.apps.fm/SOLARWALK_LINK_ID", "SolarWalk"),
					new LinkItem("http.geowalk", "http://ad.apps.fm/GEOWALK_LINK_ID", "GeoWalk"),
					new LinkItem("http.midenix", "http://vendor.example", "Evrerel"),
					new LinkItem("http.esa", "http://www.esa.int", "ESA"),
					new LinkItem("http.eso", "http://www.eso.org", "ESO"),
					new LinkItem("http.twitter", "http://twitter.com/starwalk", "Twitter"),
					new LinkItem("http.facebook", "http://www.facebook.com/StarWalkApp", "Facebook"),
					new LinkItem("http.music", "https://play.google.com/store/music/album/Astropilot_Star_Walk?id=Buf5lrmg4sng66n4cipiasxbvpu", "Music"),
					new LinkItem("http.starwalk", "http://ad.apps.fm/STARWALK_LINK_ID", "StarWalk"),
					new LinkItem("http.appstore", "itms-apps://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=APP_STORE_ID", "AppStore"),
					new LinkItem("http.kidsastronomy", "http://kidsastronomy.com", "KidsAstronomy"),
					new LinkItem("http.universetoday", "http://universetoday.com", "UniverseToday"),
					new LinkItem("http.dinowalk", "http://ad.apps.fm/DINOWALK_LINK_ID", "DinoWalk"),
					new LinkItem("http.skylive", "http://ad.apps.fm/SKYLIVE_LINK_ID", "SkyLive"),
					new LinkItem("http.subscribe", "http://vendor.example/signup.html", "Subscribe"),
					new LinkItem("http.googleplay", "market://details?id=com.example.StarWalk", "GooglePlay"),
				};
		}
	}
	#endregion
}
