/*
 * Load parameters extended with an optional texture offset, scale and LOD level, each null until
 * assigned.
 */
using UnityEngine;
using Evrerel;

namespace Evrerel
{
	public class LODMaterialTextureLoadParams: LODResourceLoadParams
	{
		public LODMaterialTextureLoadParams():
		base()
		{
		}
		
		public Vector2? TextureOffset {get;set;}
		
		public Vector2? TextureScale {get;set;}
		
		public int? LOD {get;set;}
	}
}
