/*
 * Builds a 4×4 vertex grid whose outer columns and rows are fixed-size borders and whose middle
 * cell stretches, giving nine quads for a resizable frame. It rebuilds on Awake, also in edit
 * mode, and on the next Update after IsMeshDirty is set, and it needs a MeshFilter already on the
 * object.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class Sprite8 : MonoBehaviour {
	
	public enum HorizontalAnchor {
		Left,
		Center,
		Right
	}
	
	public float Width;
	public float Height;
	
	public float BorderLeft;
	public float BorderRight;
	public float BorderTop;
	public float BorderBottom;
	
	public Vector2 MinX1;
	public Vector2 MinX2;
	public Vector2 MaxX1;
	public Vector2 MaxX2;

	public bool IsMeshDirty = false;
	
	public HorizontalAnchor horizontalAnchor = HorizontalAnchor.Center;
    /// <summary>
    /// Vertex index is 4 × column + row; each triangle pair fills one of the nine cells, with the
    /// center cell last.
    /// </summary>
    private static int[] triangles = new int[] {
		0, 1, 4,
		4, 1, 5,
		1, 2, 5,
		5, 2, 6,
		2, 3, 6,
		6, 3, 7,
		
		4, 5, 8,
		8, 5, 9,
		6, 7, 10,
		10, 7, 11,
		
		8, 9, 12,
		12, 9, 13,
		9, 10, 13,
		13, 10, 14,
		10, 11, 14,
		14, 11, 15,
		
		5, 6, 9,
		9, 6, 10
	};
	
	void Awake() {
		UpdateMesh();
	}

	void Update () {
		if (IsMeshDirty) {
			UpdateMesh();
			IsMeshDirty = false;
		}
	}
	
	public void UpdateMesh() {
		MeshFilter mf = gameObject.GetComponent<MeshFilter>();
		
		float mHY0 = -0.5f*Height;
		float mHY1 = mHY0 + BorderBottom;
		
		float mHY3 = -mHY0;
		float mHY2 = mHY3 - BorderTop;
		
		float mDX0, mDX1, mDX2, mDX3;
		// The anchor decides where x = 0 falls; with Width 10, BorderLeft 2, BorderRight 3 and
		// Center, the columns land at -5, -3, 2 and 5.
		if (horizontalAnchor == HorizontalAnchor.Right) {
			mDX0 = -Width;
			mDX1 = mDX0 + BorderLeft;
			mDX3 = 0;
			mDX2 = -BorderRight;
		} else if (horizontalAnchor == HorizontalAnchor.Left) {
			mDX0 = 0;
			mDX1 = BorderLeft;
			mDX3 = Width;
			mDX2 = mDX3 - BorderRight;
		} else {
			mDX0 = -0.5f*Width;
			mDX1 = mDX0 + BorderLeft;
			mDX3 = -mDX0;		
			mDX2 = mDX3 - BorderRight;		
		}
		
		if (mf.sharedMesh == null) mf.sharedMesh = new Mesh();
		Mesh mesh = mf.sharedMesh;
		
		mesh.vertices = new Vector3[] {
			new Vector3(mDX0, mHY0, 0),
			new Vector3(mDX0, mHY1, 0),
			new Vector3(mDX0, mHY2, 0),
			new Vector3(mDX0, mHY3, 0),
			
			new Vector3(mDX1, mHY0, 0),
			new Vector3(mDX1, mHY1, 0),
			new Vector3(mDX1, mHY2, 0),
			new Vector3(mDX1, mHY3, 0),
			
			new Vector3(mDX2, mHY0, 0),
			new Vector3(mDX2, mHY1, 0),
			new Vector3(mDX2, mHY2, 0),
			new Vector3(mDX2, mHY3, 0),
			
			new Vector3(mDX3, mHY0, 0),
			new Vector3(mDX3, mHY1, 0),
			new Vector3(mDX3, mHY2, 0),
			new Vector3(mDX3, mHY3, 0)
		};
		
		// Vertices are written first so these indices are valid on a new mesh; triangles and UVs
		// are set only while the mesh has none, so later edits to the UV corner fields leave an
		// existing mesh alone.
		if (mesh.triangles.Length == 0) mesh.triangles = triangles;

		// MinX1 and MaxX1 land on the outer corners, and MinX2 and MaxX2 on the inner ones.
		if (mesh.uv.Length == 0) mesh.uv = new Vector2[] {
			MinX1,
			new Vector2(MinX1.x, MinX2.y),
			new Vector2(MinX1.x, MaxX2.y),
			new Vector2(MinX1.x, MaxX1.y),
			
			new Vector2(MinX2.x, MinX1.y),
			MinX2,
			new Vector2(MinX2.x, MaxX2.y),
			new Vector2(MinX2.x, MaxX1.y),
			
			new Vector2(MaxX2.x, MinX1.y),
			new Vector2(MaxX2.x, MinX2.y),
			MaxX2,
			new Vector2(MaxX2.x, MaxX1.y),
			
			new Vector2(MaxX1.x, MinX1.y),
			new Vector2(MaxX1.x, MinX2.y),
			new Vector2(MaxX1.x, MaxX2.y),
			MaxX1			
		};
		
		mesh.RecalculateBounds();
	}
}
