/*
 * Plays a prebuilt animated movie and everything around it. Awake creates the movie interface and
 * loads title and subtitle files into text sprites, whose fade curves are written into the active
 * animation clip. It can also add a stars camera and sets the main camera's field of view. Start
 * loads the voice track, applies the interface's subtitle and voice settings, starts playback and
 * fades in from an overlay. Update lays out the interface and drives the extra animator from
 * Progress, which works as a normalized 0..1 position shared by the animations and the voice.
 * CloseForm fades out and then loads the "Solar Walk" level.
 */
using System;
using iTween = Evrerel.Interface.iTween_mod.iTween;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Evrerel.Lib;
using Liba;
using Object = UnityEngine.Object;
using Animation = UnityEngine.Animation;

public class FormMovie : MonoBehaviour {
    public bool DrawStars;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy.
    /// </summary>
    public static FormMovie Instance;
    public GameObject AnimationObject;
    public Camera MainCameraCurrent;
    public String TitlesPath;
    public String SubtitlesPath;
    public String VoicePath;
    public Color backgroundColor = Color.black;
    /// <summary>
    /// Name of the animation state whose clip receives the text alpha curves and whose
    /// normalizedTime Progress reports.
    /// </summary>
    public String ActiveState = "Take 001";
    /// <summary>
    /// Awake divides this by the aspect, after flipping the aspect to be at least 1, to get the
    /// vertical field of view. For example, 60 at 16:9 gives about 33.75.
    /// </summary>
    public float BaseCameraHorizintalFov = 60f;
    
    /// <summary>
    /// Makes the text object names unique (text0, text1, ...). SetCurve binds curves by object
    /// name, so two texts with the same name would share a binding.
    /// </summary>
    private int _textIndex;
    public Object SubtitlePrefab;
    public Object TitlePrefab;
    private AudioSource _voiceSource;
    private AudioClip _voiceClip;
    private List<Evrerel.Interface.SpriteText> _texts = new List<Evrerel.Interface.SpriteText>();

    /// <summary>
    /// Seconds on the clip timeline that a text takes to fade in. HideDuration below is the time it
    /// takes to fade out.
    /// </summary>
    private const float ShowDuration = 0.25f;
    private const float HideDuration = 0.25f;

    /// <summary>
    /// Every Animation on AnimationObject or its children. Play, Pause and the Progress setter act
    /// on all of them, while isPlaying checks only the first.
    /// </summary>
    private Animation[] _animations;
    
    /// <summary>
    /// Update sets its Position to Progress every frame, so curves added through the Add methods
    /// follow the movie position.
    /// </summary>
    public Liba.Animation additionalAnimator = new Liba.Animation();
    
    public PointsManager pointsManager;
    
    // Стэк камер к которым подключается ExternalScreenTexture
    public List<Camera> camerasForExternalScreen = new List<Camera>();

    public delegate void OnReshapeDelegate(int width, int height);
    public OnReshapeDelegate OnReshape;
    public Camera starsCamera;
    public Camera MainCameraBase;
    public Camera hudCamera;
    MovieInterface ui;
    public Camera interfaceCamera;
    Evrerel.Interface.Control hudControl;
    bool subtitlesActive;
    
    /// <summary>
    /// Play lowers Audio.Volume to QuietVolume while the voice plays at full volume. Pause and
    /// CloseFormImpl raise it back to NormalVolume.
    /// </summary>
    public static float NormalVolume
    {
        get { return 1; }
    }

    public static float QuietVolume
    {
        get { return 0.3f; }
    }

    public Animation ActiveAnimation
    {
        get { return AnimationObject.animation; }
    }

    /// <summary>
    /// Looks the object up among this transform's children and reuses its AnimateObjectActivity if
    /// it has one. An unknown name is ignored without an error.
    /// </summary>
    public void AddObjectActivityCurve(string objectName, EnvelopeBoolean curveActivity)
    {
        Transform obj = transform.FindChild(objectName);
        if(obj==null)
            return;

        AnimateObjectActivity response = obj.gameObject.GetComponent<AnimateObjectActivity>();
        if (response == null)
            response = obj.gameObject.AddComponent<AnimateObjectActivity>();
        response.curve = curveActivity;

        additionalAnimator.Add(response);
    }

