/*
 * Provides a button with a text label, a border and an optional icon. The icon chosen from the
 * unlock mode sets its atlas cell, and whether it is shown changes the width the text leaves free
 * and the button's width. Changing the text, the character size or the unlock mode, and Start,
 * recompute the width, which is never below MinWidth. OnLayout keeps room beside the text for the
 * icon and scales the icon from its atlas cell.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Evrerel;

namespace Evrerel.Interface
{
public class TextButton : Button
{
	const float BORDERS = 16;
	const float V_OFFSET = 320;
	
	UnlockMode _mode;
	
	SpriteText _text;
	SpriteBase _border;
	SpriteBase _iconSprite;
	
	public float MinWidth { get; set; }
	
	static readonly Dictionary<UnlockMode, float> U_OFFSETS = new Dictionary<UnlockMode, float>
		{
			{UnlockMode.Buy, 0},
			{UnlockMode.Facebook, 128},
			{UnlockMode.Twitter, 160},
			{UnlockMode.Subscribe, 192}
		};
	
	public TextButton()
	{
	}

	public override void Awake()
	{
		base.Awake();
		
		_text = GetChild<SpriteText>("Text");
		_border = GetChild<SpriteBase>("Border");
		_iconSprite = GetChild<SpriteBase>("Icon");
		
		// Runs after the children are fetched, so the setter can hide the icon and update the
		// width.
		UnlockMode = UnlockMode.Buy;
	}
	
	void Start()
	{
		UpdateWidth();
	}
	
	public string Text 
	{ 
		get
		{
			return _text.Text;
		}
		set
		{
			_text.Text = value;
			UpdateWidth();
		}
	}
	
	public Color Color
	{
		get
		{
			return _text.color;
		}
		set
		{
			_text.color = value;
			_border.color = value;
			
			if(HasIcon) _iconSprite.color = value;
		} 
	}
	
	public UnlockMode UnlockMode
	{
		get
		{
			return _mode;
		}
		set
		{
			_mode = value;
			
			// Without an "Icon" child the mode is only stored, and the width is not recomputed.
			if(_iconSprite != null)
			{
				if(_mode == UnlockMode.Buy)
				{
					_text.BorderMax.x = 0;
					_iconSprite.SetActive(false);
				}
				else
				{
					// need to show icon
					_iconSprite.SetActive(true);
					// Picks the atlas cell: Twitter gives uv_left 160 with uv_top 320.
					_iconSprite.uv_left = U_OFFSETS[value];
					_iconSprite.uv_top = V_OFFSET;
					_iconSprite.UpdateMesh();
				}
				UpdateWidth();
			}
		}
	}
	
	public override void OnLayout()
	{
		float iconSize = IsIconActive ? IconSize : 0;
		
		// Keeps room beside the text as wide as the icon when it is shown, and none otherwise.
		_text.BorderMax.x = iconSize;
		
		if(HasIcon)
		{
			float aspect = _iconSprite.uv_height / _iconSprite.uv_width;
			_iconSprite.DesignSize.x = iconSize;
			// Scales the icon height by its atlas cell's height/width ratio.
			_iconSprite.DesignSize.y = iconSize * aspect;
		}
	}
	
	void UpdateWidth()
	{
		Width = GetDesiredWidth(Text, IsIconActive);
	} 
	
	public float IconSize
	{
		get
		{
			// The icon is as wide as one character whenever an icon sprite exists.
			return HasIcon ? CharacterSize : 0;
		}
	}

	public float TextAlpha
	{
		get { return _text.alpha; }
		set
		{
			_text.alpha = value;
			// The icon fades along with the text.
			if (HasIcon)
				_iconSprite.alpha = value;
		}
	}

	public float BorderAlpha
	{
		get { return _border.alpha; }
		set { _border.alpha = value; }
	}
	
	public float Width
	{
		get
		{
			return DesignSize.x;
		}
		set
		{
			// Every width assignment, animated ones included, is clamped to MinWidth.
			DesignSize.x = Mathf.Max(MinWidth, value);
		}
	}
	
	public float Height
	{
		get
		{
			return DesignSize.y;
		}
		set
		{
			DesignSize.y = value;
		}
	}
	
	public float CharacterSize
	{
		get
		{
			return _text.BaseCharacterSize;
		}
		set
		{
			_text.BaseCharacterSize = value;
			UpdateWidth();
		}
	}
	
	protected float GetTextWidth(string text)
	{
		return EvenSize(_text.GetTextWidth(text));	
	}
	
	/// <summary>
	/// Text width 60, character size 24 and an icon give 60 + 16 + 24 = 100, raised to 120 if
	/// MinWidth is 120.
	/// </summary>
	protected float GetDesiredWidth(string text, bool hasIcon)
	{
		return Math.Max(MinWidth, GetTextWidth(text) + GetBorders(hasIcon));
	}

	float GetBorders(bool hasIcon)
	{
		return BORDERS + (!hasIcon ? 0 : IconSize);
	}

	public bool HasIcon
	{
		get { return _iconSprite != null; }
	}

	public bool IsIconActive
	{
		// Uses the icon's own active flag, so a shown icon counts even while a parent object is
		// inactive.
		get { return HasIcon && _iconSprite.gameObject.activeSelf; }
		protected set { _iconSprite.SetActive(value); }
	}
}

}
