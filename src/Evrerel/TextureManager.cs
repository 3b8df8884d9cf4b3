/*
 * Keeps a lazily created, process-wide cache of textures keyed by path and size, with its own
 * QLoader for asynchronous loads. GetTexture adds an empty entry and queues a load, and QLoader
 * then calls OnTextureLoaded, which stores the texture and runs the optional callback. AddRef and
 * RemoveRef count users, and at zero RemoveRef frees the native memory, destroys the texture and
 * drops the entry. A texture that arrives after its entry was dropped is freed and destroyed at
 * once. The synchronous loads and FreeTextureMemory work outside the cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel
{
    public class TextureManager
    {
        /// <summary>
        /// An entry exists from the first GetTexture call until RemoveRef drops its count to zero,
        /// and its texture is null while the load is pending.
        /// </summary>
        public Dictionary<TextureLoadItem, TextureWithInfo> loadedTextures;
        /// <summary>
        /// Callback from the first GetTexture request of each item, kept until the entry is
        /// removed.
        /// </summary>
        private Dictionary<TextureLoadItem, Action<Texture>> textureCallbacks;
        private QLoader _loader;

        #region Singleton

        private static TextureManager _instance;

        public static TextureManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TextureManager();
                }
                return _instance;
            }
        }

        private TextureManager() {
            // Creating the loader also makes it QLoader.Instance, so native callbacks reach this
            // manager's loader.
            _loader = new QLoader();
            
            loadedTextures = new Dictionary<TextureLoadItem, TextureWithInfo>();
            textureCallbacks = new Dictionary<TextureLoadItem, Action<Texture>>();
        }

        #endregion

        #region Callbacks

        public void OnTextureLoaded(TextureLoadItem item, Texture2D t)
        {
            // An entry still cached gets its texture. An entry removed by RemoveRef during the
            // load has no owner, so the arriving texture is freed and destroyed immediately.
            if (loadedTextures.ContainsKey(item))
            {
                // TextureWithInfo is a struct, so the copy is changed and stored back; a change to
                // the copy alone would not reach the dictionary.
                var textureWithInfo = loadedTextures[item];
                textureWithInfo.texture = t;
                loadedTextures[item] = textureWithInfo;

                Action<Texture> callback;
                textureCallbacks.TryGetValue(item, out callback);
                if (callback != null)
                    callback(t);
            }
            else if (t != null)
			{
				_loader.FreeTextureMemory(t.GetNativeTextureID());
                UnityEngine.Object.DestroyImmediate(t);
            }
        }

        #endregion

        #region public

        public Texture GetTexture(string name, int desiredSize, System.Action<Texture> callback = null)
        {
            var item = new TextureLoadItem(name, desiredSize);
            // A cached entry is returned even while its load is pending, in which case the texture
            // is null and the callback passed now is never stored.
            if (loadedTextures.ContainsKey(item))
            {
                var textureWithInfo = loadedTextures[item];
                return textureWithInfo.texture;
            }

            // The placeholder has no texture and zero links; callers count references separately
            // through AddRef.
            loadedTextures.Add(item, default(TextureWithInfo));

            if (callback != null)
            {
                textureCallbacks.Add(item, callback);
            }

            // The loader returns at once and the texture arrives later through OnTextureLoaded, so
            // this call returns null.
            _loader.Load(item, OnTextureLoaded);
            return null;
        }

        public Texture GetTextureSimple(string name, int desiredSize)
        {
            // Only looks up the cache; it never starts a load.
            var item = new TextureLoadItem(name, desiredSize);
            if (loadedTextures.ContainsKey(item))
            {
                return loadedTextures[item].texture;
            }

            return null;
        }

        public Texture LoadTextureSynch(string name, int desiredSize, bool mipmap)
        {
            var item = new TextureLoadItem(name, desiredSize);
            return _loader.LoadTextureSynch(item, mipmap);
        }

        public Texture LoadTextureSynch(string name)
        {
            // Uses the default size of 4096 and no mipmaps, and bypasses the cache like the other
            // overload.
            var item = new TextureLoadItem(name);
            return _loader.LoadTextureSynch(item, false);
        }

        public void AddRef(string name, int desiredSize)
        {
            var item = new TextureLoadItem(name, desiredSize);
            // Only existing entries are counted; a name never requested through GetTexture is
            // ignored.
            if (loadedTextures.ContainsKey(item))
            {
                var textureWithInfo = loadedTextures[item];
                ++textureWithInfo.links;
                loadedTextures[item] = textureWithInfo;
            }
        }

        public void RemoveRef(string name, int desiredSize)
        {
            var item = new TextureLoadItem(name, desiredSize);
            if (loadedTextures.ContainsKey(item))
            {
                var textureWithInfo = loadedTextures[item];
                --textureWithInfo.links;
                loadedTextures[item] = textureWithInfo;
                // Example: two AddRef calls and then two RemoveRef calls go 2, 1, 0, freeing at
                // the second. An entry never given AddRef goes to -1 on its first RemoveRef and is
                // freed as well.
                if (loadedTextures[item].links <= 0)
                {
                    // A null texture means the load is still pending; once the entry is gone,
                    // OnTextureLoaded frees the texture when it arrives.
                    if (loadedTextures[item].texture != null)
					{
						_loader.FreeTextureMemory(loadedTextures[item].texture.GetNativeTextureID());
                        UnityEngine.Object.Destroy(loadedTextures[item].texture);
                    }
                    TextureWithInfo entry = loadedTextures[item];
                    entry.texture = null;
                    loadedTextures.Remove(item);
                    textureCallbacks.Remove(item);
                }
            }
        }
		
		public void FreeTextureMemory(Texture tex)
		{
			// For textures held outside the cache; a null texture is ignored.
			if (tex != null) {
				tex.GetNativeTexturePtr();
				_loader.FreeTextureMemory(tex.GetNativeTextureID());
                UnityEngine.Object.Destroy(tex);
            }
		}

        public bool FileExists(string path)
        {
            return _loader.FileExists(path);
        }

        #endregion

        #region texture

        /// <summary>
        /// Being a struct, its methods change only the copy they are called on; the manager edits
        /// copies and writes them back into loadedTextures.
        /// </summary>
        public struct TextureWithInfo
        {
            public Texture texture;
            public int links;

            public void AddRef()
            {
                ++links;
            }

            public void RemoveRef()
            {
                --links;
            }

            public void SetTexture(Texture texture)
            {
                this.texture = texture;
            }
        }

        #endregion
    }
}
