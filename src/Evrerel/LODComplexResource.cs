/*
 * A resource that also owns child disposables. Explicit disposal disposes each child before the
 * base clears the asset, finalization skips the children, and repeated calls do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Evrerel
{
	public class LODComplexResource<T>: LODResource<T>
		where T: class
	{
		public LODComplexResource(T asset, int? lod, IEnumerable<IDisposable> childrenArg):
		base(asset, lod)
		{
			this.children = childrenArg;
		}
		
		private bool isDisposed;
		private IEnumerable<IDisposable> children;
		
		protected override void Dispose(bool disposing)
		{
			if(isDisposed)
				return;
			
			if(disposing)
			{
				if(children != null)
				{
					foreach(IDisposable item in children)
					{
						item.Dispose();
					}
				}
			}
			
			base.Dispose(disposing);
			
			isDisposed = true;
		}
	}
}
