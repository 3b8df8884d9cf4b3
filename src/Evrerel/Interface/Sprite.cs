using System.Text.RegularExpressions;
using UnityEngine;

namespace Evrerel.Interface
{
/// <summary>
/// A control with a colour; colorTag names the style colour that Styles gives it per mode.
/// </summary>
public class Colored : Control
{
	public string colorTag;
	[SerializeField] Color _color = Color.white;

	public Color color
	{
		get { return _color; }
		set
		{
			_color = value;
			ApplyAlpha(EffectiveAlpha);
		}
	}

	protected override void ApplyAlpha(float a)
	{
		var r = renderer;
		if (r != null && r.sharedMaterial != null)
		{
			var c = _color;
			c.a *= a;
			r.material.color = c;
		}
	}
}

/// <summary>
/// A textured quad cut from an atlas: uv_* are pixels of the texture at scale 1, measured from the
/// top-left corner. The quad takes the control's laid-out size.
/// </summary>
public class SpriteBase : Colored
{
	public float uv_left, uv_top, uv_width, uv_height;
	public MeshFilter meshFilter;
	public MeshRenderer meshRenderer;

	public override void Awake()
	{
		base.Awake();
		EnsureMesh();
	}

	protected void EnsureMesh()
	{
		if (meshFilter == null)
			meshFilter = GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>();
		if (meshRenderer == null)
			meshRenderer = GetComponent<MeshRenderer>() ?? gameObject.AddComponent<MeshRenderer>();
	}

	protected Texture MainTexture
	{
		get { return meshRenderer != null && meshRenderer.sharedMaterial != null ? meshRenderer.sharedMaterial.mainTexture : null; }
	}

	// Size of the texture in its own pixels, which the uv pixels divide by.
	protected virtual Vector2 ScaledUVSize()
	{
		var tex = MainTexture;
		return tex != null ? new Vector2(tex.width, tex.height) : Vector2.zero;
	}

	public override void OnLayout()
	{
		UpdateMesh();
	}

	protected override void ApplyAlpha(float a)
	{
		UpdateColors();
	}

	public virtual void UpdateMesh()
	{
		EnsureMesh();
		var t = ScaledUVSize();
		if (t.x == 0 || t.y == 0)
			t = Vector2.one;
		var s = size / 2;
		var mesh = meshFilter.mesh;
		mesh.Clear();
		mesh.vertices = new[] { new Vector3(-s.x, -s.y, 0), new Vector3(s.x, -s.y, 0), new Vector3(-s.x, s.y, 0), new Vector3(s.x, s.y, 0) };
		float u0 = uv_left / t.x, u1 = (uv_left + uv_width) / t.x;
		float v0 = 1 - (uv_top + uv_height) / t.y, v1 = 1 - uv_top / t.y;
		mesh.uv = new[] { new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u0, v1), new Vector2(u1, v1) };
		mesh.triangles = new[] { 0, 1, 2, 3, 2, 1 };
		UpdateColors();
		mesh.RecalculateBounds();
	}

	protected void UpdateColors()
	{
		if (meshFilter == null)
			return;
		var mesh = meshFilter.mesh;
		var c = color;
		c.a *= EffectiveAlpha;
		var colors = new Color[mesh.vertices.Length];
		for (int i = 0; i < colors.Length; i++)
			colors[i] = c;
		mesh.colors = colors;
	}

	/// <summary>
	/// Loads the variant of a texture made for the scale nearest to pixelScale ("name" at scale 1,
	/// "name@2x" at 2 and so on) and reports the scale it chose.
	/// </summary>
	public static Texture AppropriateResource(string name, string folder, float pixelScale, ref float chosenScale)
	{
		var scales = (float[])Utils.SupportedScales.Clone();
		System.Array.Sort(scales, (a, b) => Mathf.Abs(a - pixelScale).CompareTo(Mathf.Abs(b - pixelScale)));
		foreach (var s in scales)
		{
			var tex = Resources.Load(folder + "/" + name + (s == 1f ? "" : "@" + s + "x")) as Texture;
			if (tex != null)
			{
				chosenScale = s;
				return tex;
			}
		}
		return null;
	}
}

/// <summary>
/// A sprite with its own material and texture. uv_size is what uv_* are measured in: (1,1) gives
/// normalized coordinates; zero means the texture's pixels.
/// </summary>
public class Sprite : SpriteBase
{
	public Vector2 uv_size;
	public bool keepProportions;

	public Material material
	{
		get
		{
			EnsureMesh();
			if (meshRenderer.sharedMaterial == null)
				meshRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
			return meshRenderer.material;
		}
	}

	protected override Vector2 ScaledUVSize()
	{
		return uv_size != Vector2.zero ? uv_size : base.ScaledUVSize();
	}

	public void SetMaterial(Material m)
	{
		EnsureMesh();
		meshRenderer.sharedMaterial = m;
		UpdateMesh();
	}

	public void SetTexture(Texture tex)
	{
		material.mainTexture = tex;
		UpdateMesh();
	}

