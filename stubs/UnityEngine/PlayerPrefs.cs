// Stand-in for the engine (Unity): PlayerPrefs, held in memory and saved to a file in persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static partial class PlayerPrefs
	{
		static Dictionary<string, object> _values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (_values == null)
				{
					_values = new Dictionary<string, object>();
					if (File.Exists(FilePath))
						foreach (var line in File.ReadAllLines(FilePath))
						{
							var parts = line.Split('\t');
							if (parts.Length != 3)
								continue;
							var value = Unescape(parts[2]);
							_values[Unescape(parts[0])] = parts[1] == "i" ? (object)int.Parse(value, CultureInfo.InvariantCulture)
								: parts[1] == "f" ? (object)float.Parse(value, CultureInfo.InvariantCulture) : value;
						}
				}
				return _values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s) { return s.Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\"); }

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteAll() { Values.Clear(); }

		/// <summary>
		/// Only this call writes the file, so values set without it are lost; Unity also writes
		/// PlayerPrefs to disk on its own when the application quits, which this stub never does.
		/// </summary>
		public static void Save()
		{
			File.WriteAllLines(FilePath, Values.Select(p => Escape(p.Key) + "\t" + (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t"
				+ Escape(string.Format(CultureInfo.InvariantCulture, "{0}", p.Value))));
		}
	}
}
