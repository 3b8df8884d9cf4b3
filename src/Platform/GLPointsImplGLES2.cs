/*
 * Implements IGLPointsImpl by forwarding each call to a static member of Native, passing pointers,
 * counts, indices and matrices through without checks. GenerateArrays turns vertex, color and size
 * buffers into a PointRendererArrays handle. The update and draw methods then take that handle
 * back, and DrawPoints_start and DrawPoints_finish forward likewise to their own Native entry
 * points.
 */
using System;
using UnityEngine;

namespace Platform
{
    namespace Android
    {
        public class GLPointsImplGLES2 : IGLPointsImpl
        {
            public GLPointsImplGLES2()
            {
            }

            /// <summary>
            /// The returned handle is the arrays value that UpdatePointColor, UpdatePointPosition
            /// and DrawPoints expect from their callers.
            /// </summary>
            public virtual PointRendererArrays GenerateArrays(IntPtr verteces, IntPtr colors, IntPtr sizes, int count)
            {
                return Native.__generatePointArrays(verteces, colors, sizes, count);
            }

            public virtual void UpdatePointColor(PointRendererArrays arrays, int index, IntPtr colors)
            {
                Native.__UpdatePointColor(arrays, index, colors);
            }

            public virtual void UpdatePointPosition(PointRendererArrays arrays, int index, IntPtr positions)
            {
                Native.__UpdatePointPosition(arrays, index, positions);
            }

            public virtual void DrawPoints(int CameraID, ref Matrix4x4 projection, ref Matrix4x4 modelview,
                                   PointRendererArrays arrays, GLPointsParams param)
            {
                // projection and modelview are passed on by ref, so neither 4x4 matrix is copied
                // at this call.
                Native.__DrawPointsES20VBO(ref projection, ref modelview, arrays, param);
            }
            public virtual void DrawPoints_start()
            {
                Native.__DrawPointsES20VBO_start();
            }

            public virtual void DrawPoints_finish()
            {
                Native.__DrawPointsES20VBO_finish();
            }
        }
    }
}
