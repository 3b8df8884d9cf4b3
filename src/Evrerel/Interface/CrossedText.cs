/*
 * Shows a text with a straight line drawn across it diagonally. Setting Text sizes the control to
 * the text's width and tilts and stretches the line to span it. OnLayout passes the control and
 * each child to StoreUtils.ColorizeIfUpdated.
 */
using UnityEngine;
using Evrerel;

namespace Evrerel.Interface
{
public class CrossedText : Colored {
	
	SpriteText _text;
	Sprite _line;

	public CrossedText()
	{
	}
	
	public override void Awake()
	{
		base.Awake();
	
		_text = GetChild<SpriteText>("Text");
		_line = GetChild<Sprite>("Line");
	}
	
	public string Text 
	{ 
		get { return _text.Text; }
		set {
			DesignSize.x = _text.GetTextWidthForCharacterSize(value, _text.BaseCharacterSize);
			// The line runs across a box as wide as the text and 1.2 character sizes tall: size 10
			// and width 100 give about 6.84 degrees and a line about 100.72 long.
			float angle = Mathf.Atan((_text.BaseCharacterSize * 1.2f) / DesignSize.x);
			_line.gameObject.transform.localRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
			_line.DesignSize.x = DesignSize.x / Mathf.Cos(angle);
			
			_text.Text = value;
		}
	}
	
	public void SetCharacterSize(float chSize)
	{
		_text.BaseCharacterSize = chSize;
		// Reassigning the current text reruns the sizing above for the new character size.
		Text = _text.Text;
	}
	
	public override void OnLayout()
	{
		StoreUtils.ColorizeIfUpdated(this, _text);
		StoreUtils.ColorizeIfUpdated(this, _line);
	}
}

}
