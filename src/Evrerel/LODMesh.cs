/*
 * Wraps a Mesh and its LOD level as a simple resource, optionally from an asset bundle.
 */
using UnityEngine;

namespace Evrerel
{
	public class LODMesh: LODSimpleResource<Mesh>
	{
		public LODMesh(Mesh mesh, int? lod, LODResourceSourceTypes sourceTypeArg, UnityEngine.AssetBundle assetBundleArg = null):
		base (mesh, lod, sourceTypeArg, assetBundleArg)
		{
			
		}
	}
}
