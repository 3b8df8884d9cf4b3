/*
 * Holds a rotation as a double quaternion: AngleAxis builds one from an axis and a radian angle,
 * the product chains rotations, and the explicit cast hands the result to Unity as a float
 * Quaternion.
 */
using System;
using UnityEngine;

namespace Evrerel.Lib
{
    /// <summary>
    /// Double-precision counterpart of Unity's Quaternion; angles are in radians.
    /// </summary>
    public struct QuaternionD
    {
        public double x, y, z, w;

        public QuaternionD(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static QuaternionD identity { get { return new QuaternionD(0, 0, 0, 1); } }

        public static QuaternionD AngleAxis(double angle, Vector3D axis)
        {
            // The axis is normalized first, since only a unit axis gives a unit quaternion.
            Vector3D n = axis.normalized;
            // Quaternions use the half angle: a turn of π gives s = 1 and w = 0.
            double s = Math.Sin(angle / 2);
            return new QuaternionD(n.x * s, n.y * s, n.z * s, Math.Cos(angle / 2));
        }

        // Hamilton product: the rotation rhs, then lhs.
        public static QuaternionD operator *(QuaternionD lhs, QuaternionD rhs)
        {
            return new QuaternionD(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static explicit operator Quaternion(QuaternionD q)
        {
            // Each component is narrowed to float, so precision beyond single is lost here.
            return new Quaternion((float)q.x, (float)q.y, (float)q.z, (float)q.w);
        }
    }
}
