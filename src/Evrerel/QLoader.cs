/*
 * Queues texture load requests and runs them one at a time through a platform implementation
 * object. That object reads each file's data, reports its size and alpha, and fills a Texture2D
 * that is built here. Load adds an item to _queue and _requests, and StartLoadingFirstItem asks
 * the implementation for the item's data. The data callback builds _texture in a per-platform
 * format and asks for it to be filled. The texture callback then hands _texture to the item's
 * handler, removes the item and starts the next one. Native callbacks reach the newest loader
 * through the static Instance, and _currentLoadItem and _texture carry state between the two
 * callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;

namespace  Evrerel {
                                                     
public class QLoader {
    /// <summary>
    /// Receives the native requests made by this class: reading data, filling textures, freeing
    /// them and checking files.
    /// </summary>
    private IQLoaderImpl _impl;

    /// <summary>
    /// Pending items mapped to their handlers. An item counts as pending while it is a key here,
    /// and removing it is how Unload cancels it.
    /// </summary>
    private Dictionary<TextureLoadItem, OnTextureLoadedDelegate> _requests = new Dictionary<TextureLoadItem, OnTextureLoadedDelegate>();
    /// <summary>
    /// Load order. The head stays in the list while it is in flight and leaves only when its
    /// texture completes or it is unloaded.
    /// </summary>
    private List<TextureLoadItem> _queue = new List<TextureLoadItem>();
    /// <summary>
    /// The item whose data or texture is in flight, or null when idle; after Unload it may already
    /// be gone from _queue and _requests.
    /// </summary>
    private TextureLoadItem _currentLoadItem;

    /// <summary>
    /// Built on the data callback and handed to the handler on the texture callback; loads are
    /// serialized, so only one is in use at a time.
    /// </summary>
    private Texture2D _texture;
    public delegate void OnTextureLoadedDelegate(TextureLoadItem item, Texture2D t);
    public OnTextureLoadedDelegate OnTextureLoaded;
    /// <summary>
    /// Set by each constructor, so the static callback entry points route to whichever loader was
    /// built last.
    /// </summary>
    public static QLoader Instance;
        
    private static GCHandle target;

    public QLoader()
    {
        // The same implementation type is created on every platform; only the callback names
        // registered below differ by platform.
        _impl = new  Evrerel.Android.QLoaderImpl();
        Instance = this;
        // The handle is passed to native code as the callback target and is never freed, so
        // this instance lives for the rest of the process. Instance is overwritten by each new
        // QLoader.
        target = GCHandle.Alloc(this, GCHandleType.Normal);

        // iOS and the remaining platforms register fully qualified method names of this class.
        // Android registers the bare names of TextureManagerDispatcher's message methods, which
        // parse string arguments and call the static entry points.
        if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            _impl.RegisterOnDataLoadedCallback(target, "Evrerel.QLoader:OnDataLoadedStatic");
        }
        else if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            _impl.RegisterOnDataLoadedCallback(target, "ReadTextureDataCallback");
        }
        else
        {
            _impl.RegisterOnDataLoadedCallback(target, "Evrerel.QLoader:OnDataLoadedPrivate");
        }

        if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            _impl.RegisterOnTextureLoadedCallback(target, "Evrerel.QLoader:OnTextureLoadedStatic");
        }
        else if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            _impl.RegisterOnTextureLoadedCallback(target, "LoadedTextureCallback");
        }
        else
        {
            _impl.RegisterOnTextureLoadedCallback(target, "Evrerel.QLoader:OnTextureLoadedPrivate");
        }
    }

    /// <summary>
    /// A duplicate request returns true without replacing its handler. Only an empty queue with no
    /// load in flight starts loading, because otherwise the completion callback advances the queue;
    /// an unloaded item stays in flight until its native callback returns.
    /// </summary>
    public bool Load(TextureLoadItem item, OnTextureLoadedDelegate handler)
    {
        if (_requests.ContainsKey(item)) return true;

        _queue.Add(item);
        _requests.Add(item, handler);

        // Example: with A in flight and already unloaded, adding B gives a count of 1, but
        // _currentLoadItem is still A, so B waits for A's callback to start it.
        if (_queue.Count == 1 && _currentLoadItem == null)
        {
            StartLoadingFirstItem();
        }
        return true;
    }
	
	public void Unload(TextureLoadItem item)
	{
		// Removing an absent item does nothing to either collection. The in-flight item is not
		// cleared here; the callbacks find it missing from _requests and move on.
		_queue.Remove(item);
		_requests.Remove(item);
	}
	
	public bool FreeTextureMemory(int textureID)
	{
		// On Android nothing is called and true is returned; elsewhere the result comes from the
		// implementation.
		if(UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android)
		{
			return _impl.FreeTexture(textureID);
		}
		return true;
	}

    public static void OnDataLoadedStatic(int width, int height, int alpha)
    {
        Instance.OnDataLoadedPrivate(width, height, alpha);
    }

    public static void OnTextureLoadedStatic(bool sync)
    {
        Instance.OnTextureLoadedPrivate(sync);
    }

    /// <summary>
    /// A read that failed drops its item, as an unloaded one is dropped, and the queue moves on.
    /// </summary>
    public static void OnDataFailedStatic()
    {
        // Unload takes the current item out of _requests, so the zero-sized call below takes the
        // else branch, which resets the implementation and starts the next queued item without
        // building a texture.
        Instance.Unload(Instance._currentLoadItem);
        Instance.OnDataLoadedPrivate(0, 0, 0);
    }

    private void OnTextureLoadedPrivate(bool sync)
    {
        // A completion reported with sync set is ignored here, so only asynchronous completions
        // hand out textures and advance the queue.
        if (!sync)
        {
            // The handler runs before the item is removed, so a handler that calls Load for the
            // same item sees it as still pending. An item unloaded since its data arrived has no
            // handler left.
            OnTextureLoadedDelegate handler;
            if (_requests.TryGetValue(_currentLoadItem, out handler))
                handler(_currentLoadItem, _texture);
            _queue.Remove(_currentLoadItem);
            _requests.Remove(_currentLoadItem);

            _currentLoadItem = null;
            if (_queue.Count > 0)
            {
                StartLoadingFirstItem();
            }
        }
    }

    private void OnDataLoadedPrivate(int width, int height, int alpha)
    {
        if (_currentLoadItem == null)
        {
            UnityEngine.Debug.Log("GREAT PROBLEM!!! How can it be?");
        }
        // Data for an item still in _requests gets a texture. When nothing is in flight or the
        // item was unloaded, the else branch discards the data and moves on.
        if (_currentLoadItem != null && _requests.ContainsKey(_currentLoadItem))
        {
            // Format follows platform and alpha: on macOS alpha 0 gives DXT1 and any other value
            // gives DXT5, Android always uses ETC_RGB4 whatever alpha is, and unlisted platforms
            // get uncompressed RGB24 or RGBA32.
            var mipmap = true;
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    if (alpha == 0)
                        _texture = new Texture2D(width, height, TextureFormat.PVRTC_RGB4, mipmap);
                    else
                        _texture = new Texture2D(width, height, TextureFormat.PVRTC_RGBA4, mipmap);
                    break;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    if (alpha == 0)
                        _texture = new Texture2D(width, height, TextureFormat.DXT1, mipmap);
                    else
                        _texture = new Texture2D(width, height, TextureFormat.DXT5, mipmap);
                    break;
                case RuntimePlatform.Android:
                    _texture = new Texture2D(width, height, TextureFormat.ETC_RGB4, mipmap);
                    break;
                default:
                    _texture = new Texture2D(width, height, alpha == 0 ? TextureFormat.RGB24 : TextureFormat.RGBA32, mipmap);
                    break;
            }
            _texture.filterMode = FilterMode.Bilinear;
            _texture.GetNativeTexturePtr();

            // The third argument marks this load as asynchronous; LoadTextureSynch passes true
            // instead.
            _impl.LoadTexture(_texture, mipmap, false);
                
            // On iOS completion runs right away, handing _texture to the handler and starting the
            // next item; other platforms wait for the registered texture callback.
            if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
                OnTextureLoadedPrivate(false);
        }
        else
        {
            // The current data is abandoned: the implementation is reset, and the new head is
            // started if items remain.
            _impl.Reset();
            _currentLoadItem = null;
            if (_queue.Count > 0)
            {
                StartLoadingFirstItem();
            }
        }
    }

    /// <summary>
    /// Precondition: _queue is not empty. The head is read but not removed, so Load and the
    /// callbacks tell a busy loader from an idle one through _currentLoadItem.
    /// </summary>
    private void StartLoadingFirstItem()
    {
        _currentLoadItem = _queue[0];
        _impl.LoadTextureData(_currentLoadItem); // start fast loading operation
    }

    public bool FileExists(string path)
    {
        return _impl.FileExists(path);
    }

    /// <summary>
    /// Loading texture by file path. Highly inadvised to use, use for debug only purposes, use Load instead
    /// </summary>
    /// <param name="item"> Texture load item with the path to file </param>
    /// <param name="mipmap"> Should we use mipmap for texture or not </param>
    /// <returns>Texture</returns>
    public Texture LoadTextureSynch(TextureLoadItem item, bool mipmap)
    {
        int width, height, alpha;
        // Runs outside the queue, so _requests, _queue and _currentLoadItem are untouched; the
        // format table below matches OnDataLoadedPrivate's.
        _impl.LoadTextureDataSynch(item, out width, out height, out alpha);
        TextureFormat format;
		switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                format = alpha == 0 ? TextureFormat.PVRTC_RGB4 : TextureFormat.PVRTC_RGBA4;
                break;
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
                format = alpha == 0 ? TextureFormat.DXT1 : TextureFormat.DXT5;
                break;
            case RuntimePlatform.Android:
                format = TextureFormat.ETC_RGB4;
                break;
            default:
                format = alpha == 0 ? TextureFormat.RGB24 : TextureFormat.RGBA32;
                break;
        }
            
        var texture = new Texture2D(width, height, format, mipmap);
        texture.filterMode = FilterMode.Bilinear;
        texture.GetNativeTexturePtr();
        
        // true marks this load as synchronous, unlike the queued path.
        _impl.LoadTexture(texture, mipmap, true);
        
        return texture;
    }
}

/// <summary>
/// Key for both the loader queue and TextureManager's cache: two separately built items with the
/// same path and size are equal. filePath and desiredSize must not change while an item is used as
/// a key.
/// </summary>
public class TextureLoadItem : IEquatable<TextureLoadItem>
{
    private TextureLoadItem()
    {
    }

    public TextureLoadItem(string filePath)
    {
        this.filePath = filePath;
        // Default size when none is given, so an item built from a.png alone equals one built from
        // a.png with 4096.
        this.desiredSize = 4096;
    }

    public TextureLoadItem(string filePath, int desiredSize)
    {
        this.filePath = filePath;
        this.desiredSize = desiredSize;
    }

    public string filePath;
    public int desiredSize;

    public override bool Equals(object obj)
    {
        // Anything that is not a TextureLoadItem, null included, is unequal.
        var item = obj as TextureLoadItem;
        if (item != null)
        {
            return Equals(item);
        }
        else
        {
            return false;
        }
    }

    public override int GetHashCode()
    {
        // Example: with a filePath hash of h and a desiredSize of 512, the result is 31 * (31 + h)
        // + 512, with int overflow wrapping in C#'s default unchecked context.
        int hash = 1;
        int prime = 31;
        hash = prime * hash + filePath.GetHashCode();
        hash = prime * hash + desiredSize;
        return hash;
    }

    #region IEquatable implementation

    public bool Equals(TextureLoadItem other)
    {
        if (other == null)
        {
            return false;
        }

        if (object.ReferenceEquals(this, other))
        {
            return true;
        }

        // The path comparison is ordinal and case-sensitive, so paths differing only in case give
        // different items.
        if (!filePath.Equals(other.filePath))
        {
            return false;
        }
        if (desiredSize != other.desiredSize)
        {
            return false;
        }
        return true;
    }

    #endregion

    public override string ToString()
    {
        // Example: path a.png with size 512 gives a.png 512.
        return filePath + " " + desiredSize.ToString();
    }
}
}
