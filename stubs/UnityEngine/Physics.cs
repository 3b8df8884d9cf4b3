// Stand-in for the engine (Unity): colliders and ray casts against spheres and boxes.
using System.Linq;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
	}

	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Centred on the transform and sized by its lossy scale, ignoring center, size, radius and
		/// rotation, unlike Unity's bounds around the collider's world shape.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
		/// <summary>
		/// Never hits, so a TerrainCollider is never found by a ray cast here, unlike in Unity.
		/// </summary>
		internal virtual bool Hit(Ray ray, out float distance) { distance = 0f; return false; }
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			float d;
			hitInfo = new RaycastHit();
			if (!enabled || !Hit(ray, out d) || d > maxDistance)
				return false;
			var p = ray.GetPoint(d);
			// The normal points away from the transform's position, not along the surface as
			// Unity's does for a box or an offset sphere.
			hitInfo = new RaycastHit { point = p, distance = d, collider = this, normal = (p - transform.position).normalized };
			return true;
		}
	}

	public partial class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
		public Vector3 center { get; set; }
		internal override bool Hit(Ray ray, out float distance)
		{
			var s = transform.lossyScale;
			float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			var oc = ray.origin - transform.TransformPoint(center);
			float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r, disc = b * b - c;
			distance = 0f;
			if (disc < 0f)
				return false;
			float sq = Mathf.Sqrt(disc);
			distance = -b - sq >= 0f ? -b - sq : -b + sq;
			return distance >= 0f;
		}
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }
		internal override bool Hit(Ray ray, out float distance)
		{
			// In the box's own space, where it is axis-aligned.
			var o = transform.InverseTransformPoint(ray.origin) - center;
			var d = transform.InverseTransformDirection(ray.direction);
			var s = transform.lossyScale;
			d = new Vector3(d.x / (s.x == 0 ? 1 : s.x), d.y / (s.y == 0 ? 1 : s.y), d.z / (s.z == 0 ? 1 : s.z));
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float half = At(size, i) * 0.5f, oi = At(o, i), di = At(d, i);
				if (Mathf.Abs(di) < 1e-9f)
				{
					if (oi < -half || oi > half)
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float t1 = (-half - oi) / di, t2 = (half - oi) / di;
				tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
				tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
			}
			float t = tmin >= 0f ? tmin : tmax;
			var local = o + d * t;
			distance = Vector3.Distance(ray.origin, transform.TransformPoint(local + center));
			return tmax >= tmin && t >= 0f;
		}
		static float At(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
	}

	public partial class TerrainCollider : Collider { }

	public static partial class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			bool hit = false;
			foreach (var c in Object.FindObjectsOfType<Collider>())
			{
				RaycastHit h;
				if ((layerMask & (1 << c.gameObject.layer)) == 0 || !c.Raycast(ray, out h, maxDistance))
					continue;
				if (!hit || h.distance < hitInfo.distance)
					hitInfo = h;
				hit = true;
			}
			return hit;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(start, end - start), out hitInfo, Vector3.Distance(start, end), layerMask);
		}
	}
}
