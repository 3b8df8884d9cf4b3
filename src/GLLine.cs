using UnityEngine;

public class GLLine : MonoBehaviour {
	public Vector3[] data = null;
	public long start = 0;
	public long count = 0;
	
	public ColorByte[] colors = null;
	public int colors_start = 0;
	
	public Color color = new Color(1,1,1,1);
	
	public float TargetAlpha { get; set; }

	/// <summary>
	/// Registers with the first GLLineRenderer found; a line created when none exists is never
	/// drawn.
	/// </summary>
	void Awake()
	{
		var renderer = FindObjectOfType(typeof(GLLineRenderer));
		if (renderer != null)
		{
			(renderer as GLLineRenderer).Lines.Add(this);
		}
		// Lines start fully targeted visible; color.a then eases toward this value each frame.
		TargetAlpha = 1;
	}

	/// <summary>
	/// Leaves every renderer that draws it, the eye cameras' copies too, so none reads it once gone.
	/// </summary>
	void OnDestroy()
	{
		foreach (GLLineRenderer renderer in FindObjectsOfType(typeof(GLLineRenderer)))
			renderer.Lines.Remove(this);
	}
}
