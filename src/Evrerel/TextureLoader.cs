using System;
using System.Collections;
using UnityEngine;

namespace Evrerel
{
	/// <summary>
	/// Loads pictures from URLs (e.g. "file://") in the background and hands each one to its
	/// callback on the main thread: the texture, or null when the file cannot be read as an image.
	/// The callbacks run on a hidden object that outlives level loads.
	/// </summary>
	public class TextureLoader : MonoBehaviour
	{
		static TextureLoader _instance;

		public static void LoadTextureDirect(string url, Action<Texture2D> done)
		{
			Utils.PersistentComponent(ref _instance).StartCoroutine(Load(url, done));
		}

		static IEnumerator Load(string url, Action<Texture2D> done)
		{
			var www = new WWW(url);
			yield return www;
			var texture = new Texture2D(2, 2);
			if (www.error != null || !texture.LoadImage(www.bytes))
			{
				Destroy(texture);
				texture = null;
			}
			done(texture);
		}
	}
}