    /// <summary>
    /// Finds a child by name, reuses or adds a component of type T, binds the curve to the channel
    /// and registers it with additionalAnimator. Nothing happens if the child is missing.
    /// </summary>
    public void AddAnimationCurve<T>(string objectName, AnimateChannel channel, AnimationCurve curve) where T : Component, AnimateComponent, IAnimationObject
    {
        Transform obj = transform.FindChild(objectName);
        if (obj == null)
            return;

        T response = obj.gameObject.GetComponent<T>();
        if (response == null)
            response = obj.gameObject.AddComponent<T>();

        response.Bind(channel, curve);
        additionalAnimator.Add(response);
    }

    public void AddMaterialAlphaCurve(string objectName, AnimationCurve curve)
    {
        AddAnimationCurve<AnimateMaterial>(objectName, AnimateChannel.Alpha, curve);
    }

    /// <summary>
    /// Unlike the other Add methods, the object is searched for across the whole scene, not among
    /// this object's children.
    /// </summary>
    public void AddCameraClearColorCurve(string objectName, AnimationCurve r, AnimationCurve g, AnimationCurve b)
    {
        GameObject obj = GameObject.Find(objectName);
        if (obj == null)
            return;

        AnimateCameraClearColor response = obj.GetComponent<AnimateCameraClearColor>();
        if (response == null)
            response = obj.AddComponent<AnimateCameraClearColor>();
        response.r = r;
        response.g = g;
        response.b = b;
        additionalAnimator.Add(response);
    }

    /// <summary>
    /// Adds a new AnimateGeneric on every call, even when one already exists on this object.
    /// </summary>
    public void AddGenericAnimation(AnimateGenericResponder responder, int channel, AnimationCurve curve)
    {
        AnimateGeneric ag = this.gameObject.AddComponent<AnimateGeneric>();
        ag.curve = curve;
        ag.responder = responder;
        ag.channel = channel;

        additionalAnimator.Add(ag);
    }

    /// <summary>
    /// The alpha curve is 0 at start, 1 after ShowDuration, 1 until HideDuration before end, and 0
    /// at end. For example, start 10 and end 12 give keys at 10, 10.25, 11.75 and 12.
    /// </summary>
    public Evrerel.Interface.SpriteText AddText(Object prototype, String text, float start, float end)
    {
        GameObject textObject = (GameObject) Instantiate(prototype);
        Evrerel.Interface.SpriteText spriteText = textObject.GetComponent<Evrerel.Interface.SpriteText>();
        spriteText.HasVerticalLimit = false;

        spriteText.Text = text;
        spriteText.alpha = 0;

        // The text is a direct child of the object holding the Animation, so its name alone is the
        // path SetCurve needs. ActiveAnimation[ActiveState] must exist here.
        textObject.transform.parent = AnimationObject.transform;


        textObject.name = "text" + _textIndex++;

        var curve = new AnimationCurve();
        curve.AddKey(new Keyframe(start, 0f));
        curve.AddKey(new Keyframe(start + ShowDuration, 1f));
        curve.AddKey(new Keyframe(end - HideDuration, 1f));
        curve.AddKey(new Keyframe(end, 0f));

        ActiveAnimation[ActiveState].clip.SetCurve(textObject.name, typeof(Evrerel.Interface.SpriteText), "alpha", curve);

        _texts.Add(spriteText);
        return spriteText;
    }

    enum SrtParserState
    {
        Idle,
        Number,
        Timing,
        Text,
        Add
    }

