// Stand-in for the skid-mark mesh script of the engine maker's car sample project (outside code): a
// procedural decal mesh of quads joined mark to mark, written from its caller SLW_StaticSkidmarks.
using UnityEngine;

/// <summary>
/// Skid-mark decal mesh: each mark joined to its previous mark becomes a quad strip segment
/// lying on the ground (a ring buffer of maxMarks marks). The mesh is rebuilt in LateUpdate after
/// marks were added.
/// </summary>
public class Skidmarks : MonoBehaviour
{
	public int maxMarks = 1024;
	public float markWidth = 0.275f;
	public float groundOffset = 0.02f;
	public float minDistance = 0.1f;

	class Mark
	{
		public Vector3 pos, normal, left, right;
		public float intensity;
		public int lastIndex;
	}

	Mark[] marks;
	int numMarks;
	bool updated;
	Mesh mesh;

	// The buffer is sized in Start, after the owner has set maxMarks.
	void Start()
	{
		marks = new Mark[maxMarks];
		var filter = GetComponent<MeshFilter>();
		if (filter == null)
			filter = gameObject.AddComponent<MeshFilter>();
		mesh = filter.mesh;
	}

	/// <summary>
	/// Adds a mark at pos and returns its index; lastIndex -1 starts a new strip. A mark closer than
	/// minDistance to its previous one is not added (the previous index is returned).
	/// </summary>
	public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex)
	{
		if (intensity <= 0)
			return -1;
		Mark last = lastIndex >= 0 ? marks[lastIndex] : null;
		if (last != null && (pos - last.pos).magnitude < minDistance)
			return lastIndex;

		int index = numMarks % maxMarks;
		var mark = new Mark();
		mark.pos = pos + normal * groundOffset;
		mark.normal = normal;
		mark.intensity = Mathf.Clamp01(intensity);
		mark.lastIndex = last != null ? lastIndex : -1;
		Vector3 dir = last != null ? mark.pos - last.pos : Vector3.forward;
		Vector3 side = Vector3.Cross(dir, normal).normalized * markWidth * 0.5f;
		mark.left = mark.pos + side;
		mark.right = mark.pos - side;
		if (last != null && last.lastIndex < 0)
		{
			last.left = last.pos + side;
			last.right = last.pos - side;
		}
		marks[index] = mark;
		numMarks++;
		updated = true;
		return index;
	}

	void LateUpdate()
	{
		if (!updated)
			return;
		updated = false;

		int count = Mathf.Min(numMarks, maxMarks);
		var vertices = new Vector3[count * 4];
		var normals = new Vector3[count * 4];
		var colors = new Color[count * 4];
		var uv = new Vector2[count * 4];
		var triangles = new int[count * 6];
		for (int i = 0; i < count; i++)
		{
			Mark mark = marks[i];
			// A strip start draws nothing.
			if (mark.lastIndex < 0)
				continue;
			Mark last = marks[mark.lastIndex];
			int v = i * 4;
			vertices[v] = last.left; vertices[v + 1] = last.right;
			vertices[v + 2] = mark.left; vertices[v + 3] = mark.right;
			uv[v] = new Vector2(0, 0); uv[v + 1] = new Vector2(1, 0);
			uv[v + 2] = new Vector2(0, 1); uv[v + 3] = new Vector2(1, 1);
			for (int k = 0; k < 4; k++)
			{
				normals[v + k] = mark.normal;
				colors[v + k] = new Color(0, 0, 0, k < 2 ? last.intensity : mark.intensity);
			}
			int t = i * 6;
			triangles[t] = v; triangles[t + 1] = v + 2; triangles[t + 2] = v + 1;
			triangles[t + 3] = v + 2; triangles[t + 4] = v + 3; triangles[t + 5] = v + 1;
		}
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.colors = colors;
		mesh.uv = uv;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
	}
}
