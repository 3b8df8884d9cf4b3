/*
 * Manages output to a second display through static shared state. The static constructor
 * subscribes to Unity's display-change event and to States events, then runs the handlers once.
 * Those handlers set screenStatus to Mirroring or External when more than one display exists,
 * depending on States.IsMirroring, and to Internal otherwise. External activates display 1 and
 * creates two persistent cameras that share one render texture sized to that display. Any other
 * status destroys the cameras and texture, and turns StereoTV display mode back to Plain.
 */
using UnityEngine;
using Evrerel.SolarWalk;

public static class ExternalScreenManager
{

    public static RenderTexture externalTexture;
    public static Camera externalCamera;
    public static Camera deviceCamera;
    /// <summary>
    /// 1×1 texture with a 24-bit depth buffer; its buffers are a throwaway target while the cameras
    /// are torn down.
    /// </summary>
    static RenderTexture dummy;

    /// <summary>
    /// Runs once, on first access to the class.
    /// </summary>
    static ExternalScreenManager()
    {
        dummy = new RenderTexture(1, 1, 24);
        Display.onDisplaysUpdated += HandleUnityDisplaysChanged;
        States.OnMirroringChanged += HandleMirroringChanged;
        States.OnScreenStatusChanged += HandleScreenStatusChanged;
        States.OnDisplayModeChanged += HandleDisplayModeChanged;

        // HandleScreenStatusChanged is not called here; camera setup happens only through the
        // OnScreenStatusChanged subscription.
        HandleUnityDisplaysChanged();
        HandleMirroringChanged();
        HandleDisplayModeChanged();
    }

    public static event System.Action<bool> DisplaysChanged;
    public static event System.Action<bool> ExternalScreenChanged;

    static void HandleScreenStatusChanged()
    {
        Debug.Log("HandleScreenStatusChanged screenStatus = " + States.screenStatus + ", displayMode = " + States.displayMode);

        // StereoTV is kept only while external output exists.
        if (States.screenStatus != ScreenStatus.External)
        {
            DisableExternalCameras();
            if (States.displayMode == States.DisplayMode.StereoTV)
                States.displayMode = States.DisplayMode.Plain;
        }
        else
        {
            // Indexes display 1, so this branch needs at least two displays.
            Display.displays[1].Activate();
            EnableExternalCameras();
        }
    }

    static void HandleMirroringChanged()
    {
        // HandleUnityDisplaysChanged repeats this same computation after notifying listeners.
        States.screenStatus = 
            HasMultipleDisplays ?
            States.IsMirroring ? ScreenStatus.Mirroring : ScreenStatus.External :
            ScreenStatus.Internal;
    }

    static void HandleUnityDisplaysChanged()
    {
        // Listeners are told whether more than one display exists before screenStatus is updated.
        DisplaysChanged.Raise(HasMultipleDisplays);
        States.screenStatus =
             HasMultipleDisplays ?
             States.IsMirroring ? ScreenStatus.Mirroring : ScreenStatus.External :
             ScreenStatus.Internal;
    }

    static void HandleDisplayModeChanged()
    {
        if (States.screenStatus != ScreenStatus.External && States.displayMode == States.DisplayMode.StereoTV)
            States.displayMode = States.DisplayMode.Plain;
    }

    public static bool HasExternalTexture
    {
        get { return externalTexture != null; }
    }

    public static bool HasMultipleDisplays
    {
        get { return Display.displays.Length > 1; }
    }

    static void EnableExternalCameras()
    {
        Debug.Log("Enable external cameras, external texture is " + (externalTexture != null ? "NOT NULL" : " NULL"));

        Display mainDisplay = Display.main;
        Display externalDisplay = Display.displays[1];

        // The texture is created once, at the external display's rendering size, and reused until
        // DisableExternalCameras destroys it.
        if (externalTexture == null)
            externalTexture = new RenderTexture(externalDisplay.renderingWidth, externalDisplay.renderingHeight,
                24, RenderTextureFormat.Default);

        // Texture and cameras persist across scene loads, so only DisableExternalCameras removes
        // them.
        Object.DontDestroyOnLoad(externalTexture);

        if (deviceCamera == null)
        {
            deviceCamera = new GameObject("DeviceCamera", typeof(Camera)).GetComponent<Camera>();
            Object.DontDestroyOnLoad(deviceCamera);
            deviceCamera.gameObject.AddComponent<CameraRenderTexture>();
        }

        if (externalCamera == null)
        {
            externalCamera = new GameObject("ExternalCamera", typeof(Camera)).GetComponent<Camera>();
            Object.DontDestroyOnLoad(externalCamera);
            externalCamera.gameObject.AddComponent<CameraRenderTexture>();
        }

        if (externalCamera != null)
        {
            // The external camera renders onto display 1's buffers using layer 27. With depth 100
            // it draws after cameras of lower depth, and it clears to yellow first.
            externalCamera.SetTargetBuffers(externalDisplay.colorBuffer, externalDisplay.depthBuffer);
            CameraRenderTexture cameraRenderTexture = externalCamera.gameObject.GetComponent<CameraRenderTexture>();
            cameraRenderTexture.activeTexture = externalTexture;
            cameraRenderTexture.SetLayer(27);
            cameraRenderTexture.FillToScreen();
            externalCamera.clearFlags = CameraClearFlags.SolidColor;
            externalCamera.backgroundColor = Color.yellow;
            externalCamera.camera.depth = 100;
        }

        if (deviceCamera != null)
        {
            // The device camera targets the main display and reads the same texture. Because its
            // clear flags are Nothing, it draws over whatever lower-depth cameras have already
            // rendered.
            deviceCamera.SetTargetBuffers(mainDisplay.colorBuffer, mainDisplay.depthBuffer);
            CameraRenderTexture cameraRenderTexture = deviceCamera.gameObject.GetComponent<CameraRenderTexture>();
            cameraRenderTexture.activeTexture = externalTexture;
            cameraRenderTexture.SetLayer(28);
            cameraRenderTexture.FillToScreen();
            deviceCamera.clearFlags = CameraClearFlags.Nothing;
            deviceCamera.camera.depth = 19;
        }

        ExternalScreenChanged.Raise(true);
    }

