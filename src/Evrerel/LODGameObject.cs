/*
 * Wraps a GameObject as a simple resource with no LOD level, optionally tied to an asset bundle.
 */
using UnityEngine;
using Evrerel;

namespace Evrerel
{
	public class LODGameObject: LODSimpleResource<GameObject>
	{
		public LODGameObject(GameObject go, LODResourceSourceTypes sourceTypeArg, UnityEngine.AssetBundle assetBundleArg = null):
		base(go, null, sourceTypeArg, assetBundleArg)
		{
		}
	}
}
