/*
 * Wraps a Material with child resources. Disposal queues destruction of the material through
 * Dispatcher, using a copy taken before base disposal sets Asset to null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel
{
	public class LODMaterial: LODComplexResource<Material>
	{
		public LODMaterial(Material material, int? lod, IEnumerable<IDisposable> childrenArg):
		base(material, lod, childrenArg)
		{
		}
		
		private bool isDisposed;
		
		protected override void Dispose(bool disposing)
		{
			if(isDisposed)
				return;
			
			var materialCopy = Asset;
			Dispatcher.Add(() => GameObject.Destroy(materialCopy));
			
			base.Dispose(disposing);
			
			isDisposed = true;
		}
	}
}