	public bool SetTexture(string folder, string name)
	{
		var tex = Resources.Load(folder + "/" + name) as Texture;
		if (tex == null)
			return false;
		SetTexture(tex);
		return true;
	}

	public override void OnLayout()
	{
		// Keeping proportions fits the texture's aspect inside the design size.
		var tex = MainTexture;
		if (keepProportions && tex != null && tex.height > 0 && DesignSize.y > 0)
		{
			float aspect = (float)tex.width / tex.height;
			if (DesignSize.x / DesignSize.y > aspect)
				DesignSize.x = DesignSize.y * aspect;
			else
				DesignSize.y = DesignSize.x / aspect;
		}
		base.OnLayout();
	}
}

/// <summary>
/// A 9-slice sprite: the corners keep their pixel size (border_* in atlas pixels) and the edges
/// and middle stretch.
/// </summary>
public class Sprite9 : SpriteBase
{
	public float border_left, border_right, border_top, border_bottom;

	public override void UpdateMesh()
	{
		EnsureMesh();
		var t = ScaledUVSize();
		if (t.x == 0 || t.y == 0)
			t = Vector2.one;
		var s = size / 2;
		float ps = PixelScale;
		float[] xs = { -s.x, -s.x + border_left * ps, s.x - border_right * ps, s.x };
		float[] ys = { -s.y, -s.y + border_bottom * ps, s.y - border_top * ps, s.y };
		float[] us = { uv_left, uv_left + border_left, uv_left + uv_width - border_right, uv_left + uv_width };
		float[] vs = { uv_top + uv_height, uv_top + uv_height - border_bottom, uv_top + border_top, uv_top };
		var vertices = new Vector3[16];
		var uv = new Vector2[16];
		for (int j = 0; j < 4; j++)
			for (int i = 0; i < 4; i++)
			{
				vertices[j * 4 + i] = new Vector3(xs[i], ys[j], 0);
				uv[j * 4 + i] = new Vector2(us[i] / t.x, 1 - vs[j] / t.y);
			}
		var tris = new int[54];
		int k = 0;
		for (int j = 0; j < 3; j++)
			for (int i = 0; i < 3; i++)
			{
				int a = j * 4 + i;
				tris[k++] = a; tris[k++] = a + 1; tris[k++] = a + 4;
				tris[k++] = a + 5; tris[k++] = a + 4; tris[k++] = a + 1;
			}
		var mesh = meshFilter.mesh;
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = tris;
		UpdateColors();
		mesh.RecalculateBounds();
	}
}

/// <summary>
/// A line of text shown through a TextMesh. Widths are measured in DU from per-character advances
/// at BaseCharacterSize; an expected box shrinks the size so the text fits.
/// </summary>
public class SpriteText : Colored
{
	public string characterSizeTag;
	public bool RichText;
	public bool HasVerticalLimit = true;
	[SerializeField] string _text = "";
	[SerializeField] float _characterSize = 16f;
	Vector2 _expected;

	TextMesh Mesh
	{
		get { return GetComponent<TextMesh>() ?? gameObject.AddComponent<TextMesh>(); }
	}

	public string Text
	{
		get { return _text; }
		set
		{
			_text = value ?? "";
			Mesh.text = _text;
			FitExpected();
		}
	}

	public float BaseCharacterSize
	{
		get { return _characterSize; }
		set
		{
			_characterSize = value;
			Mesh.characterSize = value;
			FitExpected();
		}
	}

	public Color textColor
	{
		get { return color; }
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	protected override void ApplyAlpha(float a)
	{
		var c = color;
		c.a *= a;
		Mesh.color = c;
	}

	public void SetExpectedWidthAndHeight(int width, int height)
	{
		_expected = new Vector2(width, height);
		FitExpected();
	}

	void FitExpected()
	{
		if (_expected == Vector2.zero)
			return;
		float size = _characterSize;
		float w = GetTextWidthForCharacterSize(_text, size);
		if (w > _expected.x && w > 0)
			size *= _expected.x / w;
		if (HasVerticalLimit)
			size = Mathf.Min(size, _expected.y);
		Mesh.characterSize = size;
	}

	public float GetTextWidth(string text)
	{
		return GetTextWidthForCharacterSize(text, _characterSize);
	}

	public float GetTextWidthForCharacterSize(string text, float characterSize)
	{
		if (string.IsNullOrEmpty(text))
			return 0;
		if (RichText)
			text = Regex.Replace(text, "<[^>]*>", "");
		float w = 0;
		foreach (var ch in text)
			w += Advance(ch);
		return w * characterSize;
	}

	// Advance of a character in units of the character size.
	static float Advance(char ch)
	{
		if ("iljI.,:;'!| ".IndexOf(ch) >= 0)
			return 0.3f;
		if ("mwMW".IndexOf(ch) >= 0)
			return 0.85f;
		if (char.IsUpper(ch) || char.IsDigit(ch))
			return 0.65f;
		return 0.55f;
	}
}
}
