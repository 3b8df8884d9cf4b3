/*
 * Disposable holders for a loaded asset and its optional LOD level. The base clears the asset only
 * once. The simple variant also queues unloading of Resources assets and of any asset bundle.
 */
using UnityEngine;
using System;

namespace Evrerel
{
	public abstract class LODResource<T> : IDisposable 
		where T: class
	{
		public LODResource(T asset, int? lod){
			Asset = asset;
			LOD = lod;
		}
	
		public T Asset {get; private set;}
		public int? LOD {get; private set;}

		private bool isDisposed = false;
		
		~LODResource()
		{
			Dispose(false);
		}
		
		public void Dispose(){
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			if(isDisposed)
				return;
			
			Asset = null;
			
			isDisposed = true;
		}
	}
	
	public class LODSimpleResource<T>: LODResource<T>
		where T: UnityEngine.Object
	{
		public LODSimpleResource(T asset, int? lod, LODResourceSourceTypes sourceTypeArg, UnityEngine.AssetBundle assetBundleArg = null):
		base (asset, lod)
		{
			this.sourceType = sourceTypeArg;
			this.assetBundle = assetBundleArg;
		}
		
		private bool isDisposed;
		protected LODResourceSourceTypes sourceType;
		private UnityEngine.AssetBundle assetBundle;
		
		protected override void Dispose(bool disposing)
		{
			if(isDisposed)
				return;
			
			if(sourceType == LODResourceSourceTypes.Resources)
			{
				// The asset is copied because base.Dispose sets Asset to null, possibly before the
				// queued action runs.
				var assetCopy = Asset;
				Dispatcher.Add(() => UnityResourcesLoader.Unload(assetCopy));
			}
			
			Dispatcher.Add
			(
				() =>
				{
					// The bundle field is cleared after unloading, so running this action a second
					// time does nothing.
					if(assetBundle != null)
					{
						AssetLoader.UnloadBundle(assetBundle);
						assetBundle = null;
					}
				}
			);
			
			base.Dispose(disposing);
			
			isDisposed = true;
		}
	}
}