    static void DisableExternalCameras()
    {
        Debug.Log("Disable external cameras, external texture is " + (externalTexture != null ? "NOT NULL" : " NULL"));

        if (externalCamera != null)       
        {
            // Both cameras are pointed at the dummy buffers before being destroyed, so neither
            // keeps the display buffers as a target.
            externalCamera.SetTargetBuffers(dummy.colorBuffer, dummy.depthBuffer);
            externalCamera.camera.depth = 100;
        }
        if (deviceCamera != null)
        {
            deviceCamera.SetTargetBuffers(dummy.colorBuffer, dummy.depthBuffer);
            deviceCamera.camera.depth = 19;
        }
        if (deviceCamera != null && deviceCamera.gameObject != null)
        {
            // The objects are removed at once and the fields nulled, so the next
            // EnableExternalCameras builds new ones.
            GameObject.DestroyImmediate(deviceCamera.gameObject);
            deviceCamera = null;
        }
        if (externalCamera != null && externalCamera.gameObject != null)
        {
            GameObject.DestroyImmediate(externalCamera.gameObject);
            externalCamera = null;
        }
        if (externalTexture != null)
        {
            GameObject.DestroyImmediate(externalTexture);
            externalTexture = null;
        }

        ExternalScreenChanged.Raise(false);
    }

    public static Vector2 ConvertPosition(Vector2 v)
    {
        // Dereferences externalTexture and deviceCamera, so this works only while the external
        // cameras exist; ConvertPositionForStereo has the same requirement.
        float width = externalTexture.width;
        float height = externalTexture.height;

        float externalAspect = width / height;

        float xMarginConvert = 0;
        float yMarginConvert = 0;
        float convertCoeff;

        // Example: a 1920×1080 texture and a 1024×768 device give xMarginConvert ≈ 170.7 and
        // convertCoeff = 1.40625, so device (0,0) maps to (240,0). The texture's height fills the
        // device and its width is centred.
        if (externalAspect > deviceCamera.aspect)
        {
            xMarginConvert = (width * deviceCamera.pixelHeight / height - deviceCamera.pixelWidth) / 2f;
            convertCoeff = height / deviceCamera.pixelHeight;
        }
        else
        {
            yMarginConvert = (height * deviceCamera.pixelWidth / width - deviceCamera.pixelHeight) / 2f;
            convertCoeff = width / deviceCamera.pixelWidth;
        }

        Vector2 result = new Vector2((v.x + xMarginConvert) * convertCoeff, (v.y + yMarginConvert) * convertCoeff);

        return result;
    }

    public static Vector2 ConvertPositionForStereo(Vector2 v)
    {
        float width = externalTexture.width;
        float height = externalTexture.height;

        float externalAspect = width / height;

        // The device position is normalised to 0–1 before an offset is added and the result is
        // scaled to texture pixels.
        Vector2 clickInSmallTextureRect = new Vector2(v.x / deviceCamera.pixelWidth, v.y / deviceCamera.pixelHeight);

        float y = 0;
        float x = 0;

        // With the same sizes, x = (0.5 − 0.75)/4 = −0.0625, so device (512,384) maps to
        // (840,540).
        if (externalAspect > deviceCamera.aspect)
        {
            x = (0.5f - deviceCamera.aspect / externalAspect) / 4.0f;
        }
        else
        {
            y = (0.5f - externalAspect / deviceCamera.aspect) / 4.0f;
        }

        Vector2 result = new Vector2((clickInSmallTextureRect.x + x) * width, (clickInSmallTextureRect.y + y) * height);

        return result;
    }
}
