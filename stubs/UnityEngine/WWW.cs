// Stand-in for the engine (Unity): WWW (files and HTTP, fetched in the background), asset bundles, and the
// Android Java bridge, which does nothing on this player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public partial class WWW : IDisposable
	{
		static readonly HttpClient _http = new HttpClient();
		readonly Task<byte[]> _task;

		public string url { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			_task = Task.Run(() => Fetch(url));
		}

		static async Task<byte[]> Fetch(string url)
		{
			if (url.StartsWith("http://") || url.StartsWith("https://"))
			{
				var response = await _http.GetAsync(url);
				if (!response.IsSuccessStatusCode)
					throw new IOException((int)response.StatusCode + " " + response.ReasonPhrase);
				return await response.Content.ReadAsByteArrayAsync();
			}
			return File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
		}

		public bool isDone { get { return _task.IsCompleted; } }
		public string error
		{
			get
			{
				if (!isDone || !_task.IsFaulted)
					return null;
				var e = _task.Exception.GetBaseException();
				return e.Message;
			}
		}
		public byte[] bytes { get { _task.Wait(); return error == null ? _task.Result : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		AssetBundle _bundle;
		public AssetBundle assetBundle { get { return error == null ? _bundle ?? (_bundle = AssetBundle.FromBytes(url, bytes)) : null; } }
		public void Dispose() { }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	// A bundle serves the assets of the same names that the player's resources hold. A bundle file lists
	// the scenes it holds, one name a line: while it is loaded, Application.LoadLevel can load them.
	public partial class AssetBundle : Object
	{
		static readonly List<AssetBundle> _loaded = new List<AssetBundle>();
		string[] _scenes = new string[0];

		internal static AssetBundle FromBytes(string url, byte[] bytes)
		{
			var bundle = new AssetBundle { name = url };
			bundle._scenes = Encoding.UTF8.GetString(bytes).Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
			_loaded.Add(bundle);
			return bundle;
		}
		internal static bool HoldsScene(string scene) { return _loaded.Any(b => b._scenes.Contains(scene)); }
		internal static void UnloadAll() { _loaded.Clear(); }
		public Object Load(string name, Type type) { return Resources.Load(name, type); }
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest { asset = Load(name, type) }; }
		public void Unload(bool unloadAllLoadedObjects) { _loaded.Remove(this); }
	}

	public partial class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return Nothing<T>(); }
		public T Get<T>(string fieldName) { return Nothing<T>(); }
		public T GetStatic<T>(string fieldName) { return Nothing<T>(); }
		// A Java object answers as an object that does nothing, so chained calls end in defaults.
		static T Nothing<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(null) : default(T); }
		public void Dispose() { }
	}
	public partial class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
