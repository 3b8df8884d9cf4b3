// Stand-in for the engine (Unity): Resources, from the files under Assets/Resources and the prefabs and
// assets that the host registers; null where nothing exists, as the engine answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public partial class TextAsset : Object
	{
		public string text { get; set; }
		public byte[] bytes { get; set; }
		public override string ToString() { return text; }
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static partial class Resources
	{
		static readonly Dictionary<string, Func<Object>> _registered = new Dictionary<string, Func<Object>>();
		static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

		// The host registers what the project's scenes and prefabs hold; the object is built once, on first load.
		public static void Register(string path, Func<Object> build) { _registered[path] = build; _cache.Remove(path); }
		// Every asset under the folder, built from its path.
		public static void RegisterFolder(string folder, Func<string, Object> build) { _folders[folder + "/"] = build; }
		static readonly Dictionary<string, Func<string, Object>> _folders = new Dictionary<string, Func<string, Object>>();
		public static void RegisterPrefab(string path, Action<GameObject> build)
		{
			Register(path, () =>
			{
				bool was = Engine.BuildingAsset;
				Engine.BuildingAsset = true;
				try
				{
					var go = new GameObject(Path.GetFileName(path));
					build(go);
					return go;
				}
				finally
				{
					Engine.BuildingAsset = was;
				}
			});
		}
		internal static void ClearCache() { _cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			Object found;
			if (!_cache.TryGetValue(path, out found) || found == null)
			{
				Func<Object> build;
				var folder = _folders.Keys.FirstOrDefault(f => path.StartsWith(f));
				found = _registered.TryGetValue(path, out build) ? build() : folder != null ? _folders[folder](path) : LoadFile(path, type);
				if (found != null)
					_cache[path] = found;
			}
			return found != null && type.IsInstanceOfType(found) ? found : null;
		}

		// Every asset of the type in the folder path, in name order.
		public static Object[] LoadAll(string path, Type type)
		{
			var dir = Path.Combine(Application.dataPath, "Resources", path);
			if (!Directory.Exists(dir))
				return new Object[0];
			return Directory.GetFiles(dir).Select(f => Path.GetFileNameWithoutExtension(f)).Distinct().OrderBy(n => n)
				.Select(n => Load(path + "/" + n, type)).Where(o => o != null).ToArray();
		}

		// A RIFF wave's length in seconds: the "data" chunk's size over the byte rate of its "fmt " chunk.
		static float WaveLength(byte[] wave)
		{
			int byteRate = 0;
			for (int at = 12; at + 8 <= wave.Length; at += 8 + (BitConverter.ToInt32(wave, at + 4) + 1 & ~1))
			{
				var id = System.Text.Encoding.ASCII.GetString(wave, at, 4);
				if (id == "fmt ")
					byteRate = BitConverter.ToInt32(wave, at + 16);
				else if (id == "data" && byteRate > 0)
					return (float)BitConverter.ToInt32(wave, at + 4) / byteRate;
			}
			return 0f;
		}

		static Object LoadFile(string path, Type type)
		{
			var dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir))
				return null;
			var name = Path.GetFileName(path);
			foreach (var file in Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f))
			{
				var ext = Path.GetExtension(file).ToLowerInvariant();
				Object o = null;
				if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
				{
					var tex = new Texture2D(2, 2);
					tex.LoadImage(File.ReadAllBytes(file));
					o = tex;
				}
				else if (ext == ".wav")
					o = new AudioClip { length = WaveLength(File.ReadAllBytes(file)) };
				else if (ext == ".ogg" || ext == ".mp3")
					o = new AudioClip();
				else if (ext == ".txt" || ext == ".json" || ext == ".xml" || ext == ".bytes" || ext == ".csv" || ext == ".html")
					o = new TextAsset { text = File.ReadAllText(file), bytes = File.ReadAllBytes(file) };
				if (o != null && type.IsInstanceOfType(o))
				{
					o.name = name;
					return o;
				}
			}
			return null;
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		/// <summary>
		/// The asset is loaded during this call; Unity loads it in the background, and the asset
		/// can be read only once the request is done.
		/// </summary>
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { frames = 1, asset = Load(path, type) }; }

		/// <summary>
		/// Frees nothing; Unity unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object asset) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}
}
