using UnityEngine;

namespace Evrerel.Interface
{
/// <summary>
/// The vertical list of one tab's store items, each a "StoreItem" cell. A tap on an item opens its
/// description in the StoreView that holds the page.
/// </summary>
public class StorePage : ListControl
{
	public float ItemHeight = 64;
	protected int tabIndex;

	public override int ItemCount(int section)
	{
		var store = StoreProvider.Instance;
		return tabIndex < store.GetTabCount() ? store.GetItemsCount(tabIndex, 0) : 0;
	}

	protected virtual StoreEntry EntryAt(int index)
	{
		return StoreProvider.Instance.GetStoreItem(tabIndex, 0, index);
	}

	public override Control CreateItem(int section, int index)
	{
		var cell = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Store/StoreItem"))).GetComponent<StoreDescriptionViewBase>();
		cell.LoadData(EntryAt(index));
		return cell;
	}

	public override float GetItemSpace(int section, int index)
	{
		return ItemHeight;
	}

	public override void OnItemClick(int section, int index)
	{
		Audio.PlayClick();
		GetComponentInParent<StoreView>().OpenItem(EntryAt(index), false);
	}

	// The items or their states changed: every cell is made again.
	public void ExternalReloadData()
	{
		ResetContent();
	}
}

/// <summary>
/// The page of the tabbed layout: the selected tab's items under the tab's banner entry, if it has
/// one.
/// </summary>
public class StorePageWithBanner : StorePage
{
	public float BannerHeight = 128;

	public int TabIndex
	{
		get { return tabIndex; }
		set
		{
			tabIndex = value;
			ExternalReloadData();
		}
	}

	StoreEntry Banner
	{
		get { return StoreProvider.Instance.GetStoreItem(tabIndex, -1, 0); }
	}

	public override int ItemCount(int section)
	{
		return base.ItemCount(section) + (Banner != null ? 1 : 0);
	}

	protected override StoreEntry EntryAt(int index)
	{
		var banner = Banner;
		if (banner == null)
			return base.EntryAt(index);
		return index == 0 ? banner : base.EntryAt(index - 1);
	}

	public override float GetItemSpace(int section, int index)
	{
		return index == 0 && Banner != null ? BannerHeight : ItemHeight;
	}
}
}