    /// <summary>
    /// Reads blocks made of a number line, a timing line, one or more text lines and a blank line.
    /// Each block becomes one text through AddText. An empty path does nothing. A non-numeric
    /// number line or an empty timing line stops parsing, and texts already added are kept.
    /// </summary>
    public void LoadTexts(Object textPrefab, String path)
    {
        if (path.Equals(String.Empty))
            return;

        SrtParserState state = SrtParserState.Idle;
        int number = 0;
        string csTime = string.Empty;
        string csText = string.Empty;

        TextAsset textAsset = Resources.Load("MovieTexts/" + path) as TextAsset;

        if (textAsset == null)
        {
            Debug.LogError("Missing text file <" + path + ">");
            return;
        }

        // The extra "\n" gives a final blank line, so the last block reaches the Add state.
        string[] lines = (textAsset.text + "\n").Split(new[] { "\n" }, StringSplitOptions.None);
        bool again = false;
        foreach (string rawLine in lines)
        {
            string line = rawLine.Trim();
            // When again is set, the same line is handled again in the new state. That is how Idle
            // passes its first non-blank line to Number, and how Text passes a blank line to Add.
            do
            {
                again = false;
                switch (state)
                {
                    case SrtParserState.Idle:
                        if (!line.Equals(String.Empty))
                        {
                            again = true;
                            state = SrtParserState.Number;
                        }

                        break;

                    case SrtParserState.Number:
                        if (!Int32.TryParse(line, out number))
                        {
                            return;
                        }

                        state = SrtParserState.Timing;
                        break;

                    case SrtParserState.Timing:
                        if (line.Equals(String.Empty))
                        {
                            return;
                        }

                        csTime = line;
                        csText = String.Empty;
                        state = SrtParserState.Text;
                        break;

                    case SrtParserState.Text:

                        if (!line.Equals(String.Empty))
                        {
                            // Text lines are joined with spaces. The leading space is removed by
                            // Trim before localizing.
                            csText = csText + " " + line;
                        }
                        else
                        {
                            again = true;
                            state = SrtParserState.Add;
                        }

                        break;

                    case SrtParserState.Add:

                        // A timing line such as "00:01:02,500 --> 00:01:04,000" splits into
                        // "00:01:02", "500", "-->", "00:01:04" and "000". Index 2, the arrow, is
                        // skipped.
                        String[] ts = csTime.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        DateTime startTime = DateTime.Parse(ts[0]);
                        float startAddon = int.Parse(ts[1]);
                        DateTime endTime = DateTime.Parse(ts[3]);
                        float endAddon = int.Parse(ts[4]);
                        
                        // Hours are not used. "00:01:02" with 500 gives 60 + 2 + 0.5 = 62.5
                        // seconds.
                        float start = startTime.Minute * 60 + startTime.Second + (startAddon / 1000f);
                        float end = endTime.Minute * 60 + endTime.Second + (endAddon / 1000f);
                        
                        AddText(textPrefab, Localization.Localize(csText.Trim(), "movies"), start, end);
                        again = true;
                        state = SrtParserState.Idle;
                        break;
                }
            } while (again);
        }
    }
    
#region MonoBehaviour Methods
	
