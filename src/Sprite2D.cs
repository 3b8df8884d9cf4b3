/*
 * Builds one quad of width by height, centered on the object's origin in the XY plane, showing a
 * sub-rectangle of the material; it runs on Awake, also in edit mode, and on the next Update after
 * IsDirty is set.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class Sprite2D : MonoBehaviour {
	MeshFilter meshFilter;
	MeshRenderer meshRenderer;
	
	public float uv_left;
	public float uv_top;
	public float uv_width;
	public float uv_height;
	public Material material;
	public float width;
	public float height;
	
	public bool IsDirty;
	
	void Awake() {
		UpdateMesh ();
	}
	
	public void UpdateMesh() {
		
		// Missing renderer and filter components are added; an existing shared mesh is rewritten
		// in place, so every object sharing it changes too.
		meshFilter = gameObject.GetComponent<MeshFilter>();
		meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if (meshRenderer == null) {
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
		}
		if (meshFilter == null) {
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}
		
		if (material != null) {
			meshRenderer.renderer.sharedMaterial = material;
		}
				
		float w2 = 0.5f * width;
		float h2 = 0.5f * height;
		Vector3 p1 = new Vector3 (-w2, -h2, 0);
		Vector3 p2 = new Vector3 (-w2, h2, 0);
		Vector3 p3 = new Vector3 (w2, -h2, 0);
		Vector3 p4 = new Vector3 (w2, h2, 0);
		
		if (meshFilter.sharedMesh == null) meshFilter.sharedMesh = new Mesh();
		Mesh mesh = meshFilter.sharedMesh;
		
		mesh.vertices = new Vector3[] { p1, p2, p3, p4 };
		// uv_top counts from the top, so v is flipped: uv_top 0.25 with uv_height 0.5 gives v from
		// 0.25 to 0.75.
		mesh.uv = new Vector2[]{
		new Vector2 (uv_left, 1-uv_top-uv_height),
		new Vector2 (uv_left, 1-uv_top), 
		new Vector2 (uv_left+uv_width,1-uv_top-uv_height),
		new Vector2 (uv_left+uv_width,1-uv_top)
		};
		mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
		
		mesh.RecalculateBounds();

	}
	
	void Update () {
		if (IsDirty) {
			IsDirty = false;
			UpdateMesh();
		}
	}
}
