/*
 * Runs the scene's overlay: a close button and a label whose left button re-targets the camera and
 * whose right button opens the info panel through SLW_SceneMain. Tapping empty space hides both
 * controls and the next touch brings them back; they also fade out while any panel is open. Awake
 * registers the info and alert panel prefabs with this object as their parent.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.SolarWalk;


public class SceneInterface : Control, IInterfaceObject
{
	private Evrerel.Interface.Button closeButton;

	private bool willOpenInfo;
	private static SceneInterface _instance;

	private DynamicLabel _dynamicLabel;
	
	private bool hideInterface;
	private bool touchUsed;
	
	private Control[] controls;
	private PanelManager panelManager;

	public static SceneInterface Instance
	{
		get { return _instance; }
	}
	
	public override void Awake()
	{
		base.Awake();
		_instance = this;

		// Requires root objects named PanelManager and CloseButton; both lookups are used without
		// null checks.
		panelManager = GameObject.Find("/PanelManager").GetComponent<PanelManager>();
		panelManager.AddPanelPath(PanelType.Info, "InfoView");
		panelManager.AddPanelPath(PanelType.AlertOk, "AlertOk");
		panelManager.AddPanelPath(PanelType.AlertOkCancel, "AlertOkCancel");
		panelManager.parentObject = this.gameObject;
		
		closeButton = GameObject.Find("CloseButton").GetComponent<Evrerel.Interface.Button>();
		
		_dynamicLabel = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/DynamicLabel"))).GetComponent<DynamicLabel>();
		_dynamicLabel.transform.parent = gameObject.transform;
		_dynamicLabel.LeftButtonClicked = (Evrerel.Interface.Button _) => { Audio.PlayClick(); OnTargetClick(); };
		_dynamicLabel.RightButtonClicked = (Evrerel.Interface.Button _) => { Audio.PlayClick(); OnInfoClick(); };
		_dynamicLabel.HideLeftButton();
		
		// Only these two controls take part in the fade in Update.
		controls = new Control[]{closeButton, _dynamicLabel};
		
		Utils.ColorizeRecursively(transform, Styles.Instance.ColorByKey);
	}
	
	void Start()
	{
		closeButton.OnButtonClick = (Evrerel.Interface.Button who) => { SLW_SceneMain.Instance.CloseForm(); };
	}
	
	void Update()
	{
		Layout(null);
			
		bool anyPanelOpen = panelManager.IsAnyOpen();

		foreach (Control c in controls)
		{
			// Target alpha is 0 while a panel is open or the interface is hidden, otherwise 1,
			// with step deltaTime/0.5; input is accepted only above half alpha, and the control is
			// deactivated at 0.
			Evrerel.Lib.MathEx.go_to(ref c.alpha, (anyPanelOpen || hideInterface) ? 0.0f : 1.0f, Time.deltaTime / 0.5f);
			c.MouseControl = c.alpha > 0.5f;
			
			c.SetActive(c.alpha > 0.0f);
		}
		
		// The caption limit is a third of the screen width divided by PixelScale.
		_dynamicLabel.CaptionLimit = Screen.width / PixelScale / 3.0f;
	}
	
	public override void OnBegin(Vector2 pos)
	{
		// A touch while hidden shows the interface and marks the touch used, so the click that
		// ends this same touch doesn't hide it again; OnEnd clears the mark.
		if (hideInterface)
		{
			hideInterface = false;
			touchUsed = true;
		}
	}
	
	public override void OnClick(Vector2 clickPos)
	{
		if (hideInterface || touchUsed)
			return;

		hideInterface = true;
	}
	
	public override void OnEnd()
	{
		touchUsed = false;
	}
	
	public void UpdateDynamicLabel(string s)
	{
		_dynamicLabel.Caption = s;
	}
	
	public void OnTargetClick()
	{
		FlurryAgent.Instance.logEvent("Target button clicked", new System.Collections.Generic.Dictionary<string, string>{{"object", SLW_SceneMain.Instance.infoObject.name}});
		
		SLW_SceneMain.Instance.OnTarget();
	}
	
	void OnInfoClick()
	{
		// With a panel already open the info button does nothing.
		if (panelManager.IsAnyOpen())
			return;
		
		panelManager.CloseAll();
		FlurryAgent.Instance.logEvent("Info button clicked", new System.Collections.Generic.Dictionary<string, string>{{"object", SLW_SceneMain.Instance.infoObject.name}});	
		SLW_SceneMain.Instance.InfoAppear(true);
	}
	
	public void ShowInfoPanel()
	{
		panelManager.Open(PanelType.Info);
	}
	
	public void CloseInfoPanel()
	{
		panelManager.Close(PanelType.Info);
		SLW_SceneMain.Instance.InfoAppear(false);
	}
	
	public void OnApplicationFocus(bool focus)
	{
		if (focus)
		{
			// On regaining focus it asks a native Android plugin to switch to full screen.
			AndroidJavaObject fullscreenPlugin = new AndroidJavaObject("com.renranix.plugin.FullscreenPlugin");
			if (fullscreenPlugin != null)
				fullscreenPlugin.Call("SetFullscreen", true);
		}
	}
	
	public void OnDestroy()
	{
		// Callbacks and mouse registrations are removed so nothing calls back into this destroyed
		// interface.
		_dynamicLabel.LeftButtonClicked = null;
		_dynamicLabel.RightButtonClicked = null;
		
		MouseManager.UnregisterAll();
		controls = null;
		_instance = null;
	}
}
