/*
 * Drives the main on-screen interface of the solar system viewer as a singleton Unity control.
 * Awake runs Init, which builds the buttons and labels from prefabs, registers the panel prefabs
 * with the panel manager and hooks time and display-mode events. PrepareUI later fills the search
 * panel and subscribes to store and sharing results. Button, label and search callbacks route to
 * panels, the store, movies, 3D scenes, bookmarks or the SolarSystem singleton. Each frame, Update
 * applies pending textures, runs any deferred alert, and fades the basic controls and the HD offer
 * by open panels and a hide flag that taps on the scene toggle. OnDestroy detaches the store,
 * sharing, display-mode, style and push handlers.
 */
using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Lib;
using System;
using System.Collections.Generic;
using System.Collections;
using Evrerel.SolarWalk;
using lib;

public class SolarWalkUI : Control {


	public const string FULL_VERSION_INAPP_ID = "FullVersion";
	private StoreEntry fullVersionEntry = null;
	private StoreEntry allVersionEntry = null;
	Texture interfaceTexture, spinnerTexture;
	
	
	/// <summary>
	/// Values line up with the integer category passed to OnSearchViewItemSelected: 0 is Solar and
	/// 4 is Bookmarks.
	/// </summary>
	enum SearchViewCategory {
		Solar,
		Satellites,
		Stars,
		Movies,
		Bookmarks
	}
	
	
	DynamicLabel _dynamicLabel, _hiSurfaceButton;
	Button _menuButton;
	Button _searchButton;
	Button _storeButton;
	Spinner _timeMachine;
	/// <summary>
	/// Controls that fade in and out together in Update. Element 0, the menu button, also sets the
	/// star-label alpha.
	/// </summary>
	Control[] basicControls;
	
	static SolarWalkUI _instance;
	public static SolarWalkUI Instance {
		get {return _instance;}
	}

	bool hideHiSurfaceButton = false;
	bool hideInterface = false;
	/// <summary>
	/// Set when a touch reveals the interface, so that the click ending that touch does not hide it
	/// again at once.
	/// </summary>
	bool touchUsed = false;
	
	public Evrerel.SolarWalk.TimeManager timeManager;
	Evrerel.SolarWalk.PanelManager panelManager;
	MovieProvider movieProvider;
	SceneProvider sceneProvider;
	BookmarkProvider bookmarkProvider;
	/// <summary>
	/// One pending alert, run and cleared by the next Update. A later handler replaces an alert not
	/// yet shown, so only the newest survives.
	/// </summary>
	Action showAlertDelayed;


	/// <summary>
	/// Loads the named prefab from Prefabs/Interface/Buttons and places it one unit along -z from
	/// the parent. This is set before parenting, so the world position holds. The parent's layer is
	/// copied to every child, so the button renders with the rest of the interface.
	/// </summary>
	public static Button CreateButton(string prefab, Control.anchor anchor_x, Control.anchor anchor_y, Transform parent, Button.OnClickDelegate dlg) {
		GameObject btnObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Interface/Buttons/" + prefab));
		btnObj.name = prefab;
		Button btn = btnObj.GetComponent<Button>();
        btn.transform.position = parent.position - Vector3.forward;
		btn.transform.parent = parent;
		btn.Anchor = new Control.anchor[2] {anchor_x, anchor_y};
		btn.OnButtonClick = dlg;
        Utils.SetLayerRecursively(btnObj, parent.gameObject.layer);
		return btn;
	}
	
