/*
 * Adds two buttons to the three-part row. Each caption property reads or writes the text of that
 * button's child SpriteText named label.
 */
using Evrerel.Interface;
using UnityEngine;


public class NagListItemWithButtons : NagListItem {
	public Button Button1;
	public Button Button2;

	public string Button1Title {
		get {
			return Button1.GetChild<SpriteText>("label", false).Text;
		}
		set {
			Button1.GetChild<SpriteText>("label", false).Text = value;
		}
	}
	public string Button2Title {
		get {
			return Button2.GetChild<SpriteText>("label", false).Text;
		}
		set {
			Button2.GetChild<SpriteText>("label", false).Text = value;
		}
	}
}
