/*
 * Double-precision 3D vector mirroring the members of Unity's Vector3: arithmetic operators, dot
 * and cross products, distances, angles, rotation by a QuaternionD, and conversions to and from
 * Unity's float vectors. Equality is approximate, treating vectors closer than about 1e-5 as
 * equal, and Equals follows the same rule. orthogonal returns (y+z, z−x, −x−y), whose dot product
 * with the vector cancels to zero; for multiples of (1, −1, 1) it is the zero vector. Some
 * operators build their result in a static scratch field, but the struct is returned by value, so
 * each caller gets its own copy.
 */
using System;
using UnityEngine;

namespace Evrerel.Lib
{
    public struct Vector3D
    {
        public double x, y, z;

        public Vector3D(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Scratch results for the quaternion product and the two Vector3 conversions; each call
        /// overwrites them before returning a copy.
        /// </summary>
        static Vector3D QVProduct = zero;
        static Vector3 scratchVector3 = UnityEngine.Vector3.zero;
        static Vector3D scratchVector3D = zero;

        // the length of this vector
        public double magnitude { get { return Magnitude(this); } }
        // the square length of this vector
        public double sqrMagnitude { get { return SqrMagnitude(this); } }
        // the normalized vector
        public Vector3D normalized
        {
            get
            {
                // A zero vector is returned unchanged instead of being divided by zero; Normalize
                // uses the same guard.
                double magnitude = Math.Sqrt(x * x + y * y + z * z);
                if (magnitude > 0)
                    return new Vector3D(x / magnitude, y / magnitude, z / magnitude);
                else
                    return this;
            }
        }
        //Vector3D that is orthogonal to this
        public Vector3D orthogonal { get { return new Vector3D(this.y + this.z, -this.x + this.z, -this.x - this.y); } }

        //Dot Product of two vectors. see http://en.wikipedia.org/wiki/Dot_product
        public static double Dot(Vector3D lhs, Vector3D rhs)
        {
            return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
        }

        //Cross Product of two vectors. see http://en.wikipedia.org/wiki/Cross_product
        public static Vector3D Cross(Vector3D lhs, Vector3D rhs)
        {
            return new Vector3D((lhs.y * rhs.z) - (lhs.z * rhs.y), (lhs.z * rhs.x) - (lhs.x * rhs.z), (lhs.x * rhs.y) - (lhs.y * rhs.x));
        }

        public static Vector3D Normalize(Vector3D value)
        {
            double length = Magnitude(value);

            if (length > 0)
            {
                return value / length;
            }
            else
            {
                return value;
            }
        }

        static public double Magnitude(Vector3D a)
        {
            return Math.Sqrt(Vector3D.Dot(a, a));
        }

        static public double SqrMagnitude(Vector3D a)
        {
            return Vector3D.Dot(a, a);
        }

        /// <summary>
        /// These overloads take their arguments by reference so the structs are not copied; the
        /// by-value overloads forward to them.
        /// </summary>
        public static double SqrDistance(ref Vector3D a, ref Vector3D b)
        {
            double dx = a.x - b.x;
            double dy = a.y - b.y;
            double dz = a.z - b.z;
            return dx * dx + dy * dy + dz * dz;
        }

        public static double SqrDistance(Vector3D a, Vector3D b)
        {
            return SqrDistance(ref a, ref b);
        }

        public static double Distance(ref Vector3D a, ref Vector3D b)
        {
            return Math.Sqrt(Vector3D.SqrDistance(ref a, ref b));
        }

        public static double Distance(Vector3D a, Vector3D b)
        {
            return Vector3D.Distance(ref a, ref b);
        }

        // in radians. see http://forum.unity3d.com/threads/8414-Angle-Between-2-Same-Length-Vectors
        public static double Angle(Vector3D from, Vector3D to)
        {
            // The result is in radians, and 0 if either vector has zero length. For nearly
            // parallel unit vectors, the chord d gives the angle as 2·asin(d/2), which stays
            // accurate where acos of a dot near 1 loses precision; chords of 0.5 or more use acos.
            // Example: perpendicular unit vectors have a chord of about 1.414, giving acos(0) =
            // π/2.
            double fromMagnitude = from.magnitude;
            double toMagnitude = to.magnitude;

            if (fromMagnitude == 0 || toMagnitude == 0)
                return 0;

            Vector3D fromNormalized = from / fromMagnitude;
            Vector3D toNormalized = to / toMagnitude;

            double quotient = Distance(ref fromNormalized, ref toNormalized);

            if (quotient < 0.5)
                return Math.Asin(quotient / 2) * 2;
            else
                return Math.Acos(Dot(fromNormalized, toNormalized));
        }

        /// <summary>
        /// product / deltaSqrLength is the projection parameter along the segment. At 1 or more the
        /// nearest point is vert2, at 0 or less it is vert1, and otherwise it is the perpendicular
        /// foot. When vert1 equals vert2, both values are 0 and the first branch measures to vert2.
        /// Example: vert (0.5,1,0) with ends (0,0,0) and (1,0,0) gives toVert (0,1,0), so the
        /// distance is 1.
        /// </summary>
        public static double DistanceToSegment(Vector3D vert, Vector3D vert1, Vector3D vert2)
        {
            Vector3D delta = vert2 - vert1;
            double deltaSqrLength = Dot(delta, delta);
            Vector3D toVert = vert - vert1;
            double product = Dot(toVert, delta);
            toVert =
                product >= deltaSqrLength ? (vert - vert2) :
                product <= 0.0 ? toVert :
                toVert - delta * product / deltaSqrLength;
            return toVert.magnitude;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3D && (Vector3D)obj == this;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        }

        public string ToString(string format)
        {
            return String.Format("({0}, {1}, {2})", x.ToString(format), y.ToString(format), z.ToString(format));
        }

        /// <summary>
        /// Shows four decimals per component; the ToString(format) overload applies a caller-chosen
        /// format instead.
        /// </summary>
        public override string ToString()
        {
            return String.Format("({0:F4}, {1:F4}, {2:F4})", x, y, z);
        }

        public static Vector3D back { get { return new Vector3D(0, 0, -1); } }
        public static Vector3D down { get { return new Vector3D(0, -1, 0); } }
        public static Vector3D forward { get { return new Vector3D(0, 0, 1); } }
        public static Vector3D left { get { return new Vector3D(-1, 0, 0); } }
        public static Vector3D one { get { return new Vector3D(1, 1, 1); } }
        public static Vector3D right { get { return new Vector3D(1, 0, 0); } }
        public static Vector3D up { get { return new Vector3D(0, 1, 0); } }
        public static Vector3D zero { get { return new Vector3D(0, 0, 0); } }

        public static Vector3D Scale(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        //operators

        public static Vector3D operator +(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.x + b.x, a.y + b.y, a.z + b.z);
        }
        public static Vector3D operator *(Vector3D a, double d)
        {
            return new Vector3D(a.x * d, a.y * d, a.z * d);
        }
        public static Vector3D operator *(double d, Vector3D a)
        {
            return a * d;
        }
        public static Vector3D operator /(Vector3D a, double d)
        {
            // 1F is promoted to double, so the reciprocal is computed in double precision. d = 0
            // gives infinite components, or NaN where a component is 0.
            return a * (1F / d);
        }
        public static Vector3D operator -(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.x - b.x, a.y - b.y, a.z - b.z);
        }
        public static Vector3D operator -(Vector3D a)
        {
            return new Vector3D(-a.x, -a.y, -a.z);
        }
        /// <summary>
        /// Rotates v as q·v·q*. The first four lines form q·(0, v), with local x holding its scalar
        /// part and y, z, w its vector part; the next three multiply by the conjugate of q. This is
        /// a rotation only for a unit q, since the conjugate stands in for the inverse.
        /// </summary>
        public static Vector3D operator *(QuaternionD q, Vector3D v)
        {
            double x = -q.x * v.x - q.y * v.y - q.z * v.z;
            double y = q.w * v.x + q.y * v.z - q.z * v.y;
            double z = q.w * v.y + q.z * v.x - q.x * v.z;
            double w = q.w * v.z + q.x * v.y - q.y * v.x;

            QVProduct.x = -x * q.x + y * q.w - z * q.z + w * q.y;
            QVProduct.y = -x * q.y + z * q.w - w * q.x + y * q.z;
            QVProduct.z = -x * q.z + w * q.w - y * q.y + z * q.x;
            return QVProduct;
        }
        /// <summary>
        /// Operand order does not matter: v * q gives the same rotation as q * v.
        /// </summary>
        public static Vector3D operator *(Vector3D v, QuaternionD q)
        {
            return q * v;
        }
        public static bool operator ==(Vector3D lhs, Vector3D rhs)
        {
            // The threshold on squared distance is about 1e-10, so vectors within about 1e-5
            // compare equal; != is the exact complement.
            return SqrDistance(ref lhs, ref rhs) < 9.999999439624929E-11;
        }
        public static bool operator !=(Vector3D lhs, Vector3D rhs)
        {
            return SqrDistance(ref lhs, ref rhs) >= 9.999999439624929E-11;
        }
        /// <summary>
        /// Each component is narrowed to float, keeping roughly seven significant digits, so large
        /// coordinates lose precision. The reverse conversion is implicit because widening loses
        /// nothing.
        /// </summary>
        public static explicit operator Vector3(Vector3D v)
        {
            scratchVector3.x = (float)v.x;
            scratchVector3.y = (float)v.y;
            scratchVector3.z = (float)v.z;
            return scratchVector3;
        }
        public static implicit operator Vector3D(Vector3 v)
        {
            scratchVector3D.x = v.x;
            scratchVector3D.y = v.y;
            scratchVector3D.z = v.z;
            return scratchVector3D;
        }

        /// <summary>
        /// Keeps x and y and drops z; converting from Vector2 sets z to 0.
        /// </summary>
        public static explicit operator Vector2(Vector3D v)
        {
            return (Vector2)new Vector3((float)v.x, (float)v.y);
        }

        public static implicit operator Vector3D(Vector2 v)
        {
            return new Vector3D(v.x, v.y, 0);
        }

    }
}
