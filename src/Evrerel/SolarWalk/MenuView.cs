using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The main menu: its "ViewModeButton" switches orrery and proportional view, "DisplayModeButton"
	/// steps through the display modes, the "SoundCheckBox" and "MusicCheckBox" switch sound and
	/// music, "HelpButton" shows the about page in the "HelpView" web view, "ShareButton" shares a
	/// screenshot once the menu has gone, and "MirroringCheckBox", shown while a second display is
	/// connected, switches it between mirroring the device and showing the view on its own.
	/// </summary>
	public class MenuView : Panel
	{
		public override void Awake()
		{
			base.Awake();
			GetChild<Button>("ViewModeButton").OnButtonClick = delegate { Owner.Close(this); SolarSystem.TryToToggleViewMode(); };
			GetChild<Button>("DisplayModeButton").OnButtonClick = delegate { States.displayMode = (States.DisplayMode)(((int)States.displayMode + 1) % 3); States.Save(); };
			var sound = GetChild<CheckBox>("SoundCheckBox");
			sound.OnButtonClick = delegate { States.isSounds = sound.GetOn(); States.Save(); };
			var music = GetChild<CheckBox>("MusicCheckBox");
			music.OnButtonClick = delegate { States.isMusic = music.GetOn(); States.Save(); };
			GetChild<Button>("HelpButton").OnButtonClick = delegate { ShowHelp(); };
			// A second tap while the menu goes shares once.
			GetChild<Button>("ShareButton").OnButtonClick = delegate { ((PanelManager)Owner).PanelDidClosed -= Share; ((PanelManager)Owner).PanelDidClosed += Share; Owner.Close(this); };
			var mirroring = GetChild<CheckBox>("MirroringCheckBox");
			mirroring.OnButtonClick = delegate { States.IsMirroring = mirroring.GetOn(); };
		}

		// The check boxes show the settings as they are when the menu opens.
		public override void WillOpen()
		{
			base.WillOpen();
			GetChild<CheckBox>("SoundCheckBox").SetOn(States.isSounds);
			GetChild<CheckBox>("MusicCheckBox").SetOn(States.isMusic);
			GetChild<CheckBox>("MirroringCheckBox").SetOn(States.IsMirroring);
			GetChild<CheckBox>("MirroringCheckBox").SetActive(ExternalScreenManager.HasMultipleDisplays);
		}

		// While the menu shows, the mirroring switch comes and goes with a second display.
		public override void OnEnableImplEvrerel()
		{
			ExternalScreenManager.DisplaysChanged += GetChild<CheckBox>("MirroringCheckBox").SetActive;
		}

		public override void OnDisableImplEvrerel()
		{
			ExternalScreenManager.DisplaysChanged -= GetChild<CheckBox>("MirroringCheckBox").SetActive;
		}

		// The screenshot leaves the menu out, and sharing waits for no open panel.
		void Share(object sender, Panel panel)
		{
			if (panel != this)
				return;
			((PanelManager)sender).PanelDidClosed -= Share;
			SolarWalkUI.Instance.OnShareButtonClick(GetChild<Button>("ShareButton"));
		}

		void ShowHelp()
		{
			var webView = GetChild<WebView>("HelpView");
			var html = new HtmlProvider();
			webView.OnUrlLoading = html.OnUrlLoading;
			webView.LoadHtmlStringWithLocalHtmlResources(html.LoadHtmlFromTemplate(webView, "about"));
			webView.SetVisibility(true);
		}
	}

	/// <summary>
	/// The alert panel PanelManager.ShowAlert fills.
	/// </summary>
	public class AlertView : Panel
	{
	}
}
