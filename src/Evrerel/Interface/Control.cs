using UnityEngine;

namespace Evrerel.Interface
{
/// <summary>
/// Base of every screen element. The rect is laid out in design units (DU) relative to the screen
/// centre, y up; one DU is PixelScale pixels, and the HUD camera shows one pixel per world unit.
/// Per axis the anchor places the control inside its parent's rect: MIN_SIDE from the low edge
/// plus BorderMin, MAX_SIDE from the high edge minus BorderMax, CENTER in the middle, BOTH_SIDE
/// stretched between both borders.
/// </summary>
public class Control : MonoBehaviour
{
	public enum anchor { MIN_SIDE, MAX_SIDE, CENTER, BOTH_SIDE, LEFT = MIN_SIDE, RIGHT = MAX_SIDE }

	public anchor[] Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
	public Vector2 DesignSize;
	public Vector2 BorderMin;
	public Vector2 BorderMax;
	public float alpha = 1f;
	public bool mouseControl = true;

	Rect _rect;
	bool _laidOut;
	float _parentAlpha = 1f;

	public virtual void Awake()
	{
	}

	protected virtual void OnEnable()
	{
		MouseManager.Register(this);
		OnEnableImplEvrerel();
	}

	protected virtual void OnDisable()
	{
		MouseManager.Unregister(this);
		OnDisableImplEvrerel();
	}

	public virtual void OnEnableImplEvrerel() { }
	public virtual void OnDisableImplEvrerel() { }
	public virtual void ForceInit() { }

	public virtual bool MouseControl
	{
		get { return mouseControl; }
		set { mouseControl = value; }
	}

	public void SetActive(bool active)
	{
		if (gameObject.activeSelf != active)
			gameObject.SetActive(active);
	}

	public float PixelScale
	{
		get { return Utils.PixelScale(0); }
	}

	// Screen rect in DU, centred on the origin.
	static Rect ScreenRect(float pixelScale)
	{
		float w = Screen.width / pixelScale, h = Screen.height / pixelScale;
		return new Rect(-w / 2, -h / 2, w, h);
	}

	static void Place(anchor a, float pMin, float pMax, float bMin, float bMax, float size, out float min, out float max)
	{
		switch (a)
		{
			case anchor.MIN_SIDE:
				min = pMin + bMin;
				max = min + size;
				break;
			case anchor.MAX_SIDE:
				max = pMax - bMax;
				min = max - size;
				break;
			case anchor.BOTH_SIDE:
				min = pMin + bMin;
				max = pMax - bMax;
				break;
			default:
				min = (pMin + pMax - size) / 2;
				max = min + size;
				break;
		}
	}

	Rect CalcRect(Rect p)
	{
		float x0, x1, y0, y1;
		Place(Anchor[0], p.xMin, p.xMax, BorderMin.x, BorderMax.x, DesignSize.x, out x0, out x1);
		Place(Anchor[1], p.yMin, p.yMax, BorderMin.y, BorderMax.y, DesignSize.y, out y0, out y1);
		return new Rect(x0, y0, x1 - x0, y1 - y0);
	}

	// The laid-out rect in DU; before the first layout, the rect it would get on the screen.
	public Rect DesignRect
	{
		get { return _laidOut ? _rect : CalcRect(ScreenRect(PixelScale)); }
	}

	public void Layout(Control parent = null)
	{
		float ps = PixelScale;
		if (parent == null)
		{
			_parentAlpha = 1f;
			LayoutIn(ScreenRect(ps), ps);
		}
		else
		{
			_parentAlpha = parent._parentAlpha * parent.alpha;
			LayoutIn(parent.DesignRect, ps);
		}
	}

	void LayoutIn(Rect parentRect, float ps)
	{
		_rect = CalcRect(parentRect);
		_laidOut = true;
		var pos = transform.position;
		transform.position = new Vector3(_rect.center.x * ps, _rect.center.y * ps, pos.z);
		OnLayout();
		ApplyAlpha(_parentAlpha * alpha);
		LayoutChildren(transform, ps);
	}

