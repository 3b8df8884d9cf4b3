/*
 * Loads Unity Resources assets by name with a reference count per name, so repeated loads of one
 * name share the cached object. Load reads synchronously and LoadAsync through a coroutine handed
 * to Dispatcher. Both check the cache first, load only on a miss and count each successful result.
 * Unload lowers the count through the object-to-name map and calls Resources.UnloadAsset when the
 * count reaches zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;

namespace  Evrerel {
                                                     
public static class UnityResourcesLoader
{
    /// <summary>
    /// This caches one object per resource name with a count. objToId maps the object back to its
    /// name so that Unload can take just the object.
    /// </summary>
    private class IdentifiedObjectRefCounting
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct ObjRefCount
        {
            public UnityEngine.Object Obj { get; set; }
            public int RefCount { get; set; }
        }

        private readonly Dictionary<string, ObjRefCount> idToObjRefCount = new Dictionary<string, ObjRefCount>();
        private readonly Dictionary<UnityEngine.Object, string> objToId = new Dictionary<UnityEngine.Object, string>();

        public IdentifiedObjectRefCounting()
        {
        }
        
        public UnityEngine.Object GetCachedObj(string id)
        {
            ObjRefCount refCount;
            // A missing id leaves refCount as the default struct, so Obj is null. Under Unity's
            // overloaded ==, a destroyed object also compares as null, and callers then load it
            // again.
            idToObjRefCount.TryGetValue(id, out refCount);
            return refCount.Obj;
        }

        public int IncrementRefCount(string id, UnityEngine.Object obj = null)
        {
            ObjRefCount refCount;
            idToObjRefCount.TryGetValue(id, out refCount);
            // The first object stored for an id is kept, and later calls only add to the count.
            // Example: two Loads of one name give counts 1 and 2 with the same object.
            if (refCount.Obj == null)
            {
                refCount.Obj = obj;
                objToId[obj] = id;
            }

            refCount.RefCount += 1;
            idToObjRefCount[id] = refCount;

            return refCount.RefCount;
        }

        public int DecrementRefCount(UnityEngine.Object obj)
        {
            string id;
            // An unknown object is only logged, and its count is taken as 0.
            if (!objToId.TryGetValue(obj, out id))
            {
                UnityEngine.Debug.Log("IdentifiedObjectRefCounting.DecrementRefCount: ref count is already 0 for " + obj.ToString());
                return 0;
            }

            ObjRefCount refCount;
            idToObjRefCount.TryGetValue(id, out refCount);
            
            refCount.RefCount -= 1;

            // At zero both maps drop the entry, so the next Load of that name goes back to
            // Resources.
            if (refCount.RefCount == 0)
            {
                idToObjRefCount.Remove(id);
                objToId.Remove(obj);
            }
            else
            {
                idToObjRefCount[id] = refCount;
            }

            return refCount.RefCount;
        }
    }

    private static IdentifiedObjectRefCounting refCounting = new IdentifiedObjectRefCounting();

    public static UnityEngine.Object Load(string name)
    {
        UnityEngine.Object unityObject = refCounting.GetCachedObj(name);
        if (unityObject == null)
        {
            unityObject = Resources.Load(name);
        }
        
        if (unityObject != null)
        {
            refCounting.IncrementRefCount(name, unityObject);
        }
        else
        {
            UnityEngine.Debug.Log("UnityResourcesLoader.Load: Unity resource is not loaded for " + name);
        }

        return unityObject;
    }

    public static void LoadAsync(string name, Action<UnityEngine.Object> complete)
    {
        Dispatcher.Add(LoadCoroutine(name, complete));
    }

    private static IEnumerator LoadCoroutine(string name, Action<UnityEngine.Object> complete)
    {
         // The cache is checked before the yield, so two LoadAsync calls for one name started
         // together both send a request. The object counted first is kept, and both calls are
         // counted.
         UnityEngine.Object unityObject = refCounting.GetCachedObj(name);
        if (unityObject == null)
        {
            ResourceRequest request = Resources.LoadAsync(name);
            yield return request;
            unityObject = request.asset;
        }

        if (unityObject != null)
        {
            refCounting.IncrementRefCount(name, unityObject);
        }
        else
        {
            UnityEngine.Debug.Log("UnityResourcesLoader.LoadCoroutine: Unity resource is not loaded for " + name);
        }

        // The callback also runs for a failed load, with null.
        if (complete != null)
        {
            complete(unityObject);
        }
    }

    public static void Unload(UnityEngine.Object unityObject)
    {
        var refCount = refCounting.DecrementRefCount(unityObject);
        // An object never counted here also yields 0, so it is passed to Resources.UnloadAsset as
        // well.
        if (refCount == 0)
        {
            Resources.UnloadAsset(unityObject);
        }
    }
}
}
