/*
 * A store panel with two layers that slide sideways: the main layer (item list or tabs, plus the
 * store bar) and the secondary layer (item description, plus its bar). Shift runs from 0, with the
 * main layer fully shown, to 1, with the description fully shown. OpenItem and CloseItem animate
 * Shift through an AnimatedFloat advanced in Update, and OnAnimationFinished then deactivates the
 * layer that ended off screen. Init builds the views from prefabs on the first enable or the first
 * OpenItem, and picks a tabbed layout when the provider has more than one tab.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class StoreView: Panel
	{
		private Control _storeBar;
		private Control _descriptionBar;
		private SpriteText _descriptionTitle;
		private AnimatedFloat _shiftAnimation;
		
		private Control _mainView;
		private Control _secondaryView;
		
		private StoreTabbedView storeSubView;
		private StorePage storePage;
		/// <summary>
		/// Counts instances constructed but not yet finalized: it goes up in the constructor and
		/// down in the finalizer.
		/// </summary>
		public static int instanceCounter;
				
		public StoreView():
		base()
		{
			instanceCounter++;
		}
		
		public override void Awake ()
		{
			base.Awake ();
			this._shiftAnimation = new AnimatedFloat();
			// OnFinish fires inside the Update that reaches the target, before Update's value is
			// assigned, so the finish handler sets the final shift first.
			this._shiftAnimation.OnFinish = delegate { Shift = _shiftAnimation.target; OnAnimationFinished(); };
		}
		
		public override void WillOpen ()
		{
			base.WillOpen ();
			Layout(gameObject.transform.parent.GetComponent<Control>());
		}

		StoreProvider.OnSomethingChangedDelegate _onHiddenItemRestored;
		bool _storeInited;
		/// <summary>
		/// Runs once, guarded by _storeInited. It is reached from either OnEnableImplEvrerel or
		/// OpenItem, whichever comes first.
		/// </summary>
		private void Init()
		{
			// Kept so that OnDestroy can remove it from the static event.
			_onHiddenItemRestored = delegate() {
				if(storePage != null)
					storePage.ExternalReloadData();
			};
			StoreProvider.OnHiddenItemRestored += _onHiddenItemRestored;
	
			this._storeBar = this.GetChild<NavigationBar>("StoreBar");
			this._storeBar.ForceInit ();
			GameObject descriptionObject;
			// With several tabs, every tab is added with the same page object, and TabSelected
			// later changes that page's tab index instead of swapping pages.
			if(StoreProvider.Instance.GetTabCount() > 1){
				descriptionObject = (GameObject) Instantiate(Resources.Load("Prefabs/Interface/Store/StoreDescriptionView"));
				storePage = ((GameObject) Instantiate(Resources.Load("Prefabs/Interface/Store/StorePage"))).GetComponent<StorePage>();
				storePage.gameObject.transform.parent = transform;
				
				var storeSubViewObject = (GameObject) Instantiate(Resources.Load("Prefabs/Interface/Store/StoreTabbedView"));
				storeSubViewObject.transform.parent = transform;
				storeSubView = storeSubViewObject.GetComponent<StoreTabbedView>();
				storeSubView.TabSelectionChanged += TabSelected;
				for(int i = 0; i < StoreProvider.Instance.GetTabCount(); i ++){
					storeSubView.AddTab(StoreProvider.Instance.GetTabTitle(i), storePage.gameObject);
				}
				_mainView = storeSubView;
				
			} else {
				descriptionObject = (GameObject) Instantiate(Resources.Load("Prefabs/Interface/Store/StoreDescriptionViewSimple"));
				storePage = ((GameObject) Instantiate(Resources.Load("Prefabs/Interface/Store/StorePageSimple"))).GetComponent<StorePage>();
				storePage.gameObject.transform.parent = transform;
				// In the single-page layout, the page's upper border is taken from the store bar's
				// design height.
				storePage.BorderMax.y = this._storeBar.DesignSize.y;
				_mainView = storePage;
			}
			
			descriptionObject.transform.parent = transform;
			this._secondaryView = descriptionObject.GetComponent<Control>().GetChild<Control>("DescriptionView");
			this._descriptionBar = descriptionObject.GetComponent<Control>().GetChild<NavigationBar>("DescriptionBar");
			this._descriptionBar.ForceInit ();
			this._descriptionTitle = this._descriptionBar.GetChild<SpriteText>("Title");

			var desView = this._secondaryView.GetComponent<StoreDescriptionViewSimple>();
			// The share handler is bound only when the description view already has a share
			// button. That reference is then replaced with the description bar's ShareButton.
			if(desView != null && desView.shareButton != null){
				desView.shareButton = this._descriptionBar.GetChild<Button>("ShareButton");
				desView.shareButton.OnButtonClick = delegate(Button sender) {
						StoreProvider.Instance.ShareFromStore(desView.CurrentStoreEntryID);
				};
			}

			this._storeBar.GetChild<Button>("BackButton").OnButtonClick = delegate(Button sender) {
				this.CloseStore ();
			};

			this._descriptionBar.GetChild<Button>("BackButton").OnButtonClick = delegate(Button sender) {
				this.CloseItem ();
			};
			
			var restoreButton = this._storeBar.GetChild<Button>("RestoreButton");
			restoreButton.OnButtonClick = delegate(Button sender) {
				RestorePurchases();
			};

			var normalText = restoreButton.GetChild<SpriteText>("normal");
			var pressedText = restoreButton.GetChild<SpriteText>("pressed");
			
			if (normalText != null)
			{
				normalText.SetExpectedWidthAndHeight(64, 64);
				normalText.Text = Localization.Localize ("Restore", "store");
			}
			if (pressedText != null)
			{
				pressedText.SetExpectedWidthAndHeight(64, 64);
				pressedText.Text =Localization.Localize ("Restore", "store");
			}
			
			this._storeBar.GetChild<SpriteText>("Title").Text = Localization.Localize("STORE_NAVIGATION_TITLE", "store");
			// The store starts on the main layer, with the description side hidden.
			_descriptionBar.SetActive(false);
			_secondaryView.SetActive(false);
			
			_storeInited = true;
		}
		
		public override void OnEnableImplEvrerel ()
		{
			StoreProvider.Instance.LoadStorePrefs();
			if(!_storeInited){
				Init();
			}
			// Page data is reloaded on every enable, not only the first.
			if(storePage != null){
				storePage.ExternalReloadData();
			}
		}
				
		public void Update()
		{
			// Moves the slide forward by the frame time, but only while an animation is running.
			if(_shiftAnimation.Processing)
				Shift = _shiftAnimation.Update(Time.deltaTime);
		}
		
		private void TabSelected(int tabIndex){
			// The cast expects the multi-tab page prefab to hold a StorePageWithBanner.
			if(StoreProvider.Instance.GetTabCount () > 1)
				((StorePageWithBanner)storePage).TabIndex = tabIndex;
		}
		
		public float Shift
		{
			get { return -_mainView.BorderMin.x / this.Width; }
			private set {
				// With Width 800 and value 0.25, the main layer and store bar get borders -200 and
				// 200, and the description layer and its bar get 600 and -600. The getter then
				// reads back 200 / 800 = 0.25 from the main layer.
				var shiftMain = Width * value;
				_mainView.BorderMin.x = _storeBar.BorderMin.x =  -shiftMain;
				_mainView.BorderMax.x = _storeBar.BorderMax.x =  shiftMain;
				
				var shiftDesc = this.Width * (1 - value);
				_secondaryView.BorderMin.x = _descriptionBar.BorderMin.x =  shiftDesc;
				_secondaryView.BorderMax.x = _descriptionBar.BorderMax.x = -shiftDesc;
			}
		}
		
		public float Width
		{
			get { return Screen.width / this.PixelScale; }
		}
		
		private bool IsItemOpened
		{
			// Any nonzero shift counts as an open item, even partway through a slide.
			get{ return this.Shift != 0; }
		}
		
		public void OpenItem(string inappID, bool immediately)
		{
			if(!_storeInited){
				Init();
			}
			var se = StoreProvider.Instance.GetStoreEntryByInAppID(inappID);

			// The entry's tab is selected first, so the tabbed layout behind the description shows
			// that entry's tab.
			if(this.storeSubView != null) {
				this.storeSubView.SelectTab(se.tabIndex);
			}
			
			var index = StoreProvider.Instance.GetEntryIndexByInAppID(inappID);
			Debug.Log("OpenItem " + inappID + " index = " + index);
			OpenItem(se, immediately);
		}
		
		public void OpenItem(StoreEntry se, bool immediately)
		{
			// _secondaryView is typed as Control, so this tests whether the description view is
			// the simple type; only that type gets the generic localized title.
			if(!(_secondaryView is StoreDescriptionViewSimple)) {
				this._descriptionTitle.Text = se.title;
			} else {
				this._descriptionTitle.Text = Localization.Localize("STORE_DESCRIPTION");
			}
			
			this._secondaryView.GetComponent<StoreDescriptionViewBase>().LoadData(se);
			OpenItem(immediately);
		}
		
		private void OpenItem(bool immediately)
		{
			this._descriptionBar.SetActive(true);
			this._secondaryView.SetActive(true);
			
			// An immediate open skips the animation and hides the main layer at once. Otherwise
			// the slide always restarts from 0 and takes 0.25 s.
			if(immediately)
			{
				Shift = 1;
				OnAnimationFinished();
			} else {
				Shift = 0;
				this._shiftAnimation.StartAnimation(1f, Shift, Curve.Linear, 0.25f);
			}
		}
		
		private void CloseItem()
		{
			Audio.PlayClick();
			// The main layer is reactivated before sliding back, so it is visible during the
			// animation. The description side is hidden when the slide reaches 0.
			this._mainView.SetActive(true);
			this._storeBar.SetActive(true);
			this._shiftAnimation.StartAnimation(0f, Shift, Curve.Linear, 0.25f);
		}
		
		private void CloseItemImmediately()
		{
			// Used when the panel closes with an item open, so the next opening starts on the main
			// layer.
			Shift = 0;
			this._mainView.SetActive(true);
			this._storeBar.SetActive(true);
			this._descriptionBar.SetActive(false);
			this._secondaryView.SetActive(false);
		}
		
		private void OnAnimationFinished()
		{
			// Once a slide ends, only the layer in view stays active.
			if(this.IsItemOpened)
			{
				this._mainView.SetActive(false);
				this._storeBar.SetActive(false);
			} else {
				this._secondaryView.SetActive(false);
				this._descriptionBar.SetActive(false);
			}
		}
		
		private void OnBackButton(){
			if(IsItemOpened){
				CloseItem();
			} else {
				CloseStore();
			}
		}

		private void CloseStore()
		{
			Audio.PlayClick();
			Close();
		}

		public override void DidOpen ()
		{
			base.DidOpen ();
	    	// The handler is subscribed only while the panel is open, so back presses on a closed
	    	// store are not handled here.
	    	HardwareInputManager.BackPressed += OnBackButton;
		}
		
		public override void DidClose ()
		{
			HardwareInputManager.BackPressed -= OnBackButton;
          	if(IsItemOpened){
				this.CloseItemImmediately();
			}
			base.DidClose ();
		}
		
		private void RestorePurchases()
		{
			Audio.PlayClick();
			Billing.Instance.restoreItems();
		}
		
		public override void OnDestroy ()
		{
			// The event is static, so without this removal it would keep calling a destroyed view.
			StoreProvider.OnHiddenItemRestored -= _onHiddenItemRestored;
			base.OnDestroy ();
		}
		
		~StoreView () {
			instanceCounter--;
		}
	}
}
