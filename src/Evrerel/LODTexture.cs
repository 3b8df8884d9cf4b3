/*
 * A texture resource that, when built with a texture-manager name, releases its reference there on
 * disposal. The release is queued through Dispatcher with the stored desired size, and then base
 * disposal runs.
 */
using UnityEngine;

namespace Evrerel
{
	public class LODTexture : LODSimpleResource<Texture>
	{
		public LODTexture(Texture texture, int? lod, LODResourceSourceTypes sourceTypeArg, UnityEngine.AssetBundle assetBundleArg = null):
		base(texture, lod, sourceTypeArg, assetBundleArg)
		{
		}
		
		/// <summary>
		/// This overload passes no asset bundle, so disposal unloads no bundle.
		/// </summary>
		public LODTexture(Texture texture, int? lod, LODResourceSourceTypes sourceTypeArg, string nameForTextureManagerArg, int desiredSizeArg):
		base(texture, lod, sourceTypeArg)
		{
			this.nameForTextureManager = nameForTextureManagerArg;
			this.desiredSize = desiredSizeArg;
		}
		
		private bool isDisposed;
		
		private string nameForTextureManager;
		
		private int desiredSize;
		
		protected override void Dispose(bool disposing)
		{
			if(isDisposed)
				return;
			
			if(this.nameForTextureManager != null)
			{
				Dispatcher.Add(() => 
					{
						TextureManager.Instance.RemoveRef(nameForTextureManager, desiredSize);
					});
			}
			
			base.Dispose(disposing);
			
			isDisposed = true;
		}
	}
}
