/*
 * Loads typed assets out of asset bundles asynchronously and shares each downloaded bundle among
 * callers by reference count. LoadAssetFromBundle checks the file, prefixes the path and hands a
 * coroutine to the Dispatcher; the coroutine reuses a cached bundle for the same path or downloads
 * one, counts a reference, then loads the named asset and reports it through the callback.
 * UnloadBundle queues a matching decrement, and the bundle is unloaded only when its count reaches
 * zero, so each successful load must be paired with one unload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Evrerel
{
    public static class AssetLoader
    {
        /// <summary>
        /// On any failure both arguments are null; on success the bundle is passed so the caller
        /// can release it later.
        /// </summary>
        public delegate void CompleteBundleDelegate<T>(T asset, AssetBundle bundle) where T : class;

        #region Public methods

        public static void LoadAssetFromBundle<T>(string path, string name, CompleteBundleDelegate<T> complete) where T : class
        {
            // The check is given a callback that completes with nulls; when it reports false no
            // load is queued, while a null result does not stop the load.
            bool? exists = Utils.IsFileExists(path, () => { complete(null, null); });
            if (exists != null && (bool)!exists)
            {
                return;
            }

            path = Utils.AddAssetBundlePrefix(path);

            Dispatcher.Add(LoadFromBundle(path, name, complete));
        }

        public static void UnloadBundle(AssetBundle bundle)
        {
            Dispatcher.Add(() =>
            {
                int refCount = refCounting.DecrementRefCount(bundle);
                if (refCount == 0)
                {
                    bundle.Unload(true);
                }
            });
        }

        #endregion


        #region Private methods
        
        /// <summary>
        /// Maps a path to its bundle and count, plus a reverse map from bundle to path so a release
        /// needs only the bundle.
        /// </summary>
        private class IdentifiedObjectRefCounting
        {
            private struct ObjRefCount
            {
                public AssetBundle Obj
                {
                    get;
                    set;
                }
                public int RefCount
                {
                    get;
                    set;
                }
            }

            private readonly Dictionary<string, ObjRefCount> idToObjRefCount = new Dictionary<string, ObjRefCount>();
            private readonly Dictionary<AssetBundle, string> objToId = new Dictionary<AssetBundle, string>();

            public IdentifiedObjectRefCounting()
            {
            }

            public AssetBundle GetCachedObj(string id)
            {
                ObjRefCount objRef;
                idToObjRefCount.TryGetValue(id, out objRef);
                return objRef.Obj;
            }

            public int IncrementRefCount(string id, AssetBundle obj = null)
            {
                ObjRefCount objRef;
                idToObjRefCount.TryGetValue(id, out objRef);
                // A missing entry comes back as a default struct with no bundle and count 0, so
                // the first call registers the bundle in both maps.
                if (objRef.Obj == null)
                {
                    objRef.Obj = obj;
                    objToId[obj] = id;
                }
                objRef.RefCount++;

                // ObjRefCount is a struct, so the edited copy must be written back or the stored
                // count would not change.
                idToObjRefCount[id] = objRef;

                return objRef.RefCount;
            }

            public int DecrementRefCount(AssetBundle obj)
            {
                string id;
                if (!objToId.TryGetValue(obj, out id))
                {
                    Debug.Log("IdentifiedObjectRefCounting.DecrementRefCount: ref count is already 0 for " + obj);
                }

                ObjRefCount objRef;
                idToObjRefCount.TryGetValue(id, out objRef);
                objRef.RefCount--;
                if (objRef.RefCount == 0)
                {
                    // At zero both maps drop the entry, so the next load of that path downloads
                    // again. Example: two loads of a path give 2, one unload gives 1, the second
                    // gives 0 and the bundle is unloaded.
                    idToObjRefCount.Remove(id);
                    objToId.Remove(obj);
                }
                else
                {
                    idToObjRefCount[id] = objRef;
                }
                return objRef.RefCount;
            }
        }

        private static IdentifiedObjectRefCounting refCounting = new IdentifiedObjectRefCounting();

        private static IEnumerator LoadFromBundle<T>(string path, string name, CompleteBundleDelegate<T> complete) where T : class
        {
            AssetBundle bundle = refCounting.GetCachedObj(path);
            if (bundle == null)
            {                
                WWW www = new WWW(path);
                yield return www;
                if (www.error == null)
                {
                    // Checked again after the wait, because another load of the same path may have
                    // cached a bundle meanwhile; that one is reused so both loads share one count.
                    bundle = refCounting.GetCachedObj(path);
                    if (bundle == null)
                    {
                        bundle = www.assetBundle;
                    }
                }
                else
                {
                    Debug.Log("AssetLoader.LoadFromBundle: " + path + " ERROR: " + www.error);
                }
                // The bundle outlives the download, which releases its memory here.
                www.Dispose();
            }

            if (bundle != null)
            {
                refCounting.IncrementRefCount(path, bundle);

                AssetBundleRequest request = bundle.LoadAsync(name, typeof(T));
                yield return request;

                UnityEngine.Object asset = request.asset;
                if (asset == null)
                {
                    Debug.Log("AssetLoader.LoadFromBundle: " + path + " error when loading asset from bundle: " + name);
                    // Gives back the reference taken above; the decrement runs later, when the
                    // Dispatcher runs the queued action.
                    UnloadBundle(bundle);
                    complete(null, null);
                }
                else
                {
                    complete(asset as T, bundle);
                }
            }
            else
            {
                complete(null, null);
            }
        }

        #endregion
    }
}
