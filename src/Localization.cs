using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The program's strings. Each table is StreamingAssets/Localization/&lt;language&gt;/&lt;table&gt;.json,
/// a flat object of key to string; the default table is "default". A key missing from the
/// system language is looked up in English, and a key missing there too comes back unchanged.
/// </summary>
public static class Localization
{
	const string DefaultTable = "default";
	static readonly Dictionary<string, Dictionary<string, string>> _tables = new Dictionary<string, Dictionary<string, string>>();

	// Two-letter code of the system language.
	public static string systemLanguage
	{
		get
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Russian: return "ru";
				case SystemLanguage.German: return "de";
				case SystemLanguage.French: return "fr";
				case SystemLanguage.Spanish: return "es";
				case SystemLanguage.Italian: return "it";
				case SystemLanguage.Japanese: return "ja";
				case SystemLanguage.Chinese: return "zh";
				default: return "en";
			}
		}
	}

	public static string Localize(string key)
	{
		return Localize(key, DefaultTable);
	}

	public static string Localize(string key, string table)
	{
		if (key == null)
			return null;
		string value;
		if (Table(systemLanguage, table).TryGetValue(key, out value) || Table("en", table).TryGetValue(key, out value))
			return value;
		return key;
	}

	static Dictionary<string, string> Table(string language, string table)
	{
		var id = language + "/" + table;
		Dictionary<string, string> result;
		if (_tables.TryGetValue(id, out result))
			return result;
		result = new Dictionary<string, string>();
		var text = Utils.LoadTextFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, "Localization", language, table + ".json"));
		var json = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
		if (json != null)
			foreach (var pair in json)
				result[pair.Key] = pair.Value as string;
		_tables[id] = result;
		return result;
	}
}
