/*
 * Builds a horizontal label from a clickable caption with a prefab button on each side, and
 * animates both the button widths and any change of caption. Awake finds the caption, text and
 * background children and creates the two buttons. Update steps each button's width animation and
 * the caption animator every frame. OnLayout turns the current widths into button, icon and border
 * sizes and sets the label's total width. The Caption setter either applies new text at once or
 * queues a fade-out, resize, text swap and fade-in, and while that queue runs OnLayout leaves the
 * caption width alone.
 */
using System;
using UnityEngine;
using Evrerel.Interface;
using Color = UnityEngine.Color;
using Animator = Evrerel.Animator;

public class DynamicLabel : Control
{
	/// <summary>
	/// Full button width; a hidden button shrinks from this to 0, and half of it (24) is the
	/// smallest border kept beside the caption.
	/// </summary>
	const float BUTTON_WIDTH = 48;
	/// <summary>
	/// Icon edge at full button width; icons scale by SPRITE_WIDTH / BUTTON_WIDTH, so 28 at a width
	/// of 48 and 14 at 24.
	/// </summary>
	const float SPRITE_WIDTH = 28;
	const float BUTTON_SHOW_TIME = 0.3f;
	const float BUTTON_HIDE_TIME = 0.3f;
	
	Button _leftButton;
	Button _rightButton;
	Sprite _leftSprite;
	Sprite _rightSprite;
	Button _caption;
	SpriteText _text;
	Sprite9 _background;
	
	public string LeftButtonPrefab;
	public string RightButtonPrefab;
	public float CaptionLimit;
	
	/// <summary>
	/// Sequence for a caption change; it is null when no change is running, and IsCaptionAnimating
	/// reports exactly that.
	/// </summary>
	Animator _animator;
	AnimatedFloat _leftButtonSize;
	AnimatedFloat _rightButtonSize;
	
	public override void Awake()
	{
		base.Awake();
		
		_caption = GetChild<Button>("caption");
		_text = _caption.GetChild<SpriteText>("text");
		_text.Text = string.Empty;
		_background = GetChild<Sprite9>("background");
		
		// The buttons are built from the prefab name fields, so those fields must be filled in
		// before Awake runs.
		_leftButton = CreateButton(LeftButtonPrefab, true);
		_rightButton = CreateButton(RightButtonPrefab, false);
		_leftSprite = _leftButton.GetChild<Sprite>("icon");
		_rightSprite = _rightButton.GetChild<Sprite>("icon");
		
		_leftButtonSize = new AnimatedFloat { target = BUTTON_WIDTH };
		_rightButtonSize = new AnimatedFloat { target = BUTTON_WIDTH };
	}
	
	public void Update()
	{
		var dt = Time.deltaTime;
		
		_leftButtonSize.Update(dt);
		_rightButtonSize.Update(dt);
		
		if(_animator != null)
		{
			_animator.Update(dt);
			// Dropping the finished animator lets OnLayout measure the caption again.
			if(_animator.HasEnded)
				_animator = null;
		}
		else if(CaptionWidth == 0)
		{
			// When no change is running and the caption width is zero, the current text is passed
			// back through Caption each frame; its immediate branch sets the width once the text
			// measures wider than zero.
			Caption = _text.Text;
		}
	}
	
	public override bool MouseControl
	{
		get { return base.MouseControl; }
		set
		{
			if(base.MouseControl != value)
			{
				base.MouseControl = value;
				
				_leftButton.MouseControl = value;
				_rightButton.MouseControl = value;
			}
		}
	}
	
	public Button.OnClickDelegate LeftButtonClicked
	{
		get { return _leftButton.OnButtonClick; }
		set { _leftButton.OnButtonClick = value; }
	}
	
	public Button.OnClickDelegate RightButtonClicked
	{
		get { return _rightButton.OnButtonClick; }
		set { _rightButton.OnButtonClick = value; }
	}
	
	public Button.OnClickDelegate TextClicked
	{
		get { return _caption.OnButtonClick; }
		set { _caption.OnButtonClick = value; }
	}
	
	public void ShowLeftButton()
	{
		ShowButton(_leftButton);
	}
	
	public void ShowRightButton()
	{
		ShowButton(_rightButton);
	}
	
	public void HideLeftButton()
	{
		HideButton(_leftButton);
	}
	
	public void HideRightButton()
	{
		HideButton(_rightButton);
	}
	
	void ShowButton(Button button)
	{
		// Animates from the button's current width toward full width, so a show issued halfway
		// through a hide starts from where the button is.
		GetAnimatedSize(button).StartAnimation(BUTTON_WIDTH, GetButtonSize(button), Curve.NonLinear, BUTTON_SHOW_TIME);
	}
	
	void HideButton(Button button)
	{
		GetAnimatedSize(button).StartAnimation(0, GetButtonSize(button), Curve.NonLinear, BUTTON_HIDE_TIME);
	}
	
	AnimatedFloat GetAnimatedSize(Button button)
	{
		// Any button other than the left one maps to the right button's width.
		return ((button == _leftButton) ? _leftButtonSize : _rightButtonSize);
	}
	
	float GetButtonSize(Button button)
	{
		return GetAnimatedSize(button).Current;
	}
	
