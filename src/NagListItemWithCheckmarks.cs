/*
 * Holds a row's icon, title text and two checkmark sprites.
 */
using Evrerel.Interface;
using UnityEngine;
using Sprite = Evrerel.Interface.Sprite;


public class NagListItemWithCheckmarks : NagListItem {
	public Sprite Icon;
	public SpriteText Title;
	public Sprite CheckMark1;
	public Sprite CheckMark2;
}
