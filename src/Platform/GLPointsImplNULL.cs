/*
 * Implements IGLPointsImpl with no effect: GenerateArrays ignores its pointers and count and
 * returns a default PointRendererArrays, and every other method has an empty body, so callers can
 * make the same calls and nothing is drawn.
 */
using System;
using UnityEngine;

namespace Platform
{
	public class GLPointsImplNULL : IGLPointsImpl
	{
		public GLPointsImplNULL ()
		{
		}
		
		public virtual PointRendererArrays GenerateArrays(IntPtr verteces, IntPtr colors, IntPtr sizes, int count)
		{
			return new PointRendererArrays();
		}
		
		public virtual void UpdatePointColor(PointRendererArrays arrays, int index, IntPtr colors)
		{
		}
		
		public virtual void UpdatePointPosition(PointRendererArrays arrays, int index, IntPtr positions)
		{			
		}

		public virtual void DrawPoints(int CameraID, ref Matrix4x4 projection, ref Matrix4x4 modelview, PointRendererArrays arrays, GLPointsParams param)
		{
		}
		
		public virtual void DrawPoints_start()
		{			
		}
		
		public virtual void DrawPoints_finish()
		{			
		}
	}
}
