/*
 * Builds one textured quad. Its main UVs scroll with sliderPos and wrap every repeat_height
 * pixels, while a second UV set maps a fixed background region. GenerateMesh, run from Awake, sets
 * the vertices and both UV sets and caches the texture size. LateUpdate then scrolls by shifting
 * the material's texture offset instead of rebuilding the mesh.
 */
using UnityEngine;
using Evrerel.Lib;

public class SliderSprite : MonoBehaviour
{
	public int uv_left, uv_top, uv_width, uv_height;
	public float xy_width;

	public int repeat_height = 82;

	public int back_uv_left, back_uv_top, back_uv_width = 48, back_uv_height = 640;
	public float back_xy_width = 48;

	Mesh mesh;
	Vector3[] vertices;
	int[] triIndices;

	Vector2[] UVs;
	Vector2[] UV2s;

	float texWidth, texHeight;

	public double sliderPos;

	public Vector2 PixelSpaceToUVSpace(Vector2 xy)
	{
		var texture = renderer.material.GetTexture("_MainTex");
		Vector2 uv = new Vector2(xy.x / texture.width, xy.y / texture.height);
		return uv;
	}

	public Vector2 PixelSpaceToUVSpace(int x, int y)
	{
		return PixelSpaceToUVSpace(new Vector2(x, y));
	}

	/// <summary>
	/// Pixel rows count from the top, so V is flipped; for example, y 0 on a 256-high texture gives
	/// v 1.
	/// </summary>
	public Vector2 PixelCoordToUVCoord(Vector2 xy)
	{
		Vector2 uv = PixelSpaceToUVSpace(xy);
		uv.y = 1-uv.y;
		return uv;
	}

	public Vector2 PixelCoordToUVCoord(int x, int y)
	{
		return PixelCoordToUVCoord(new Vector2(x, y));
	}

	void Awake()
	{
		mesh = gameObject.AddComponent<MeshFilter>().mesh;

		vertices = new Vector3[4];

		UVs = new Vector2[4];
		UV2s = new Vector2[4];

		// Two triangles over the corners, ordered left-bottom, right-bottom, left-top, right-top.
		triIndices = new int[6] {0,1,2, 3,2,1};

		sliderPos = 0;
		GenerateMesh();
	}


	void Start ()
	{

	}

	/// <summary>
	/// Converts a top-origin pixel rectangle to bottom-origin UVs; for example, top 0 and height 64
	/// on a 256 texture give v from 0.75 to 1.
	/// </summary>
	private static void FillUV(Vector2[] uvs, float uv_left, float uv_top, float uv_width, float uv_height, float ww, float hh)
	{
		//left top
		uvs[0] = new Vector2(uv_left / ww, (hh - uv_height - uv_top) / hh);
		//right top
		uvs[1] = new Vector2((uv_left + uv_width) / ww, (hh- uv_height - uv_top) / hh);
		//left bottom
		uvs[2] = new Vector2(uv_left / ww, (hh - uv_top) / hh);
		//right bottom
		uvs[3] = new Vector2((uv_left + uv_width) / ww, (hh - uv_top) / hh);
	}
	
	public void LateUpdate ()
	{
		float texOffset = (float)MathEx.Remainder(sliderPos, repeat_height);

		// texWidth and texHeight are cached by GenerateMesh, which Awake runs before any
		// LateUpdate.
		float uv_left_tex = uv_left / texWidth;
		renderer.material.SetTextureOffset("_MainTex", new Vector2(uv_left_tex, (uv_top - texOffset) / texHeight));
	}

	public virtual void GenerateMesh()
	{
		mesh.Clear();
		renderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;

		// A zero or negative region leaves the mesh cleared and empty.
		if (uv_height <= 0 || uv_width <= 0)
			return;

		Texture texture = renderer.material.mainTexture;

		float texOffset = (float)MathEx.Remainder(sliderPos, repeat_height);

		float ww = texture.width;
		float hh = texture.height;
		texWidth = texture.width;
		texHeight = texture.height;
		FillUV(UVs, 0, uv_top + texOffset, uv_width, uv_height, ww, hh);
		FillUV(UV2s, back_uv_left, back_uv_top, back_uv_width, back_uv_height, ww, hh);


		float xLength = 0.5f * xy_width;
		// Height follows the region's aspect ratio. For example, width 48 with a 64x128 region
		// gives half extents of 24 by 48.
		float yLength = xLength * uv_height / uv_width;
		//left bottom
		vertices[0] = new Vector3(-xLength, -yLength, 0f);

		//right bottom
		vertices[1] = new Vector3(xLength, -yLength, 0f);

		//left top
		vertices[2] = new Vector3(-xLength, yLength, 0f);

		//right top
		vertices[3] = new Vector3(xLength, yLength, 0f);

		mesh.vertices = vertices;
		mesh.uv = UVs;
		mesh.uv2 = UV2s;
		mesh.triangles = triIndices;
	}
}
