using UnityEngine;

namespace Evrerel.Interface
{
/// <summary>
/// A control that calls OnButtonClick when a press is released over it. While pressed it shows
/// its "pressed" child instead of "normal"; a press dragged off the button no longer clicks.
/// </summary>
public class Button : Control
{
	public delegate void OnClickDelegate(Button sender);

	public OnClickDelegate OnButtonClick;
	public GameObject normal;
	public GameObject pressed;

	bool _down;

	void FindStates()
	{
		if (normal == null)
		{
			var t = transform.Find("normal");
			if (t != null)
				normal = t.gameObject;
		}
		if (pressed == null)
		{
			var t = transform.Find("pressed");
			if (t != null)
				pressed = t.gameObject;
		}
	}

	void ShowPressed(bool down)
	{
		_down = down;
		FindStates();
		if (normal != null)
			normal.SetActive(!down);
		if (pressed != null)
			pressed.SetActive(down);
	}

	public override void OnBegin(Vector2 pos)
	{
		ShowPressed(true);
	}

	public override void OnMove(Vector2 pos, Vector2 delta)
	{
		ShowPressed(ScreenPixelRect.Contains(pos));
	}

	// A second finger turns the press into a gesture: the button lets go without a click.
	public override void OnMove2(Vector2[] pos, Vector2[] delta)
	{
		ShowPressed(false);
	}

	public override void OnEnd()
	{
		bool click = _down;
		ShowPressed(false);
		if (click)
			Click();
	}

	protected virtual void Click()
	{
		if (OnButtonClick != null)
			OnButtonClick(this);
	}
}

/// <summary>
/// A button with an on/off state that flips before OnButtonClick runs.
/// </summary>
public class CheckBox : Button
{
	public bool isOn;
	public GameObject on;
	public GameObject off;

	public bool GetOn()
	{
		return isOn;
	}

	public void SetOn(bool value)
	{
		isOn = value;
		if (on == null && transform.Find("on") != null)
			on = transform.Find("on").gameObject;
		if (off == null && transform.Find("off") != null)
			off = transform.Find("off").gameObject;
		if (on != null)
			on.SetActive(value);
		if (off != null)
			off.SetActive(!value);
	}

	protected override void Click()
	{
		SetOn(!isOn);
		base.Click();
	}
}

/// <summary>
/// Horizontal slider with a 0..1 Progress; a drag or tap on it moves the progress and raises
/// OnChanged (moving is true while the finger is down).
/// </summary>
public class Slider : Control
{
	public delegate void OnChangedDelegate(Slider who, float position, bool moving);

	public OnChangedDelegate OnChanged;
	public float RulerInset = 0;

	float _progress;
	Transform _thumb;

	public float Progress
	{
		get { return _progress; }
		set
		{
			_progress = Mathf.Clamp01(value);
			UpdateThumb();
		}
	}

	float Ruler
	{
		get { return Mathf.Max(0, size.x / 2 - RulerInset * PixelScale); }
	}

	void UpdateThumb()
	{
		if (_thumb == null && transform.childCount > 0)
			_thumb = transform.GetChild(0);
		if (_thumb == null)
			return;
		var p = _thumb.localPosition;
		p.x = Mathf.Lerp(-Ruler, Ruler, _progress);
		_thumb.localPosition = p;
	}

	void SetFromScreen(Vector2 pos, bool moving)
	{
		float r = Ruler;
		if (r <= 0)
			return;
		float x = pos.x - Screen.width / 2f - position.x;
		Progress = (x + r) / (2 * r);
		if (OnChanged != null)
			OnChanged(this, _progress, moving);
	}

	public override void OnBegin(Vector2 pos) { SetFromScreen(pos, true); }
	public override void OnMove(Vector2 pos, Vector2 delta) { SetFromScreen(pos, true); }
	public override void OnClick(Vector2 pos) { SetFromScreen(pos, false); }

	public override void OnEnd()
	{
		if (OnChanged != null)
			OnChanged(this, _progress, false);
	}

	public override void OnLayout()
	{
		UpdateThumb();
	}
}

/// <summary>A control whose subtree a camera renders clipped to the control's rect.</summary>
public class ClippingPanel : Control
{
	public Camera clippingCamera;

	public override void Awake()
	{
		base.Awake();
		if (clippingCamera == null)
			clippingCamera = GetComponent<Camera>() ?? gameObject.AddComponent<Camera>();
	}
}

/// <summary>Title bar with a title and back/restore/share buttons.</summary>
public class NavigationBar : Control
{
	public SpriteText Title;
	public Button BackButton;
	public Button RestoreButton;
	public Button ShareButton;
	bool _init;

	public override void Awake()
	{
		base.Awake();
		ForceInit();
	}

	public override void ForceInit()
	{
		if (_init)
			return;
		_init = true;
		var t = transform.Find("Title");
		if (t != null)
			Title = t.GetComponent<SpriteText>();
		BackButton = GetChild<Button>("BackButton", false);
		RestoreButton = GetChild<Button>("RestoreButton", false);
		ShareButton = GetChild<Button>("ShareButton", false);
	}
}

/// <summary>Old name of the time wheel; nothing uses it.</summary>
public class Spinner : Control
{
}

public enum PanelType { Search, Info, Menu, Store, NagScreen, AlertOk, AlertOkCancel }

public enum CropMode { CropPx, CropY, CropX, HorizontalBanner }

public interface IInterfaceObject
{
}

/// <summary>
/// A screen rect in rendering pixels, y from the top, with the blur intensity over it.
/// </summary>
public struct RectInfo
{
	public float x, y, width, height, intensity;

	public RectInfo(float x, float y, float w, float h, float intensity)
	{
		this.x = x;
		this.y = y;
		width = w;
		height = h;
		this.intensity = intensity;
	}

	public static implicit operator Rect(RectInfo r)
	{
		return new Rect(r.x, r.y, r.width, r.height);
	}
}
}
