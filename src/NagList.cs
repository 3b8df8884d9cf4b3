/*
 * A list of feature rows built from a prefab, each row given an icon region and a title key by its
 * index. The table used depends on FeaturesAvailability.HiSurfaceCapable: eight entries when true,
 * seven otherwise. ItemCount, CreateItem and GetItemSpace each read the same flag, so counts and
 * indices stay in step. Rows share the list height equally. When an Orientation component is
 * present, its OrientationChanged event rebuilds the content.
 */
using System;
using Evrerel.Interface;
using UnityEngine;

public class NagList : ListControl {
	
	Orientation orientationScript;

	/// <summary>
	/// Left and top texture coordinates of each row's icon, in the same order as titles; each
	/// coordinate table must be as long as its title table.
	/// </summary>
	Vector2[] iconsUVLeftTop = new Vector2[] {
		new Vector2(44f, 224f),
		new Vector2(128f, 352f),
		new Vector2(160f, 352f),
		new Vector2(124f, 224f),
		new Vector2(192f, 352f),
		new Vector2(164f, 224f),
		new Vector2(224f, 352f),
		new Vector2(128, 288)
	};
	
	string[] titles = new string[] { "NAG_SCREEN_ITEM1", "NAG_SCREEN_ITEM2", "NAG_SCREEN_ITEM3", "NAG_SCREEN_ITEM4", "NAG_SCREEN_ITEM5", "NAG_SCREEN_ITEM6", "NAG_SCREEN_ITEM7", "NAG_SCREEN_ITEM8" };
	
	Vector2[] iconsUVLeftTopUnsupported = new Vector2[] {
		new Vector2(44f, 224f),
		new Vector2(128f, 352f),
		new Vector2(160f, 352f),
		new Vector2(124f, 224f),
		new Vector2(192f, 352f),
		new Vector2(164f, 224f),
		new Vector2(224f, 352f)
	};
	string[] titlesUnsupported = new string[] { "NAG_SCREEN_ITEM1", "NAG_SCREEN_ITEM2", "NAG_SCREEN_ITEM3", "NAG_SCREEN_ITEM4", "NAG_SCREEN_ITEM5", "NAG_SCREEN_ITEM6", "NAG_SCREEN_ITEM7" };
	
	public override void Awake() {
		base.Awake();
		orientationScript = GetComponent<Orientation>();
		if ( orientationScript != null ) {
			// Rebuilding on each orientation change lets the row heights follow the new size.
			orientationScript.OrientationChanged += new Action(ResizeAll);
		}
	}
	
	public override int ItemCount(int section) {
		if (FeaturesAvailability.HiSurfaceCapable) {
			return iconsUVLeftTop.Length;
		} else {
			return iconsUVLeftTopUnsupported.Length;
		}
	}

	public override Control CreateItem(int section, int index) {
		// Loaded and instantiated anew for every row.
		var prefab = Resources.Load("Prefabs/Interface/NagScreen/NagListItemWithCheckmarks") as GameObject;
		var instance = Instantiate(prefab) as GameObject;
		
		var item = instance.GetComponent<NagListItemWithCheckmarks>();

		if (FeaturesAvailability.HiSurfaceCapable) {
			item.Icon.uv_left = iconsUVLeftTop[index].x;
			item.Icon.uv_top = iconsUVLeftTop[index].y;
			item.Title.Text = Localization.Localize(titles[index]);
		} else {
			item.Icon.uv_left = iconsUVLeftTopUnsupported[index].x;
			item.Icon.uv_top = iconsUVLeftTopUnsupported[index].y;
			item.Title.Text = Localization.Localize(titlesUnsupported[index]);
		}
		// Rows from index 4 onward hide the first checkmark.
		if (index > 3) {
			item.CheckMark1.SetActive(false);
		}

		Utils.ColorizeRecursively(instance.transform, Styles.Instance.ColorByKey);		
		return item;
	}
	
	public override float GetItemSpace(int section, int index) {
		if (FeaturesAvailability.HiSurfaceCapable) {
			// With height 400 and eight rows, each row gets 50.
			return size.y / iconsUVLeftTop.Length;
		} else {
			return size.y / iconsUVLeftTopUnsupported.Length;
		}
	}
	
	private void ResizeAll() {
		ResetContent();
	}
	
}
