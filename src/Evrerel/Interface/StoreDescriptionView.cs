using UnityEngine;

namespace Evrerel.Interface
{
/// <summary>
/// Shows one store entry: icon, title, description, bubble, the base price crossed out while a sale
/// price is active, the action button, and the remove button while the entry's content is installed
/// and the store lets it be removed, kept current through the entry's events. The button performs
/// the entry's action. StorePage uses it for its list cells too. Each part is an optional child,
/// except "ActionButton".
/// </summary>
public class StoreDescriptionViewBase : Control
{
	protected StoreEntry Entry;
	SpriteText _title, _description, _bubble;
	CrossedText _basePrice;
	StoreActionButton _button;
	CroppedSprite _icon;
	Button _remove;

	public override void Awake()
	{
		base.Awake();
		_title = GetChild<SpriteText>("Title", false);
		_description = GetChild<SpriteText>("Description", false);
		_bubble = GetChild<SpriteText>("Bubble", false);
		_basePrice = GetChild<CrossedText>("BasePrice", false);
		_button = GetChild<StoreActionButton>("ActionButton");
		_button.Clicked = b => Entry.PerformAction(b);
		_icon = GetChild<CroppedSprite>("Icon", false);
		_remove = GetChild<Button>("RemoveButton", false);
		if (_remove != null)
		{
			_remove.GetChild<SpriteText>("Text").Text = Localization.Localize("Remove", "store");
			_remove.OnButtonClick = b => Entry.Uninstall(true);
		}
	}

	public void LoadData(StoreEntry se)
	{
		Unsubscribe();
		Entry = se;
		se.StateChanged += Refresh;
		se.SellPriceChanged += Refresh;
		se.BasePriceChanged += Refresh;
		se.ProgressChanged += ProgressChanged;
		if (_title != null)
			_title.Text = se.title;
		if (_description != null)
			_description.Text = se.description;
		if (_bubble != null)
		{
			_bubble.Text = se.bubbleText;
			_bubble.SetActive(se.bubbleType != BubbleType.None);
		}
		// The entry's picture: one of its banners, when it has some.
		if (_icon != null)
			_icon.SetTexture("Textures/Store", se.bannerCount > 0 ? se.inappID + "_banner" + se.bannerIndex : se.inappID);
		StoreUtils.SetStoreButtonWithStoreEntry(_button, se);
		ShowBasePrice(se);
		ShowRemove(se);
	}

	void Refresh(StoreEntry se)
	{
		StoreUtils.UpdateActionButton(_button, se, false);
		ShowBasePrice(se);
		ShowRemove(se);
	}

	void ShowRemove(StoreEntry se)
	{
		if (_remove != null)
			_remove.SetActive(se.State == StoreItemState.Installed && se.files != null && StoreProvider.Instance.RemoveEnabled);
	}

	void ProgressChanged(StoreEntry se, float progress)
	{
		StoreUtils.UpdateActionButton(_button, se, false);
	}

	void ShowBasePrice(StoreEntry se)
	{
		if (_basePrice == null)
			return;
		bool sale = se.activeStoreIDIndex != 0 && se.BasePriceAvailable;
		if (sale)
			_basePrice.Text = se.BasePrice;
		_basePrice.SetActive(sale);
	}

	void Unsubscribe()
	{
		if (Entry == null)
			return;
		Entry.StateChanged -= Refresh;
		Entry.SellPriceChanged -= Refresh;
		Entry.BasePriceChanged -= Refresh;
		Entry.ProgressChanged -= ProgressChanged;
	}

	void OnDestroy()
	{
		Unsubscribe();
	}
}

/// <summary>
/// The description of the one-tab layout, with a share button for the entry it shows.
/// </summary>
public class StoreDescriptionViewSimple : StoreDescriptionViewBase
{
	public Button shareButton;

	public string CurrentStoreEntryID
	{
		get { return Entry != null ? Entry.inappID : null; }
	}
}
}
