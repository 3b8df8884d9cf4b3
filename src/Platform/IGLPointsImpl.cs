using System;
using UnityEngine;

namespace Platform
{
	/// <summary>
	/// Point cloud back end behind GLPoints: builds the GPU arrays, patches single points and draws.
	/// </summary>
	public interface IGLPointsImpl
	{
		PointRendererArrays GenerateArrays(IntPtr verteces, IntPtr colors, IntPtr sizes, int count);
		void UpdatePointColor(PointRendererArrays arrays, int index, IntPtr colors);
		void UpdatePointPosition(PointRendererArrays arrays, int index, IntPtr positions);
		void DrawPoints(int CameraID, ref Matrix4x4 projection, ref Matrix4x4 modelview, PointRendererArrays arrays, GLPointsParams param);
		void DrawPoints_start();
		void DrawPoints_finish();
	}
}
