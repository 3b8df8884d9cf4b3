using UnityEngine;

/// <summary>
/// A quad of fixed size cut from the material's texture: uv_* are texture pixels measured from the
/// top-left corner, xy_width is the quad's width and its height keeps the cell's proportions.
/// </summary>
public class ConstSprite : MonoBehaviour {
	public Material material;
	public float uv_left;
	public float uv_top;
	public float uv_width;
	public float uv_height;
	public float xy_width = 1;
	
	MeshFilter meshFilter;
	MeshRenderer meshRenderer;
	
	public void UpdateMesh() {
		meshFilter = gameObject.GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>();
		meshRenderer = gameObject.GetComponent<MeshRenderer>() ?? gameObject.AddComponent<MeshRenderer>();
		if (material != null) {
			meshRenderer.sharedMaterial = material;
		}
		
		// Without a texture the uv values are taken as already normalized.
		Texture tex = material != null ? material.mainTexture : null;
		float tw = tex != null ? tex.width : 1;
		float th = tex != null ? tex.height : 1;
		
		float w2 = 0.5f * xy_width;
		float h2 = uv_width != 0 ? w2 * uv_height / uv_width : w2;
		
		if (meshFilter.sharedMesh == null) meshFilter.sharedMesh = new Mesh();
		Mesh mesh = meshFilter.sharedMesh;
		mesh.vertices = new Vector3[] { new Vector3(-w2, -h2, 0), new Vector3(-w2, h2, 0), new Vector3(w2, -h2, 0), new Vector3(w2, h2, 0) };
		float u0 = uv_left / tw, u1 = (uv_left + uv_width) / tw;
		float v0 = 1 - (uv_top + uv_height) / th, v1 = 1 - uv_top / th;
		mesh.uv = new Vector2[] { new Vector2(u0, v0), new Vector2(u0, v1), new Vector2(u1, v0), new Vector2(u1, v1) };
		mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
		mesh.RecalculateBounds();
	}
	
	public void SetColors(Color color) {
		if (meshFilter == null) UpdateMesh();
		Mesh mesh = meshFilter.sharedMesh;
		Color[] colors = new Color[mesh.vertices.Length];
		for (int i = 0; i < colors.Length; i++) colors[i] = color;
		mesh.colors = colors;
	}
}