	bool IsButtonHidden(Button button)
	{
		return GetButtonSize(button) == 0;
	}
	
	bool IsButtonAnimating(Button button)
	{
		return GetAnimatedSize(button).Processing;
	}
	
	public string Caption
	{
		get { return _text.Text; }
		set
		{
			// Text that measures zero wide is set without touching the width, the alpha or a
			// running animator.
			if(GetCaptionWidth(value) == 0)
			{
				Text = value;
				return;
			}
			
			// An inactive object or a zero-width caption gets the text, width and full alpha at
			// once, and any running animation is cancelled.
			if(!gameObject.activeInHierarchy || CaptionWidth == 0)
			{
				Text = value;
				_animator = null;
				CaptionWidth = GetCaptionWidth(value);
				CaptionAlpha = 1;
				return;
			}
			
			// Setting the same text again starts nothing.
			if(value != _text.Text)
			{
				var width0 = CaptionWidth;
				var width1 = GetCaptionWidth(value);
				
				// Fades to 0, tweens the width from its current value to the new measured width,
				// swaps the text while it is invisible, then fades back to 1; a call made during a
				// running queue replaces it and starts from the current alpha and width.
				_animator = Animator.Queue(
					Animator.Lerp(CaptionAlpha, 0, 5, (x) => { CaptionAlpha = x; }),
					Animator.Lerp(width0, width1, 100, (x) => { CaptionWidth = x; }),
					Animator.Single(() => { _text.Text = value; }),
					Animator.Lerp(0, 1, 5, (x) => { CaptionAlpha = x; })
				);
			}
		}
	}
	
	string Text
	{
		set { _text.Text = value; }
	}
	
	float CaptionWidth
	{
		get { return _caption.DesignSize.x; }
		set { _caption.DesignSize.x = value; }
	}
	
	float CaptionAlpha
	{
		get { return _caption.alpha; }
		set { _caption.alpha = value; }
	}
	
	public override void OnLayout()
	{
		// While a caption change runs, the animator owns the caption width.
		if(!IsCaptionAnimating)
			CaptionWidth = GetCaptionWidth(_text.Text);
		
		SetButtonSize(_leftButton, _leftSprite, _leftButtonSize, true);
		SetButtonSize(_rightButton, _rightSprite, _rightButtonSize, false);
		
		// Borders follow the side buttons' widths but never drop below 24, so a hidden button
		// still leaves a margin; a fully shown button gives 48.
		_caption.BorderMin.x = Mathf.Max(_leftButton.DesignSize.x, BUTTON_WIDTH/2);
		_caption.BorderMax.x = Mathf.Max(_rightButton.DesignSize.x, BUTTON_WIDTH/2);
		
		// Label width is the caption plus both borders, for example 100 + 48 + 24 when only the
		// left button is shown.
		DesignSize.x = _caption.DesignSize.x + _caption.BorderMin.x + _caption.BorderMax.x;
	}
	
	void SetButtonSize(Button button, Sprite sprite, AnimatedFloat width, bool isLeft)
	{
		var width0 = width.Current;
		
		button.DesignSize.x = width0;
		sprite.DesignSize.x = sprite.DesignSize.y = width0 * SPRITE_WIDTH / BUTTON_WIDTH;
		
		// Half of what the button falls short of 24: a width of 0 gives 12 and a width of 10 gives
		// 7; at 24 or more both borders are cleared.
		var diff = (BUTTON_WIDTH/2 - button.DesignSize.x) / 2;
		
		if(diff > 0)
		{
			if(isLeft)
				button.BorderMin.x = diff;
			else
				button.BorderMax.x = diff;
		}
		else
		{
			button.BorderMin.x = button.BorderMax.x = 0;
		}
		
		// A fully collapsed button is deactivated.
		button.gameObject.SetActive(width0 > 0);
	}
	
	public bool IsCaptionAnimating
	{
		get { return (_animator != null); }
	}
	
	Button CreateButton(string prefabName, bool isLeft)
	{
		var obj = Instantiate(Resources.Load("Prefabs/Interface/Buttons/" + prefabName)) as GameObject;
		obj.name = prefabName;
		
		var button = obj.GetComponent<Button>();
		// Set before parenting; assigning transform.parent keeps this world position, one unit
		// lower on z than the label.
		button.transform.position = transform.position - Vector3.forward;
		button.transform.parent = transform;
		
		button.Anchor = new Control.anchor []
		{
			(isLeft ? Control.anchor.LEFT : Control.anchor.RIGHT),
			Control.anchor.CENTER,
		};
		
		// Starts with an empty click handler, which LeftButtonClicked and RightButtonClicked
		// replace.
		button.OnButtonClick = (_) => { };
		
		obj.SetLayerRecursively(gameObject.layer);
		
		return button;
	}
	
	float GetCaptionWidth(string caption)
	{
		// The measured width goes through EvenSize and is then capped at CaptionLimit.
		return Mathf.Min(EvenSize(_text.GetTextWidth(caption)), CaptionLimit);
	}
	
	public Material GetInterfaceMaterial()
	{
		if(_background != null && _background.renderer != null)
			return _background.renderer.sharedMaterial;
		return null;
	}
}