	/// <summary>
	/// Setup order matters here. States.Load runs before the audio lambdas read States, and the
	/// panel paths are registered before PrepareUI looks up the Search panel. NowChanged is
	/// subscribed before timeManager.Init, so the handler is already attached while Init runs.
	/// </summary>
	public void Init() {
        // Asks a Java plugin to switch the activity to fullscreen. OnApplicationFocus repeats this
        // when focus comes back.
        AndroidJavaObject fullscreenPlugin = new AndroidJavaObject("com.renranix.plugin.FullscreenPlugin");
        if (fullscreenPlugin != null) {
            fullscreenPlugin.Call("SetFullscreen", true);
        }

		Dispatcher.EnsureDispatcher();
		States.Load ();
		Audio.Instance.IsSoundsOn = () => { return States.isSounds; };
		Audio.Instance.IsMusicOn = () => { return States.isMusic; };
		movieProvider = new MovieProvider();
		sceneProvider = new SceneProvider();
		bookmarkProvider = new BookmarkProvider();
		panelManager = GameObject.Find("/PanelManager").GetComponent<PanelManager>();
		panelManager.parentObject = gameObject;
		panelManager.AddPanelPath(Evrerel.Interface.PanelType.Search, "SearchView");
		panelManager.AddPanelPath(Evrerel.Interface.PanelType.Info, "InfoView");
		panelManager.AddPanelPath(Evrerel.Interface.PanelType.Menu, "MenuView");
		panelManager.AddPanelPath(Evrerel.Interface.PanelType.Store, "Store/StoreView");
		panelManager.AddPanelPath(Evrerel.Interface.PanelType.NagScreen, "NagScreen/NagScreen");
		panelManager.AddPanelPath(Evrerel.Interface.PanelType.AlertOk, "AlertOk");
		panelManager.AddPanelPath(Evrerel.Interface.PanelType.AlertOkCancel, "AlertOkCancel");
		panelManager.PanelDidClosed += HandlePanelDidClosed;
		
		CreateFlurry();
		
		_searchButton = CreateButton("SearchButton", Control.anchor.MIN_SIDE, Control.anchor.MIN_SIDE, transform, OnButtonClick);
		_storeButton = CreateButton("StoreButton", Control.anchor.MAX_SIDE, Control.anchor.MIN_SIDE, transform, OnButtonClick);
		
		_dynamicLabel = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Interface/DynamicLabel"))).GetComponent<DynamicLabel>();
		
		_dynamicLabel.transform.parent = gameObject.transform;
		// The label's left button re-targets the selected planet and its right button opens the
		// info view.
		_dynamicLabel.LeftButtonClicked = (sender) => OnTargetClick();
		_dynamicLabel.RightButtonClicked = (sender) => OnInfoClick();
		_dynamicLabel.name = "BottomDynamicButton";
		
		_hiSurfaceButton = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Interface/BuyHD"))).GetComponent<DynamicLabel>();
		_hiSurfaceButton.transform.parent = gameObject.transform;
		_hiSurfaceButton.Anchor = new anchor[2] {anchor.CENTER, anchor.MAX_SIDE};
		// The close button only sets a flag for this session. The caption and right button both
		// open the HD store item.
		_hiSurfaceButton.LeftButtonClicked = (sender) => OnCloseHiSurfaceClick();
		_hiSurfaceButton.TextClicked = (sender) => OnBuyHiSurfaceClick();
		_hiSurfaceButton.RightButtonClicked = (sender) => OnBuyHiSurfaceClick();
		_hiSurfaceButton.name = "TopDynamicButton";

		
		// In anaglyph mode the info button is hidden. HandleDisplayModeChanged keeps this in step
		// when the mode changes later.
		if(States.IsAnaglyphDisplayMode)
		{
			_dynamicLabel.HideRightButton();
		}
		
		_menuButton = CreateButton("MenuButton", Control.anchor.MIN_SIDE, Control.anchor.MAX_SIDE, transform, OnButtonClick);
		
		timeManager = GetComponent<Evrerel.SolarWalk.TimeManager>();
		// When time returns to "now" with an artificial satellite selected whose trajectory was
		// swapped out, puts back its bookmark-safe trajectory and clamps the picker to that
		// trajectory's valid dates.
		timeManager.NowChanged += () =>
		{
            if (SelectedPlanet && SelectedPlanet.IsArtificialSatellite && SelectedPlanet.TrajectoryBookmarkSafe != null && SelectedPlanet.TrajectoryBookmarkSafe != SelectedPlanet.Trajectory && timeManager.Now)
            {
                Debug.LogError("restore");
                SelectedPlanet.Trajectory = SelectedPlanet.TrajectoryBookmarkSafe;
                timeManager.SetDateLimits(SelectedPlanet.MinValidDate, SelectedPlanet.MaxValidDate);
            }
        };
		
		timeManager.Init ();
		
		basicControls = new Control[5] {
			_menuButton, _searchButton, _storeButton, timeManager.timePicker, _dynamicLabel
		};

		States.OnDisplayModeChanged += HandleDisplayModeChanged;
		Styles.Instance.OnModeChanged += RefreshColors;
		RefreshColors();
	}
	
	

	/// <summary>
	/// Push handling is attached only on Android. OnDestroy removes it under the same platform
	/// check.
	/// </summary>
	void Start () {
		if(Application.platform == RuntimePlatform.Android)
		{
			var pushNotifsAndroid = gameObject.AddComponent<PushNotificationsAndroid>();
			pushNotifsAndroid.OnPushAccepted += PushAcceptedHandler;
		}
	}
	
	

	/// <summary>
	/// A Flurry object that already exists (found by its clone name) is reused, and only one
	/// survives scene loads.
	/// </summary>
	void CreateFlurry () {
		if (!GameObject.Find("Flurry(Clone)")) {
			DontDestroyOnLoad(Instantiate(Resources.Load("Prefabs/Flurry")));
		}
	}



