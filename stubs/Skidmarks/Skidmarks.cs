// Stand-in for the skid-mark mesh script of the engine maker's car sample project (outside code),
// written from its one caller, SLW_StaticSkidmarks: it keeps the marks it is given and joins each to
// the mark it continues with a flat quad in its mesh.
using UnityEngine;

/// <summary>
/// Holds the last maxMarks marks (the owner sets maxMarks before the first mark); the oldest gives way
/// to the newest. The mesh is rebuilt at the end of a frame that added marks.
/// </summary>
public class Skidmarks : MonoBehaviour
{
	public int maxMarks;

	// Across the track, in world units.
	const float Width = 0.3f;

	Vector3[] points;
	Vector3[] normals;
	float[] strengths;
	// The slot of the mark each mark continues, -1 for the first of a track.
	int[] joins;
	int count;
	bool changed;

	/// <summary>
	/// Keeps a mark and returns its slot. The caller hands that slot back with its next mark to
	/// continue the track; a slot that holds no mark yet starts a new one.
	/// </summary>
	public int AddSkidMark(Vector3 point, Vector3 normal, float intensity, int lastIndex)
	{
		if (points == null)
		{
			points = new Vector3[maxMarks];
			normals = new Vector3[maxMarks];
			strengths = new float[maxMarks];
			joins = new int[maxMarks];
		}
		int slot = count % maxMarks;
		int next = (slot + 1) % maxMarks;
		// The mark after this slot no longer continues the one being replaced.
		if (count >= maxMarks && joins[next] == slot)
			joins[next] = -1;
		points[slot] = point;
		normals[slot] = normal;
		strengths[slot] = intensity;
		joins[slot] = lastIndex >= 0 && lastIndex < Mathf.Min(count, maxMarks) && lastIndex != slot ? lastIndex : -1;
		count++;
		changed = true;
		return slot;
	}

	void LateUpdate()
	{
		if (!changed)
			return;
		changed = false;
		int n = Mathf.Min(count, maxMarks);
		var vertices = new Vector3[n * 4];
		var colors = new Color[n * 4];
		var triangles = new int[n * 6];
		for (int i = 0; i < n; i++)
		{
			int from = joins[i];
			if (from < 0)
				continue;
			Vector3 across = Vector3.Cross(points[i] - points[from], normals[i]).normalized * (Width / 2);
			int v = i * 4;
			vertices[v] = points[from] - across;
			vertices[v + 1] = points[from] + across;
			vertices[v + 2] = points[i] - across;
			vertices[v + 3] = points[i] + across;
			colors[v] = colors[v + 1] = new Color(0, 0, 0, strengths[from]);
			colors[v + 2] = colors[v + 3] = new Color(0, 0, 0, strengths[i]);
			int t = i * 6;
			triangles[t] = v;
			triangles[t + 1] = triangles[t + 4] = v + 2;
			triangles[t + 2] = triangles[t + 3] = v + 1;
			triangles[t + 5] = v + 3;
		}
		var filter = GetComponent<MeshFilter>();
		if (filter == null)
			filter = gameObject.AddComponent<MeshFilter>();
		filter.mesh.Clear();
		filter.mesh.vertices = vertices;
		filter.mesh.colors = colors;
		filter.mesh.triangles = triangles;
	}
}
