/*
 * Declares P/Invoke bindings to the native point renderer library: one call builds GL buffers from
 * point, colour and size arrays, two patch a single point, and three draw.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Platform
{
	namespace Android
	{
		/// <summary>
		/// Entry points of the Android GLES2 point renderer plugin.
		/// </summary>
		public static class Native
		{
			/// <summary>
			/// Name of the native library that every binding below loads from.
			/// </summary>
			private const string ExtensionLib = "GLPointRenderer";

			/// <summary>
			/// The three pointers pass straight to native code; count gives how many points they
			/// hold.
			/// </summary>
			[DllImport(ExtensionLib)]
			public static extern PointRendererArrays __generatePointArrays(IntPtr points, IntPtr colors, IntPtr sizes, int count);

			[DllImport(ExtensionLib)]
			public static extern void __UpdatePointColor(PointRendererArrays arrays, int index, IntPtr colors);

			[DllImport(ExtensionLib)]
			public static extern void __UpdatePointPosition(PointRendererArrays arrays, int index, IntPtr positions);

			/// <summary>
			/// The matrices go by ref, so the plugin reads them in place without a copy.
			/// </summary>
			[DllImport(ExtensionLib)]
			public static extern void __DrawPointsES20VBO(ref Matrix4x4 proj, ref Matrix4x4 modelview, PointRendererArrays arrays, GLPointsParams param);

			[DllImport(ExtensionLib)]
			public static extern void __DrawPointsES20VBO_start();

			[DllImport(ExtensionLib)]
			public static extern void __DrawPointsES20VBO_finish();
		}
	}
}