	void Awake() 
	{
        ui = ((GameObject)GameObject.Instantiate(Resources.Load("UI/MovieInterface"))).GetComponent<MovieInterface>();
        Vector3 pos = ui.gameObject.transform.position;
        // The interface is placed 100 units below AnimationObject on z, and Update places
        // interfaceCamera 100 below the interface.
        pos.z = AnimationObject.transform.position.z - 100f;
        ui.gameObject.name = "MovieInterface";
        ui.gameObject.transform.position = pos;

        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        Instance = this;

        _animations = AnimationObject.GetComponentsInChildren<Animation>();

        SubtitlePrefab = Resources.Load("MovieTexts/MovieSubtitle");
        TitlePrefab = Resources.Load("MovieTexts/MovieTitle");
        
        // Texts are loaded after _animations is filled, because AddText writes into
        // AnimationObject's animation clip.
        if (TitlesPath != null && TitlePrefab != null)
            LoadTexts(TitlePrefab, TitlesPath);

        if (SubtitlesPath != null && SubtitlePrefab != null)
            LoadTexts(SubtitlePrefab, SubtitlesPath);

        if(DrawStars)
        {
        // Draws only the Stars layer, one depth below the main camera, and clears to
        // backgroundColor. Awake and Update set its position to the main camera's position times
        // 1e-10, so moving the main camera barely moves it.
        starsCamera = new GameObject("StarsCamera").AddComponent<Camera>();
        starsCamera.CopyFrom(MainCameraCurrent);
        starsCamera.depth = MainCameraCurrent.depth - 1;
        starsCamera.clearFlags = CameraClearFlags.Color;
        starsCamera.backgroundColor = backgroundColor;
        starsCamera.cullingMask = 1 << LayerMask.NameToLayer("Stars");
        starsCamera.farClipPlane = 1e20f;
        starsCamera.nearClipPlane = 1;
		
        starsCamera.transform.position = MainCameraCurrent.transform.position * 1e-10f;

        pointsManager = new PointsManager();
        pointsManager.LoadStars();
        pointsManager.ApplyMaterials(false);
        GLPointRenderer rend = starsCamera.gameObject.AddComponent<GLPointRenderer>();
        rend.ListPointsData.AddRange(pointsManager.AllPoints1);
        }

        float aspect = MainCameraCurrent.aspect;
        if (aspect < 1f)
            aspect = 1f / aspect;
        
        MainCameraCurrent.fieldOfView = BaseCameraHorizintalFov / aspect;

        // OnEnable, which runs after Awake, subscribes to this component, so it must exist by
        // then. hudCamera must already carry its own CameraSizeChanged.
        CameraSizeChanged mainCameraSizeChanged = MainCameraBase.gameObject.GetComponent<CameraSizeChanged> ();
		if( mainCameraSizeChanged==null)
		{
			mainCameraSizeChanged= MainCameraBase.gameObject.AddComponent<CameraSizeChanged>();
		}

        // OnScreenConnected and OnScreenDisconnected redirect every camera in this list. The stars
        // camera is added only when it was created.
        camerasForExternalScreen.Add(MainCameraBase);

        hudControl = hudCamera.GetComponent<Evrerel.Interface.Control>();

        if (starsCamera != null)
            camerasForExternalScreen.Add(this.starsCamera);

        Platform.CircleProgressIndicator.Show(false);
    }

    /// <summary>
    /// Stays false until Start finds the voice clip.
    /// </summary>
    public bool VoiceOverAvailable { get { return _voiceSource != null; } }

    /// <summary>
    /// Voice is turned on or off by setting the volume to 1 or 0, not by stopping the source, so it
    /// keeps its place in the track.
    /// </summary>
    public bool VoiceOverActive
    {
        get { return VoiceOverAvailable && _voiceSource.volume > 0; }
        set
        {
            if (VoiceOverAvailable)
                _voiceSource.volume = value ? 1 : 0;
        }
    }
    
    /// <summary>
    /// Shows or hides every loaded text, titles and subtitles alike.
    /// </summary>
    public bool SubtitlesActive
    {
        get { return subtitlesActive; }
        set
        {           
            subtitlesActive = value;
            foreach (var text in _texts)
                text.gameObject.SetActive(subtitlesActive);
        }
    }

    /// <summary>
    /// Chooses a landscape orientation, waits until one is set, and then allows autorotation only
    /// between the two landscape orientations.
    /// </summary>
    private IEnumerator FixOrientation()
    {
        if (Input.deviceOrientation == DeviceOrientation.LandscapeRight || Screen.orientation == ScreenOrientation.LandscapeRight)
            Screen.orientation = ScreenOrientation.LandscapeRight;
        else if (Input.deviceOrientation != DeviceOrientation.Unknown || Screen.orientation == ScreenOrientation.LandscapeLeft)
            Screen.orientation = ScreenOrientation.LandscapeLeft;

        while (Screen.orientation == ScreenOrientation.Unknown)
            yield return new WaitForEndOfFrame();

        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.orientation = ScreenOrientation.AutoRotation;
    }