    /// <summary>
    /// Only logs each key, value and value type of the push payload. A null dictionary is ignored.
    /// </summary>
    void PushAcceptedHandler(IDictionary dict)
    {
        Debug.Log("OnPushAccepted");
        if (dict != null)
        {
            Debug.Log("OnPushAccepted: d != null");

            foreach(string key in dict.Keys)
            {
                Debug.Log("OnPushAccepted: Key = " + key + ", Value = " + dict[key] + " of type " + dict[key].GetType().FullName);
            }
        }
	}
	
	

	void HandleDisplayModeChanged () {
		SolarSystem.Instance.UpdateDisplayMode();
		
		if(States.IsAnaglyphDisplayMode)
		{
			_dynamicLabel.HideRightButton();
		}
		else
		{
			_dynamicLabel.ShowRightButton();
		}
	}
	
	
	
	/// <summary>
	/// Needs Init to have run first, since it uses panelManager and the HD button. The HD button
	/// starts at alpha 0 so Update can fade it in.
	/// </summary>
	public void PrepareUI () {
		ReloadInterface ();
		AddAllPlanetsToSearchView ();
		AddMoviesToSearchView ();
		AddScenesToSearchView ();
		AddBookMarksToSeachView ();

		StoreProvider.Instance.OnItemOpen += HandleOnItemOpen;
		StoreProvider.Instance.OnUnlockFailed += HandleOnUnlockFailed;
		
		Sharing.Instance.onSharingFinished += HandleOnSharingFinished;
		
		_hiSurfaceButton.alpha = 0;
	}
	


	/// <summary>
	/// Routes an opened store item by its ID. For example, "HDMars" becomes "mars" after
	/// Substring(2) and ToLower, and that planet is then selected. Afterwards every panel is
	/// closed, whichever branch ran.
	/// </summary>
	void HandleOnItemOpen (string inappID) {
		if (inappID == "Satellites") {
			SolarSystem.Instance.SatelliteSelectedFromStore ("sat25544");
		} else if (inappID.StartsWith("Movie")) {
			ShowMovie (inappID);
		} else if (inappID.StartsWith("Scene")) {
            Show3dScene (inappID);
		} else if (inappID.StartsWith("HD")) {
			var planetName = inappID.Substring (2).ToLower ();
			SolarSystem.Instance.SolarObjectSelectedFromSearch (planetName);
		}
		panelManager.CloseAll ();
	}
	
	
	
	/// <summary>
	/// The alert is deferred to the next Update. Error and BillingUnavailable show the same text,
	/// and any other result leaves a callback that does nothing.
	/// </summary>
	void HandleOnUnlockFailed (Billing.PurchaseResult result) {
		showAlertDelayed = () => {
			switch (result) {
			case Billing.PurchaseResult.Error:
				panelManager.ShowAlert (Localization.Localize ("StoreErrorTitle"), Localization.Localize ("StoreErrorText"), Localization.Localize ("OK"), null, null);
				break;
			case Billing.PurchaseResult.BillingUnavailable:
				panelManager.ShowAlert (Localization.Localize ("StoreErrorTitle"), Localization.Localize ("StoreErrorText"), Localization.Localize ("OK"), null, null);
				break;
			}
		};
	}
	
	
	
	/// <summary>
	/// Only a failed Twitter or Facebook share queues an alert. Other modes and results are
	/// ignored.
	/// </summary>
	void HandleOnSharingFinished (Sharing.SharingMode mode, Sharing.SharingResult result) {
		if (result == Sharing.SharingResult.Error) {
			switch (mode) {
            case Sharing.SharingMode.Twitter:
			case Sharing.SharingMode.Facebook:
				showAlertDelayed = () => {
					panelManager.ShowAlert (Localization.Localize ("MessageErrorTitle"), Localization.Localize ("MessageErrorText"), Localization.Localize ("OK"), null, null);
				};
				break;
			}
		}
	}
	
	
	
	/// <summary>
	/// Fades the screen to a title texture picked by screen proportions over one second. iTween
	/// then sends "Show3dScene" with the scene name to the SolarSystem object, which loads the
	/// scene.
	/// </summary>
	public void Show3dScene(string name) {
		Debug.Log ("Show scene "+name);
		
		var titlePath = "InterfaceTextures/solarwalk" + lib.Utils.ScreenProportionsAndOrientation;
		var screenTitle = Resources.Load(titlePath) as Texture2D;
		var fade = iTween.CameraFadeAdd(screenTitle);
		if(fade) {
			fade.layer = LayerMask.NameToLayer("Interface");
			fade.guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 1);
		} else {
			Debug.LogError("CameraFade is null");
		}

