/*
 * A panel offering purchases from two store entries, with a navigation bar that holds back and
 * restore buttons. Awake wires the bar's title and buttons, and Start finds the PanelManager that
 * CloseNagScreen and the congratulation alert rely on. LoadData must then be called with both
 * entries: it loads their state, fills the button captions and subscribes to their events, which
 * OnDestroy removes. When an entry reaches Installed while the panel is open or opening, a flag is
 * set and the next Update shows a congratulation alert.
 */
using Evrerel.Interface;
using UnityEngine;
using Evrerel.SolarWalk;

public class NagScreen : Panel {

    //----------------------------------
    // Implementation
    //----------------------------------

	Control _navigationBar;

	NagListItemWithButtons nagButtonsItem;

	Button backButton;
	Button restoreButton;



	public override void Awake() {
		base.Awake();

		_navigationBar = GetChild<NavigationBar>("NavigationBar", false);
		((NavigationBar)_navigationBar).ForceInit();
		
		Transform t = _navigationBar.transform.Find("Title");
		if (t) {
			t.GetComponent<SpriteText>().Text = Localization.Localize("NAG_SCREEN_TITLE");
		}

		nagButtonsItem = this.GetChild<NagListItemWithButtons>("NagListItemWithButtons", false);

		backButton = _navigationBar.GetChild<Button>("BackButton", false);
		restoreButton = _navigationBar.GetChild<Button>("RestoreButton", false);

		// The back button closes the panel through PanelManager.
		backButton.OnButtonClick = delegate {
			CloseNagScreen();
		};
		
		SpriteText normalStateText = restoreButton.GetChild<SpriteText>("normal", false);
		SpriteText pressedStateText = restoreButton.GetChild<SpriteText>("pressed", false);
		
		if (normalStateText != null) {
			normalStateText.SetExpectedWidthAndHeight(64, 64);
			normalStateText.Text = Localization.Localize("Restore", "store");
		}
		if (pressedStateText != null) {
			pressedStateText.SetExpectedWidthAndHeight(64, 64);
			pressedStateText.Text = Localization.Localize("Restore", "store");
		}
		// Restore calls Billing.Instance.restoreItems.
		restoreButton.OnButtonClick = delegate {
			Billing.Instance.restoreItems();
		};
	}


	PanelManager panelManager;

	void Start() {
		panelManager = GameObject.Find("PanelManager").GetComponent<PanelManager>();
	}

	public void CloseNagScreen() {
		Audio.PlayClick();
		panelManager.Close(PanelType.NagScreen);
	}

	public override void OnLayout() {
	}

	StoreEntry _seFull, _seAll;
	
	public void LoadData(StoreEntry fullData, StoreEntry allData) {
		_seFull = fullData;
		_seAll = allData;

		_seFull.LoadState();
		_seAll.LoadState();

		// Called once per entry so the captions are filled before any event fires.
		SellPriceChanged(fullData);
		SellPriceChanged(allData);

		fullData.StateChanged += StateChanged;
		fullData.SellPriceChanged += SellPriceChanged;
		fullData.BasePriceChanged += BasePriceChanged;
		allData.StateChanged += StateChanged;
		allData.SellPriceChanged += SellPriceChanged;
		allData.BasePriceChanged += BasePriceChanged;
		
		// Assignment replaces any earlier click handler.
		nagButtonsItem.Button1.OnButtonClick = delegate {
			Audio.PlayClick();
			fullData.PerformBasicAction();
		};
		
		nagButtonsItem.Button2.OnButtonClick = delegate {
			Audio.PlayClick();
			allData.PerformBasicAction();
		};
		
	}
	public override void OnDestroy() {
		if ( _seFull != null ) {
			_seFull.StateChanged -= StateChanged;
			_seFull.SellPriceChanged -= SellPriceChanged;
			_seFull.BasePriceChanged -= BasePriceChanged;
		}
		_seFull = null;
		if ( _seAll != null ) {
			_seAll.StateChanged -= StateChanged;
			_seAll.SellPriceChanged -= SellPriceChanged;
			_seAll.BasePriceChanged -= BasePriceChanged;
		}
		_seAll = null;
		base.OnDestroy();
	}
	
	/// <summary>
	/// congratulationShown is never reset, so the alert is requested at most once per panel
	/// instance; willShowCongrats hands that request to Update.
	/// </summary>
	bool congratulationShown = false;
	bool willShowCongrats = false;

	/// <summary>
	/// Installed events that arrive while the panel is closed are ignored and do not use up the
	/// one-time alert.
	/// </summary>
	void StateChanged(StoreEntry se) {
		if (se.State == StoreItemState.Installed) {
			if (_isOpen || _isOpening) {
				if (!congratulationShown)
					willShowCongrats = true;
			
				congratulationShown = true;
			}
		}
	}

	void Update() {
		if (willShowCongrats) {
			string message = Localization.Localize("NAG_SCREEN_CONGRATS_TEXT");
			// The delegate passed last calls CloseNagScreen.
			panelManager.ShowAlert(Localization.Localize("NAG_SCREEN_CONGRATS_TITLE"), message, Localization.Localize("OK"), null, delegate(Button b) {
				CloseNagScreen();
			});
			FlurryAgent.Instance.logEvent("Unlocked from nagscreen");
			// Cleared so the alert is raised only once.
			willShowCongrats = false;
		}
	}

	/// <summary>
	/// _seFull drives Button1 and _seAll drives Button2. A price is shown only when the entry is in
	/// Buy mode and a sell price is available; otherwise the caption is the SOCIAL_buttons key
	/// localized with "store".
	/// </summary>
	void SellPriceChanged(StoreEntry se) {
		if (se == _seFull) {
			if (se.UnlockMode == UnlockMode.Buy && se.SellPriceAvailable) {
				nagButtonsItem.Button1Title = se.SellPrice;
			} else {
				nagButtonsItem.Button1Title = Localization.Localize("SOCIAL_buttons", "store");
			}
		}
		if (se == _seAll) {
			if (se.UnlockMode == UnlockMode.Buy && se.SellPriceAvailable) {
				nagButtonsItem.Button2Title = se.SellPrice;
			} else {
				nagButtonsItem.Button2Title = Localization.Localize("SOCIAL_buttons", "store");
			}
		}
	}
	
	void BasePriceChanged(StoreEntry se) {
	}
	
	public override void DidOpen() {
		base.DidOpen();
		
		// The hardware back button closes the panel only while it is open; DidClose removes the
		// same handler.
		HardwareInputManager.BackPressed += CloseNagScreen;
	}
	
	public override void DidClose() {
		HardwareInputManager.BackPressed -= CloseNagScreen;
		
		base.DidClose();
	}

}
