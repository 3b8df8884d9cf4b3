using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Evrerel.Android
{
	/// <summary>
	/// Managed texture reader: reads PNG/JPEG files and reports through QLoader's public static
	/// callbacks instead of the registered native names. One item is held at a time, as QLoader
	/// loads one at a time.
	/// </summary>
	public class QLoaderImpl : IQLoaderImpl
	{
		private byte[] _data;

		public void RegisterOnDataLoadedCallback(GCHandle target, string methodName)
		{
		}

		public void RegisterOnTextureLoadedCallback(GCHandle target, string methodName)
		{
		}

		public bool FreeTexture(int nativeTextureId)
		{
			// No native memory is held; the managed texture is destroyed by the caller.
			return true;
		}

		public void LoadTexture(Texture2D target, bool mipmap, bool sync)
		{
			if (_data != null)
				target.LoadImage(_data);
			target.Apply(mipmap);
			_data = null;
			QLoader.OnTextureLoadedStatic(sync);
		}

		public void Reset()
		{
			_data = null;
		}

		public void LoadTextureData(TextureLoadItem item)
		{
			int width, height, alpha;
			// As on the native path, a file that cannot be read drops its item.
			if (ReadData(item, out width, out height, out alpha))
				QLoader.OnDataLoadedStatic(width, height, alpha);
			else
				QLoader.OnDataFailedStatic();
		}

		public bool FileExists(string path)
		{
			return File.Exists(path);
		}

		public void LoadTextureDataSynch(TextureLoadItem item, out int width, out int height, out int alpha)
		{
			ReadData(item, out width, out height, out alpha);
		}

		private bool ReadData(TextureLoadItem item, out int width, out int height, out int alpha)
		{
			width = height = alpha = 0;
			_data = File.Exists(item.filePath) ? File.ReadAllBytes(item.filePath) : null;
			if (_data == null || !Texture2D.ImageSize(_data, out width, out height))
			{
				Debug.LogError("QLoaderImpl: can't read texture " + item);
				_data = null;
				return false;
			}
			// PNG colour types 4 and 6 carry alpha; JPEG never does.
			alpha = _data[0] == 0x89 && (_data[25] & 4) != 0 ? 1 : 0;
			return true;
		}
	}
}
