/*
 * GLPointsData keeps managed copies of point positions, colors and sizes next to a native buffer
 * that GLPoints builds from them. UpdateVBO must run before the per-point setters, because they
 * write into that buffer. After its camera renders, GLPointRenderer draws each entry of
 * ListPointsData between DrawPoints_start and DrawPoints_finish.
 */
using UnityEngine;
using Platform;

public struct GLPointsParams
{
	public GLPointsParams(float minSize, float maxSize, float sizeScale, float fadeTreshold, float distanceAttenuation)
	{
		MinSize = minSize;
		MaxSize = maxSize;
		SizeScale = sizeScale;
		FadeTreshold = fadeTreshold;
		DistanceAttenuation = distanceAttenuation;
		MaxAlpha = 1;
	}
	
	public float MinSize;
	
	public float MaxSize;
	
	public float DistanceAttenuation;
	
	public float FadeTreshold;
	
	public float MaxAlpha;
	
	public float SizeScale;
}

public class GLPointsData
{
	public Material Mat = null;
	
	public Vector3[] Points = null;
	
	public ColorByte[] Colors = null;
	
	public float[] Sizes = null;
	
	public GLPointsParams Params;
	
	public bool Active;
	
	public PointRendererArrays VBO = null;
	
	public string name = string.Empty;
	
	public Vector3 PointsDataPosition = Vector3.zero;
	
	public Quaternion PointsDataRotation = Quaternion.identity;
	
	public void UpdateVBO()
	{
		// Builds a new buffer from the three arrays as they are now; the setters below edit only
		// single entries of it.
		VBO = GLPoints.GenerateArrays(Points, Colors, Sizes);
	}
	
	/// <summary>
	/// Writes the point's color with the new alpha to the native buffer but leaves Colors untouched,
	/// so a later UpdateVBO restores the old alpha.
	/// </summary>
	public void SetPointAlpha(int index, float alpha)
	{
		ColorByte [] cb = {Colors [index]};
		// The cast truncates: alpha 0.5 gives 127.
		cb[0].a = (byte)(alpha * 255);
		GLPoints.UpdatePointColor(VBO, index, cb);
	}
	
	public void SetPointColor(int index, Color c)
	{
		ColorByte [] cb = {new ColorByte (c.r, c.g, c.b, c.a)};
		Colors [index] = cb[0];
		GLPoints.UpdatePointColor(VBO, index, cb);
	}
	
	public void SetPointPosition(int index, Vector3 p)
	{
		float[] vp = {p.x, p.y, p.z};
		Points [index] = p;
		GLPoints.UpdatePointPosition(VBO, index, vp);
	}
}

public class GLPointRenderer : MonoBehaviour
{
	public System.Collections.Generic.List<GLPointsData> ListPointsData = new System.Collections.Generic.List<GLPointsData>();

	void OnPostRender() {
		GLPoints.DrawPoints_start();
		foreach (var data in ListPointsData)
		{
			DrawPointsData(data);
		}
		GLPoints.DrawPoints_finish();
	}
	
	void Update()
	{
	}
	
	public void DrawPointsData(GLPointsData data)
	{
		// MinSize is capped to MaxSize on every draw, inactive data included: a min of 8 with a
		// max of 5 becomes 5.
		data.Params.MinSize = Mathf.Min(data.Params.MinSize, data.Params.MaxSize);

		if (!data.Active)
			return;
		
		if (data.Mat == null) {
			return;
		}

		if (!data.Mat.SetPass(0)) {
			Debug.LogError("Can't set pass");
			return;
		}
		
		
		Matrix4x4 model;
		float scale = data.Params.SizeScale;
		// SizeScale scales the whole point set, so it spreads the positions as well; the
		// projection is passed separately.
		model = camera.worldToCameraMatrix * Matrix4x4.TRS(data.PointsDataPosition, data.PointsDataRotation, new Vector3(scale, scale, scale));
		GLPoints.DrawPoints(camera.GetInstanceID(), camera.projectionMatrix, model, data.VBO, data.Params);
	}
}
