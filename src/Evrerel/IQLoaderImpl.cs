using System.Runtime.InteropServices;
using UnityEngine;

namespace Evrerel
{
	/// <summary>
	/// Texture reading back end of QLoader: reads the header/data of one item, reports it through
	/// the registered data callback, then uploads it into the texture QLoader created.
	/// </summary>
	public interface IQLoaderImpl
	{
		void RegisterOnDataLoadedCallback(GCHandle target, string methodName);
		void RegisterOnTextureLoadedCallback(GCHandle target, string methodName);
		bool FreeTexture(int nativeTextureId);
		void LoadTexture(Texture2D target, bool mipmap, bool sync);
		void Reset();
		void LoadTextureData(TextureLoadItem item);
		bool FileExists(string path);
		void LoadTextureDataSynch(TextureLoadItem item, out int width, out int height, out int alpha);
	}
}