    void Start()
    {
        StartCoroutine(FixOrientation());
 
		_voiceClip =  (AudioClip)Resources.Load(VoicePath, typeof(AudioClip));
        if (_voiceClip)
        {
            _voiceSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
            _voiceSource.clip = _voiceClip;
            _voiceSource.rolloffMode = AudioRolloffMode.Linear;
            _voiceSource.minDistance = 0;
            _voiceSource.maxDistance = 1e20f;
        }

        if (_voiceSource)
        {
            if (Localization.systemLanguage == "en")
                VoiceOverActive = true;
        }
        
        // These interface settings are applied after the voice source is created, so
        // VoiceOverActive can take effect.
        SubtitlesActive = ui.subtitlesOn;
        VoiceOverActive = ui.VoiceOverOn;
        
        // Starts from _progress, which is 0 at this point.
        Play();

        GameObject background = iTween.CameraFadeAdd((Texture2D)Resources.Load("InterfaceTextures/solarwalk" + lib.Utils.ScreenProportionsAndOrientation));
        if (background)
        {
            background.layer = 26;
            background.guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 1);
        }
        else
        {
            Debug.LogError("CameraFade is null");
        }
        // Fades the overlay to fully transparent over 0.8 s and then calls StartShow, which
        // removes it.
        iTween.CameraFadeTo(iTween.Hash("name", "FadeScreen", "amount", 0f, "time", 0.8f, "easetype", "easeInOutCubic", "oncomplete", "StartShow", "oncompletetarget", gameObject));
    }
    
    /// <summary>
    /// Sends each listed camera's output to the external texture. The resets make each camera take
    /// its aspect and matrices from its new target.
    /// </summary>
    void OnScreenConnected()
    {
        Debug.Log("FormMovie OnScreenConnected");
        foreach (Camera camera in camerasForExternalScreen)
        {
            camera.targetTexture = ExternalScreenManager.externalTexture;
            
            camera.ResetAspect();
            camera.ResetProjectionMatrix();
            camera.ResetWorldToCameraMatrix();
        }
    }

    void OnScreenDisconnected()
    {
        foreach (Camera camera in camerasForExternalScreen)
        {
            camera.targetTexture = null;
            
            camera.ResetAspect();
            camera.ResetProjectionMatrix();
            camera.ResetWorldToCameraMatrix();
        }
    }
    
    void OnResizeMain(int width, int height)
    {
        if (OnReshape != null)
            OnReshape(width, height);
    }

    void StartShow()
    {
        iTween.CameraFadeDestroy();
    }

    void OnEnable()
    {
        ExternalScreenManager.ExternalScreenChanged += HandleExternalScreenChanged;
        MainCameraBase.gameObject.GetComponent<CameraSizeChanged>().onSizeChanged += OnResizeMain;
        hudCamera.gameObject.GetComponent<CameraSizeChanged>().onSizeChanged += OnResizeMain;
        
        // The event fires only on changes, so a screen that is already connected is applied here.
        if (ExternalScreenManager.HasExternalTexture)
            OnScreenConnected();
    }

    void HandleExternalScreenChanged (bool hasExternalScreen)
    {
        if (hasExternalScreen)
            OnScreenConnected ();
        else
            OnScreenDisconnected ();
    }

    void OnDisable()
    {
        ExternalScreenManager.ExternalScreenChanged -= HandleExternalScreenChanged;
        // At teardown the cameras or their components may already be gone, so each one is checked
        // before unsubscribing.
        if(MainCameraBase != null && MainCameraBase.gameObject != null && MainCameraBase.gameObject.GetComponent<CameraSizeChanged>() != null)
            MainCameraBase.gameObject.GetComponent<CameraSizeChanged>().onSizeChanged -= OnResizeMain;
        
        if(hudCamera != null && hudCamera.gameObject != null && hudCamera.gameObject.GetComponent<CameraSizeChanged>() != null)
            hudCamera.gameObject.GetComponent<CameraSizeChanged>().onSizeChanged -= OnResizeMain;
    }

    void OnDestroy()
    {
        AnimationObject = null;
        Instance = null;
    }
    #endregion
    
    public bool isPlaying
    {
        get { return _animations[0].isPlaying; }
    }

    /// <summary>
    /// Starts every animation at _progress and moves the voice to the matching time. For example,
    /// 0.5 on a 120 s clip starts it at 60 s.
    /// </summary>
    public void Play()
    {
        foreach (Animation anim in _animations)
        {
            anim.Play();
            foreach (AnimationState item in anim)
                item.normalizedTime = _progress;
        }

        if (_voiceSource)
        {
            _voiceSource.time = _progress * _voiceClip.length;
            _voiceSource.Play();

            if (_voiceSource.volume == 1)
                Audio.Volume = QuietVolume;
        }
    }

    /// <summary>
    /// Animations are stopped, not paused. Play resumes from _progress, which Update copies from
    /// Progress every frame while playing.
    /// </summary>
    public void Pause()
    {
        foreach (Animation anim in _animations)
            anim.Stop();

        if (_voiceSource)
        {
            _voiceSource.Pause();
            Audio.Volume = NormalVolume;
        }
    }

    private float _progress;

    /// <summary>
    /// The getter reports the active state's normalizedTime while playing and the stored value
    /// otherwise. The setter seeks: it plays each animation, sets its time, samples the pose at
    /// that point and stops it again, and it pauses the voice.
    /// </summary>
    public float Progress
    {
        get
        {
            if (ActiveAnimation != null && ActiveAnimation.isPlaying)
            {
                return ActiveAnimation[ActiveState].normalizedTime;
            }
            else
            { 
                return _progress;
            }
        }
        set
        {
            _progress = value;

            foreach (Animation anim in _animations)
            {
                anim.Play();
                foreach (AnimationState item in anim)
                    item.normalizedTime = value;

                anim.Sample();
                anim.Stop();
            }

            if (_voiceSource)
                _voiceSource.Pause();
        }
    }

    /// <summary>
    /// Progress converted to seconds using the active clip length.
    /// </summary>
    public double time
    {
        get { return Progress * ActiveAnimation[ActiveState].length; }
    }

    /// <summary>
    /// The sleep timeout is restored even when there is no movie. Otherwise the overlay fades to
    /// opaque over 1 s, and CloseFormImpl then loads the next level.
    /// </summary>
    public void CloseForm()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        if (AnimationObject == null)
            return;

        GameObject background = iTween.CameraFadeAdd((Texture2D)Resources.Load("InterfaceTextures/solarwalk" + lib.Utils.ScreenProportionsAndOrientation));
        if (background)
        {
            background.layer = LayerMask.NameToLayer("Interface");
        }
        else
        {
            Debug.LogError("CameraFade is null");
        }
        iTween.CameraFadeTo(iTween.Hash("name", "FadeScreen", "amount", 1f, "time", 1f, "easetype", "easeInOutCubic", "oncomplete", "CloseFormImpl", "oncompletetarget", gameObject));
    }

    void CloseFormImpl()
    {
        Audio.Volume = NormalVolume;
        Application.LoadLevel("Solar Walk");
    }

    void Update()
    {
        Evrerel.Interface.MouseManager.Update();
        Evrerel.Interface.HardwareInputManager.Update ();

        FullScreen.CheckFullScreen();
        
        hudControl.Layout(null);
        AnimationObject.GetComponent<Evrerel.Interface.Control>().Layout(null);

        // With half the screen height as orthographic size, one world unit equals one pixel. For
        // example, height 768 gives 384.
        hudCamera.orthographicSize = Screen.height / 2;
        hudCamera.transform.position = new Vector3(0, 0, 0);
        interfaceCamera.orthographicSize = Screen.height / 2;
        interfaceCamera.transform.position = new Vector3(0, 0, ui.transform.localPosition.z - 100);

        Platform.WindowInfo.UpdateMainWindow();
        if (AnimationObject == null)
            return;
        if (ActiveAnimation == null)
        {
            Debug.Log("FormMovie ActiveAnimation = null");
            return;
        }
        // Near the end of the clip, playback rewinds to 0 and pauses instead of running past the
        // end.
        if (ActiveAnimation.isPlaying && Progress >= 0.999f)
        {
            Progress = 0;
            Pause();
        }
        
        additionalAnimator.Position = Progress;
        
        if (starsCamera != null)
        {
            starsCamera.transform.position = MainCameraCurrent.transform.position * 1e-10f;
            starsCamera.transform.rotation = MainCameraCurrent.transform.rotation;
        }
        // Keeps the last position so Play after Pause resumes from the same place.
        _progress = Progress;
    }
}