		iTween.CameraFadeTo(iTween.Hash("name", "FadeScreen", "amount", 1.0f, "time", 1.0f,
		                                "easetype", "easeInOutCubic", "oncomplete", "Show3dScene", "oncompletetarget", SolarSystem.Instance.gameObject, "oncompleteparams", name));

	}



	void ResetClickPosition () {
		if (SolarSystem.Instance != null) {
			SolarSystem.Instance.ResetClickPosition ();
		}
	}


	
	SolarSystem.State SLWState {
		get {
			return SolarSystem.SLWState;
		}
	}



	Planet SelectedPlanet {
		get {
			return SolarSystem.CurrentPlanet;
		}
	}



	/// <summary>
	/// Builds the search tree in three passes. The first pass gathers moons under their primary
	/// planet, indexed in parallel with primaryPlanets, and adds artificial satellites. The second
	/// adds each primary planet with its moon list, or null when it has none. The third adds comets
	/// (pEm set) and dwarfs or asteroids, which the first pass skips. When TheOnlyPlanet is set,
	/// only matching objects are searchable.
	/// </summary>
	public void AddAllPlanetsToSearchView () {
		var searchView = panelManager.GetPanel(PanelType.Search).GetComponent<SearchView>();
		var searchProvider = searchView.searchProvider;
		List<string>[] moons = new List<string>[SolarSystem.Instance.primaryPlanets.Length];
		for (int i = 0; i < moons.Length; ++i) {
			moons[i] = new List<string>();
		}

		var solo = SolarSystem.TheOnlyPlanet;
		foreach (var p in SolarSystem.Instance.AllPlanets) {
			if (p != null) {
				int pIndx = Array.IndexOf(SolarSystem.Instance.primaryPlanets, p);
				if (p.pEm != null || p.IsDwarfOrAsteroid) {
					continue;
				}

				if (pIndx < 0 && !p.IsArtificialSatellite) {
					int parentIndex = Array.IndexOf(SolarSystem.Instance.primaryPlanets, p.ParentPlanet);
					// A moon whose parent is pluto_b is filed under pluto. pluto_b itself is never
					// listed as a moon.
					if (parentIndex == -1 && p.ParentPlanet.name == "pluto_b") {
						parentIndex = Array.IndexOf(SolarSystem.Instance.primaryPlanets, SolarSystem.Instance.pluto);
					}
					if (parentIndex != -1 && p.name != "pluto_b") {
						moons[parentIndex].Add(p.name);
					}
				} else if (p.IsArtificialSatellite) {
					// A satellite is searchable when no solo planet is set, or when the solo
					// planet is the satellite itself or its parent.
					var searchable = solo == null || solo == p.ParentPlanet || solo == p;
					searchProvider.AddSatellite(p.name, searchable);
				}
			}
		}
		
		for (int i = 0; i < SolarSystem.Instance.primaryPlanets.Length; ++i) {
			var p = SolarSystem.Instance.primaryPlanets[i];
			if (p != null) {
				if (moons[i].Count == 0) {
					var searchable = solo == null || p == solo;
					searchProvider.AddSolarObject(p.name, null, searchable);
				} else {
					var searchable = solo == null || p == solo;
					searchProvider.AddSolarObject(p.name, moons[i], searchable);
				}
			}
		}
		
		foreach (var p in SolarSystem.Instance.AllPlanets) {
			if (p != null) {
				var searchable = solo == null || solo == p;
				if (p.pEm != null) {
					searchProvider.AddComet(p.name, searchable);
				} else if (p.IsDwarfOrAsteroid) {
					searchProvider.AddDwarf(p.name, searchable);
				} 
			}
		}
		
		var starInfos = PlanetLoader.StarInfos;
		// Index 0 of StarInfos is skipped, and every other star is added as searchable.
		for (int index = 1; index < starInfos.Count; index++) {
			searchProvider.AddStar(starInfos[index].Name, true);
		}
	}
	
	

	/// <summary>
	/// Movie indices start at 1 and scene indices start at 0. Each loop stops at the first null, so
	/// any gap in the indices ends the listing.
	/// </summary>
	public void AddMoviesToSearchView () {
		SearchProvider provider = GetSearchProvider ();
		int index = 1;
		while (true) {
			MovieItem item = movieProvider.GetMovieItem (index);
			if (item == null)
				break;
			provider.AddMovie (item);
			++index;
		}
	}
	 
	 
	 
	public void AddScenesToSearchView () {
		SearchProvider provider = GetSearchProvider ();
		int index = 0;
		while (true) {
			SceneItem item = sceneProvider.GetSceneItem (index);
			if (item == null)
				break;
			provider.AddScene (item);
			++index;
		}
	}
	
	
	
	public void AddBookMarksToSeachView () {
		SearchProvider provider = GetSearchProvider ();
		foreach (BookmarkItem bookmark in bookmarkProvider.Bookmarks) {
			provider.AddBookmark (bookmark);
		}
	}



	SearchProvider GetSearchProvider () {
		return panelManager.GetPanel(PanelType.Search).GetComponent<SearchView>().searchProvider;
	}
	
	

	
	/// <summary>
	/// Does nothing while a panel is open. Otherwise it renders the listed cameras in list order
	/// into a screenshot, adding the anaglyph eye cameras only when they exist. It saves to
	/// screenshot.png under persistentDataPath and opens the share dialog when the file is ready.
	/// </summary>
	public void OnShareButtonClick(Button sender) {
		if(panelManager.IsAnyOpen()) {
			return;
		}
		
		List<Camera> cams = new List<Camera>();
		
		FlurryAgent.Instance.logEvent ("Sharing");

		cams.Add(SolarSystem.Instance.SolarCameraManager.SkyCamera.camera);
		cams.Add(SolarSystem.Instance.SolarCameraManager.StarCamera.camera);
		
		var leftMainCamera = SolarSystem.Instance.SolarCameraManager.LeftAnaglyphMainCamera;
		if (leftMainCamera != null) {
			cams.Add(leftMainCamera.camera);
		}
		
		var rightMainCamera = SolarSystem.Instance.SolarCameraManager.RightAnaglyphMainCamera;
		if (rightMainCamera != null) {
			cams.Add(rightMainCamera.camera);
		}
		
		cams.Add(SolarSystem.Instance.SolarCameraManager.MainCamera.camera);
		cams.Add(SolarSystem.Instance.SolarCameraManager.HudCamera.camera);
		
		Sharing.screenshotCameras = cams;
		
		StartCoroutine (Sharing.CaptureScreenshot (null, null, 0, 0));
		
		string screenshotPath = System.IO.Path.Combine(Application.persistentDataPath, "screenshot.png");
		StartCoroutine (Sharing.actionWithScreenshot (() => {
			Sharing.ShowShareOtherDialog (Localization.Localize ("FACEBOOK_NAME"), screenshotPath, "image/png");
		}, screenshotPath));
	}

	public void ShowInfoPanel() {
		panelManager.Open(PanelType.Info);
	}
	
	
	/// <summary>
	/// Undoes OnInfoClick when the info view closes: it hides the info state and resumes the time
	/// machine.
	/// </summary>
	private void HandlePanelDidClosed(object sender, Panel panel) {
		if (panel as Evrerel.SolarWalk.InfoView != null) {
            SolarSystem.Instance.InfoAppear(false);
            TimeMachineManager.Resume();
		}
	}
	
	public void OnTargetClick() {
		if (SelectedPlanet == null) {
			return;
		}
		Audio.PlayClick ();
		
		FlurryAgent.Instance.logEvent ("Target button clicked", new Dictionary<string, string> {
			{"planet", SelectedPlanet.name}
		});
		
		SolarSystem.Instance.SetSelectedPlanet(SelectedPlanet, true, false);
	}
	
	/// <summary>
	/// Works only in planet mode with no camera animation pending and no panel open. It pauses the
	/// time machine, which HandlePanelDidClosed resumes.
	/// </summary>
	void OnInfoClick() {
		if (!SolarSystem.PlanetModeOn || SolarSystem.CameraAnimatorPending) {
			return;
		}
		
		if (panelManager.IsAnyOpen()) {
			return;
		}
		
		Audio.PlayClick ();
		panelManager.CloseAll ();

		FlurryAgent.Instance.logEvent("Info button clicked", new Dictionary<string, string> 
		                              {
			{ "planet", SelectedPlanet.name }
		});
		
        SolarSystem.Instance.InfoAppear(true);
        TimeMachineManager.Pause();
	}

	public void OnCloseHiSurfaceClick() {
		hideHiSurfaceButton = true;
	}
	
	public void OnBuyHiSurfaceClick() {
		var storeView = panelManager.GetPanel (PanelType.Store).GetComponent<Evrerel.Interface.StoreView>();
		storeView.OpenItem("HD" +SolarSystem.Instance.SelectedPlanet.name, true);
		panelManager.Switch (PanelType.Store);
	}
	
	void ShowMovie (string movieName) {
		var titlePath = "InterfaceTextures/solarwalk" + lib.Utils.ScreenProportionsAndOrientation;
		Texture2D screenTitle = Resources.Load (titlePath) as Texture2D;
		GameObject fade = iTween.CameraFadeAdd (screenTitle);
		if(fade) {
			fade.layer = LayerMask.NameToLayer("Interface");
			fade.guiTexture.color = new Color (0.5f, 0.5f, 0.5f, 1);
		} else {
			Debug.LogError("CameraFade is null");
		}

		iTween.CameraFadeTo (iTween.Hash ("name", "FadeScreen", "amount", 1f, "time", 2f, "easetype", "easeInOutCubic",
		                                  "oncomplete", "ShowMovieImpl", "oncompletetarget", gameObject, "oncompleteparams", movieName));
	}

	/// <summary>
	/// The display mode is reset to Plain and saved before the movie level loads, so the movie
	/// scene starts with non-anaglyph settings.
	/// </summary>
	void ShowMovieImpl (string movieName) {
		States.displayMode = States.DisplayMode.Plain;
		States.Save ();
		Platform.CircleProgressIndicator.Show(true);
		Application.LoadLevel (movieName);
		GL.InvalidateState ();
	}
	
	
	
	void OnButtonClick(Button sender) {
		Audio.PlayClick();
		if(sender == _menuButton) {
			OnMainMenuButtonClick();
		} else if (sender == _searchButton) {
			OnSearchButtonClick();
		} else if (sender == _storeButton) {
			OnStoreButtonClick();
		} 
	}

	void OnSearchButtonClick () {
		panelManager.Open (PanelType.Search);
		
		FlurryAgent.Instance.logEvent ("Search button clicked");
	}
	
	void OnStoreButtonClick () {
		panelManager.Open (PanelType.Store);
		
		FlurryAgent.Instance.logEvent ("Store button clicked");
	}
	
	void OnMainMenuButtonClick() {
		panelManager.Open(PanelType.Menu);

		FlurryAgent.Instance.logEvent ("Main menu opened");
	}



	/// <summary>
	/// AppropriateResource picks a texture for the current PixelScale and reports the scale it
	/// used. The spinner call writes last, so the spinner scale comes from it. The textures are
	/// only stored here, and UpdateInterfaceTextures applies them once the materials exist.
	/// </summary>
	public void ReloadInterface () {
		Debug.Log ("SolarWalkUI ReloadInterface");
		float pixelScale = 1f;
		interfaceTexture = SpriteBase.AppropriateResource ("mainInterface", "Textures/Interface", PixelScale, ref pixelScale);
		spinnerTexture = SpriteBase.AppropriateResource ("spinner", "Textures/Interface", PixelScale, ref pixelScale);

		if (States.IsAnaglyphDisplayMode) {
			interfaceTexture = lib.Utils.MakeTextureAnaglyph (interfaceTexture);
			spinnerTexture = lib.Utils.MakeTextureAnaglyph (spinnerTexture);
		}

		timeManager.timeSpinner.SpinnerPixelScale = pixelScale;
		RefreshColors ();
	}



	/// <summary>
	/// Each texture is cleared after it is assigned, so the assignment happens once per
	/// ReloadInterface. A texture whose material is still null is retried on the next frame.
	/// </summary>
	private void UpdateInterfaceTextures () {
		if (interfaceTexture != null) {
			Material material = _dynamicLabel.GetInterfaceMaterial();
			if (material != null) {
				material.mainTexture = this.interfaceTexture;
				interfaceTexture = null;
			}
		}
		if (spinnerTexture != null) {
			Material spinnerMaterial = timeManager.GetSpinnerMaterial();
			if (spinnerMaterial != null) {
				spinnerMaterial.mainTexture = this.spinnerTexture;
				spinnerTexture = null;
			}
		}
	}
	
	/// <summary>
	/// Saturn and any object whose parent is Saturn count as allowed.
	/// </summary>
	public bool IsItemAllowedInLockedVersion(string itemName) {
		if(itemName == "saturn" || SolarSystem.Instance.GetParentName(itemName) == "saturn") {
			return true;
		}
		return false;
	}
	
	public bool CheckItemAvailability(string itemName) {
		return true;
	}
	
	
	
	/// <summary>
	/// Search is closed before dispatch. An ID that starts with "sat" is checked in the store as
	/// "Satellites". A categoryNum outside 0..4 is still logged but matches no case.
	/// </summary>
	public void OnSearchViewItemSelected (int categoryNum, string itemName) {
		var storeItemName = itemName;
		if(itemName.StartsWith("sat")) {
			storeItemName = "Satellites";
		}
		
		if(!CheckItemAvailability(itemName)) {
			return;
		}
		
		panelManager.Close (PanelType.Search);
		
		if (SolarSystem.Instance != null) {
			SearchViewCategory category = (SearchViewCategory)categoryNum;
			
			FlurryAgent.Instance.logEvent ("Search", new Dictionary<string, string> {
				{ "category", category.ToString() },
				{ "item", itemName }
			});
			
			switch (category) {
			case SearchViewCategory.Solar:
				SolarSystem.Instance.SolarObjectSelectedFromSearch (itemName);
				break;
			case SearchViewCategory.Satellites:
				if(!ShowStoreIfUnavailable(storeItemName))
					SolarSystem.Instance.SatelliteSelectedFromSearch (itemName);
				break;
			case SearchViewCategory.Stars:
				SolarSystem.Instance.StarSelectedFromSearch (itemName);
				break;
			case SearchViewCategory.Movies:
				if(!ShowStoreIfUnavailable(storeItemName))
					ShowMovie (itemName);
				break;
			case SearchViewCategory.Bookmarks:
				OpenBookmark (itemName);
				break;
			}
		}
	}


	
	void OpenBookmark (string id) {
		SolarSystem.Instance.LoadBookmark (id);
	}
	
	
	/// <summary>
	/// Returns true when the item is not installed and the store has been opened on it. Callers
	/// then skip showing the content.
	/// </summary>
	public bool ShowStoreIfUnavailable(string storeID) {
		if(!StoreProvider.Instance.ItemInstalled(storeID)) {
			var storeView = panelManager.GetPanel(PanelType.Store).GetComponent<Evrerel.Interface.StoreView>();
			storeView.OpenItem(storeID, true);
			panelManager.Switch (PanelType.Store);
			return true;
		}
		return false;
	}




	/// <summary>
	/// The offer shows only when the planet has a hi-res surface, its "HD"+lowercase-name item is
	/// not bought, the device supports it, and the user has not closed it.
	/// </summary>
	private bool ShowHiSurfaceButton {
		get {
			Planet planet = SolarSystem.Instance.SelectedPlanet;
			bool res = planet.HiSurfExists 
				&& !StoreProvider.Instance.ItemBought("HD"+planet.name.ToLower())
					&& FeaturesAvailability.HiSurfaceCapable 
					&& !hideHiSurfaceButton;
			return res;
		}
	}


	GameObject googlePlayGameObject;
	GooglePlay googlePlay;	

	
	/// <summary>
	/// Instance is set before Init, so it is available from Awake onward. The licensing object is
	/// hidden from the hierarchy and inspector, and Update quits the application if it goes missing
	/// or is disabled.
	/// </summary>
	public override void Awake() {
		_instance = this;
		Init ();

		
		googlePlayGameObject = (GameObject)Instantiate(Resources.Load("Prefabs/Licensing/GooglePlay"));
		googlePlay = googlePlayGameObject.GetComponent<GooglePlay>();
		googlePlay.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
		googlePlay.PublicKey_Modulus_Base64 = "GOOGLE_PLAY_LICENSE_PUBLIC_KEY_MODULUS_BASE64";
		googlePlay.PublicKey_Exponent_Base64 = "AQAB";
	}


	
	public void Update () {
		UpdateInterfaceTextures ();

		if(googlePlayGameObject == null 
		    || !googlePlayGameObject.activeInHierarchy
		    || !googlePlay.enabled) {
			Application.Quit();
		}

		if(showAlertDelayed != null) {
			showAlertDelayed();
			showAlertDelayed = null;
		}

		Layout (null);
		bool anyPanelOpen = panelManager.IsAnyOpen ();
		foreach (Control c in basicControls) {
			// The step is deltaTime/0.5 per frame, about 0.033 at 60 fps.
			Evrerel.Lib.MathEx.go_to (ref c.alpha, (anyPanelOpen || hideInterface) ? 0.0f : 1.0f, Time.deltaTime / 0.5f);
			// A control takes input only above half alpha and is deactivated once it reaches 0.
			c.MouseControl = c.alpha > 0.5f;
			c.SetActive (c.alpha > 0);
		}

		if (_hiSurfaceButton) {
			// Checks whether the HD offer would overlap the time picker. For example, an offer 300
			// wide and a picker 250 wide give 150 + 250 = 400. On a control 1000 wide that meets
			// the 40% limit of 400, so "wider" is true.
			bool wider = _hiSurfaceButton.get_size().x / 2.0f + timeManager.timePicker.get_size().x >= this.get_size().x * 0.4f;
			bool show = ShowHiSurfaceButton;
			Evrerel.Lib.MathEx.go_to (ref _hiSurfaceButton.alpha, (anyPanelOpen || hideInterface || (wider && timeManager.PickerOpened) || !show) ? 0.0f : 1.0f, Time.deltaTime / 0.5f);
			_hiSurfaceButton.MouseControl = _hiSurfaceButton.alpha > 0.5f;
			bool h_act = _hiSurfaceButton.alpha > 0 && FullVersionUnlocked;
			_hiSurfaceButton.SetActive (h_act);

			// When they would overlap and the picker has fully faded out while the offer is due,
			// the picker is marked closed. An inactive offer has its alpha snapped to 0.
			if (wider) {
				if (show && timeManager.timePicker.alpha == 0) {
					timeManager.PickerOpened = false;
				}
				if (!_hiSurfaceButton.gameObject.activeSelf) {
					_hiSurfaceButton.alpha = 0;
				}
			}
		}

		timeManager.Now = States.isNow;
		
		bool timePickerOpenAnimated = !anyPanelOpen && !hideInterface && timeManager.timePicker.Opened;
		// The step grows with the spinner width, so its slide lasts as long as the alpha fades.
		// For example, width 200 and deltaTime 0.02 give a step of 8.
		float d = timeManager.timeSpinner.DesignSize.x * Time.deltaTime / 0.5f;
		// Captions may use a third of the screen in interface units. For example, 1920 / 2 / 3 =
		// 320.
		_hiSurfaceButton.CaptionLimit = _dynamicLabel.CaptionLimit = Screen.width / PixelScale / 3.0f;
		// The spinner border slides between 0 when the picker is open and -DesignSize.x when it is
		// hidden.
		Evrerel.Lib.MathEx.go_to (ref timeManager.timeSpinner.BorderMax.x, timePickerOpenAnimated ? 0f : -timeManager.timeSpinner.DesignSize.x, d);
			
		SolarSystem.Instance.StarLabels.InterfaceAlpha = basicControls[0].alpha;
	}


	/// <summary>
	/// Colors the whole tree by style key first, then applies the shop color to the store button.
	/// Reversing the order would overwrite the shop color.
	/// </summary>
	public void RefreshColors () {
		Utils.ColorizeRecursively (this.transform, Styles.Instance.ColorByKey);

		if(StoreProvider.Instance.interfaceColorShop != null){
			lib.Utils.ColorizeRecursively(_storeButton.transform, (Color)StoreProvider.Instance.interfaceColorShop);
		}
	}


	public override void OnEnd() {
	}




	/// <summary>
	/// A touch while the interface is hidden or a panel is open reveals the interface. It also sets
	/// touchUsed, so SolarSystemClicked does not hide it again.
	/// </summary>
	public void SolarSystemTouchBegin () {
		if (hideInterface || panelManager.IsAnyOpen ()) {
			hideInterface = false;
			touchUsed = true;
		}
	}
	
	public void SolarSystemTouchEnd () {
		panelManager.CloseAll ();
		touchUsed = false;
	}

	/// <summary>
	/// A click on the scene hides the interface only when the touch did not just reveal it.
	/// </summary>
	public void SolarSystemClicked () {
		if (touchUsed || hideInterface) {
			return;

		}
		hideInterface = true;
	}



	/// <summary>
	/// When the selected planet has a hi-res surface, the offer is shown again and its placeholder
	/// is filled. For example, the caption "Mars" becomes "Mars HD".
	/// </summary>
	public void UpdateDynamicLabel (string s) {
		var caption = Localization.Localize(s);
		_dynamicLabel.Caption = caption;
		
		if(SolarSystem.Instance.SelectedPlanet.HiSurfExists) {
			hideHiSurfaceButton = false;
			_hiSurfaceButton.Caption = Localization.Localize("OfferToBuyHS").Replace("%HS_NAME%", caption + " HD");
		}
	}



	public void ShowNagScreen () {
		StoreProvider.Instance.LoadStorePrefs();
		
		FlurryAgent.Instance.logEvent ("Show nag screen");
		panelManager.Switch (PanelType.NagScreen);
	}
	
	/// <summary>
	/// Looks up the full-version entry by its in-app ID and runs that entry's basic action.
	/// </summary>
	public void UnlockFullVersion () {
		StoreEntry entry = StoreProvider.Instance.GetStoreEntryByIndex (StoreProvider.Instance.GetEntryIndexByInAppID (FULL_VERSION_INAPP_ID));
		entry.PerformBasicAction ();
	}

	public bool FullVersionUnlocked {
		get {
			return true;
		}
	}



	/// <summary>
	/// Detaches this object from events on shared singletons, so they stop calling back into it
	/// after it is destroyed.
	/// </summary>
	public void OnDestroy () {
		States.OnDisplayModeChanged -= HandleDisplayModeChanged;
		Styles.Instance.OnModeChanged -= RefreshColors;
		
		_dynamicLabel.LeftButtonClicked = null;
		_dynamicLabel.RightButtonClicked = null;
		MouseManager.UnregisterAll ();
		basicControls = null;
		_instance = null;
		timeManager = null;
		
		if(Application.platform == RuntimePlatform.Android) {
			var pushNotifsAndroid = gameObject.GetComponent<PushNotificationsAndroid>();
			pushNotifsAndroid.OnPushAccepted -= PushAcceptedHandler;
		}
		
		StoreProvider.Instance.OnItemOpen -= HandleOnItemOpen;
		StoreProvider.Instance.OnUnlockFailed -= HandleOnUnlockFailed;
		Sharing.Instance.onSharingFinished -= HandleOnSharingFinished;
	}



    public void OnApplicationFocus(bool focus) {
        if (focus)
        {
            AndroidJavaObject fullscreenPlugin = new AndroidJavaObject("com.renranix.plugin.FullscreenPlugin");
            if (fullscreenPlugin != null)
            {
                fullscreenPlugin.Call("SetFullscreen", true);
                fullscreenPlugin.Dispose();
            }
        }
    }
	
	~SolarWalkUI () {
		Debug.Log ("SolarWalkUI destructor");
	}
}
