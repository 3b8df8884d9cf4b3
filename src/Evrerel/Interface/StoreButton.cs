/*
 * Implements a store button whose width follows its caption. SetCaption sets the text, turns on
 * rich text when the caption contains "color", sets the caption width from the measured text width
 * and sizes the button from that. Update repeats this whenever the caption's character size
 * changes. Colour tags can be given a suffix, and have it taken off again, on the caption and on
 * both button backgrounds.
 */
using UnityEngine;
using System;
using Evrerel;

namespace Evrerel.Interface
{
public class StoreButton : Button
{
	public SpriteText Caption;
	SpriteBase _background;
	SpriteBase _iconSprite;
	
	float lastCharacterSize;
	float targetWidth;
	
	public Action<StoreButton> Clicked;
	
	public StoreButton()
	{
	}
	
	public override void Awake()
	{
		base.Awake();
		
		OnButtonClick = _ => OnClick();
	}
	
	void Update()
	{
		if(lastCharacterSize != Caption.BaseCharacterSize)
		{
			// lastCharacterSize is updated at the end of SetCaption, so this runs once per change
			// of size.
			SetCaption(Caption.Text, true);
		}
	}
	
	public void SetCaption(string newCaption, bool immediately)
	{
		// Any caption containing the substring "color" turns rich text on, not only captions with
		// tags.
		if(newCaption != null && newCaption.Contains("color"))
		{
			Caption.RichText = true;
		}
		else
		{
			Caption.RichText = false;
		}
		
		Caption.Text = newCaption;
		float textWidth = Caption.GetTextWidth(Caption.Text);
		targetWidth = EvenSize(WholePixel(textWidth));
		Caption.DesignSize.x = targetWidth;
		DesignSize.x = get_sufficient_size(false, true).x;
		
		lastCharacterSize = Caption.BaseCharacterSize;
	}
	
	void OnClick()
	{
		if(Clicked != null)
		{
			Clicked(this);
		}
	}
	
	/// <summary>
	/// A tag of "red" with suffix "_dim" becomes "red_dim"; calling this twice appends the suffix
	/// twice.
	/// </summary>
	public void AddColorTagSuffix(string suffix)
	{
		Caption.colorTag += suffix;
		this.normal.GetComponent<Sprite9>().colorTag += suffix;
		this.pressed.GetComponent<Sprite9>().colorTag += suffix;
	}
	
	/// <summary>
	/// Each of the three tags is trimmed on its own, and only when it ends with the suffix, so a
	/// tag without the suffix is left unchanged.
	/// </summary>
	public void RemoveColorTagSuffix(string suffix)
	{
		if(Caption.colorTag.EndsWith(suffix))
		{
			Caption.colorTag = Caption.colorTag.Substring(0, Caption.colorTag.Length - suffix.Length);
		}
		if(this.normal.GetComponent<Sprite9>().colorTag.EndsWith(suffix))
		{
			this.normal.GetComponent<Sprite9>().colorTag = this.normal.GetComponent<Sprite9>().colorTag.Substring(0, this.normal.GetComponent<Sprite9>().colorTag.Length - suffix.Length);
		}
		if(this.pressed.GetComponent<Sprite9>().colorTag.EndsWith(suffix))
		{
			this.pressed.GetComponent<Sprite9>().colorTag = this.pressed.GetComponent<Sprite9>().colorTag.Substring(0, this.pressed.GetComponent<Sprite9>().colorTag.Length - suffix.Length);
		}
	}
}

}
