using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Platform {
	namespace Mac {
		public class GLPointsImpl : IGLPointsImpl {
            private struct Native {
            #if UNITY_IPHONE
                private const string ExtensionLib = "__Internal";
            #else
                private const string ExtensionLib = "GLPointRenderer";
            #endif
                [DllImport(ExtensionLib)]
                public static extern PointRendererArrays __generatePointArrays(IntPtr points, IntPtr colors, IntPtr sizes, int count);

                [DllImport(ExtensionLib)]
                public static extern void __queueUpdateVBOItem(Int32 objectID, UInt32 arrayID, IntPtr arrayPointer, int index, int size); 
                
                [DllImport(ExtensionLib)]
                public static extern void __prepareRenderingData(int CameraID, ref Matrix4x4 proj, ref Matrix4x4 model, PointRendererArrays vbo, GLPointsParams param);

        
                [DllImport(ExtensionLib)]
                public static extern IntPtr __getGLStatus();
            }

            static Texture2D pluginEventTexture = new Texture2D(1, 1);

            public virtual PointRendererArrays GenerateArrays(IntPtr verteces, IntPtr colors, IntPtr sizes, int count) {
                return Native.__generatePointArrays(verteces, colors, sizes, count);
            }

            public virtual void UpdatePointColor(PointRendererArrays arrays, int index, IntPtr colors) {
                Native.__queueUpdateVBOItem(pluginEventTexture.GetInstanceID(), arrays.Colors, colors, index, sizeof(byte) * 4);
                GL.IssuePluginEvent(pluginEventTexture.GetInstanceID());
            }

            public virtual void UpdatePointPosition(PointRendererArrays arrays, int index, IntPtr positions) {
                Native.__queueUpdateVBOItem(pluginEventTexture.GetInstanceID(), arrays.Points, positions, index, sizeof(float) * 3);
                GL.IssuePluginEvent(pluginEventTexture.GetInstanceID());
            }
        
            public virtual void DrawPoints(int CameraID, ref Matrix4x4 projection, ref Matrix4x4 modelview, PointRendererArrays arrays, GLPointsParams param) {
                Native.__prepareRenderingData(CameraID, ref projection, ref modelview, arrays, param);
            }

            public virtual void DrawPoints_start() {
            }

            public virtual void DrawPoints_finish() {
            }
        }

		public class GLSimplePointsImpl : IGLPointsImpl 
        {
            private struct Native
            {
                #if UNITY_IPHONE
                    private const string ExtensionLib = "__Internal";
                #else
                    private const string ExtensionLib = "UnityGLExtension";
                #endif

                [DllImport(ExtensionLib)]
                public static extern PointRendererArrays __generatePointArrays(IntPtr points, IntPtr colors, IntPtr sizes, int count);

                [DllImport(ExtensionLib)]
                public static extern void __UpdatePointColor(PointRendererArrays arrays, int index, IntPtr colors);

                [DllImport(ExtensionLib)]
                public static extern void __UpdatePointPosition(PointRendererArrays arrays, int index, IntPtr positions);

                [DllImport(ExtensionLib)]
                public static extern void gl_points_render(ref Matrix4x4 model, ref Matrix4x4 proj, PointRendererArrays arrays, float point_size);

                [DllImport(ExtensionLib)]
                public static extern void gl_points_start(float maxSize, float distanceAttenuation, float fadeTreshold);

                [DllImport(ExtensionLib)]
                public static extern void gl_points_end();
            }

            public virtual PointRendererArrays GenerateArrays(IntPtr verteces, IntPtr colors, IntPtr sizes, int count) {
                return Native.__generatePointArrays(verteces, colors, sizes, count);
            }

            public virtual void UpdatePointColor(PointRendererArrays arrays, int index, IntPtr colors) {
                Native.__UpdatePointColor(arrays, index, colors);
            }

            public virtual void UpdatePointPosition(PointRendererArrays arrays, int index, IntPtr positions) {
                Native.__UpdatePointPosition(arrays, index, positions);
            }

            public virtual void DrawPoints(int CameraID, ref Matrix4x4 projection, ref Matrix4x4 modelview, PointRendererArrays arrays, GLPointsParams param) {
                Native.gl_points_start(64f, 1f, 4f);
                Native.gl_points_render(ref modelview, ref projection, arrays, 128f);
                Native.gl_points_end();
            }

            public virtual void DrawPoints_start() {
            }

            public virtual void DrawPoints_finish() {
            }
        }
	}
}