	void LayoutChildren(Transform t, float ps)
	{
		foreach (Transform child in t)
		{
			if (!child.gameObject.activeSelf)
				continue;
			var c = child.GetComponent<Control>();
			if (c != null)
			{
				c._parentAlpha = _parentAlpha * alpha;
				c.LayoutIn(_rect, ps);
			}
			else
				LayoutChildren(child, ps);
		}
	}

	public virtual void OnLayout()
	{
	}

	// Opacity of the subtree: a control with its own renderer shows alpha through the material.
	protected virtual void ApplyAlpha(float a)
	{
		var r = renderer;
		if (r != null && r.sharedMaterial != null && r.sharedMaterial.HasProperty("_Color"))
		{
			var c = r.material.color;
			c.a = a;
			r.material.color = c;
		}
	}

	protected float EffectiveAlpha
	{
		get { return _parentAlpha * alpha; }
	}

	public Vector2 get_size(bool designUnits = true)
	{
		var r = DesignRect;
		return designUnits ? new Vector2(r.width, r.height) : new Vector2(r.width, r.height) * PixelScale;
	}

	// Size in pixels.
	public Vector2 size
	{
		get { return get_size(false); }
	}

	// Centre in pixels relative to the screen centre, y up.
	public Vector2 position
	{
		get { return DesignRect.center * PixelScale; }
	}

	// Screen-pixel rect (origin bottom-left), as input reports positions.
	public Rect ScreenPixelRect
	{
		get
		{
			var r = DesignRect;
			float ps = PixelScale;
			return new Rect(r.x * ps + Screen.width / 2f, r.y * ps + Screen.height / 2f, r.width * ps, r.height * ps);
		}
	}

	// Size that encloses the child controls (with their borders) along the chosen axes.
	public Vector2 get_sufficient_size(bool vertical, bool horizontal)
	{
		var s = DesignSize;
		if (horizontal)
			s.x = 0;
		if (vertical)
			s.y = 0;
		foreach (Transform child in transform)
		{
			var c = child.GetComponent<Control>();
			if (c == null || !child.gameObject.activeSelf)
				continue;
			if (horizontal)
				s.x = Mathf.Max(s.x, c.BorderMin.x + c.DesignSize.x + c.BorderMax.x);
			if (vertical)
				s.y = Mathf.Max(s.y, c.BorderMin.y + c.DesignSize.y + c.BorderMax.y);
		}
		return s;
	}

	// Rounds a DU length so that its pixel length is an even whole number.
	public float EvenSize(float v)
	{
		float ps = PixelScale;
		return Mathf.Round(v * ps / 2f) * 2f / ps;
	}

	public float WholePixel(float v)
	{
		float ps = PixelScale;
		return Mathf.Round(v * ps) / ps;
	}

	public T GetChild<T>(string name, bool logMissing = true) where T : Component
	{
		var t = Utils.FindChildRecursively(transform, name);
		var result = t != null ? t.GetComponent<T>() : null;
		if (result == null && logMissing)
			Debug.Log(gameObject.name + ": no child " + name + " with " + typeof(T).Name);
		return result;
	}

	public virtual bool IsScrollable()
	{
		return false;
	}

	public virtual void OnBegin(Vector2 pos) { }
	public virtual void OnMove(Vector2 pos, Vector2 delta) { }
	public virtual void OnEnd() { }
	public virtual void OnClick(Vector2 pos) { }
	public virtual void OnSlide(Vector2 pos, Vector2 delta, float dt) { }
	public virtual void OnWheel(float dy) { }
	public virtual void OnMove2(Vector2[] pos, Vector2[] delta) { }
	public virtual void OnMoveRight(Vector2 pos, Vector2 delta) { }
}
}
