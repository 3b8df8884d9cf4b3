/*
 * Holds the main, HUD and star SolarCamera wrappers with their GameObjects, plus static helpers
 * that place stereo side cameras, set custom projections and attach point renderers. The device
 * and external camera lists are protected and are not filled here. While ExternalScreenManager has
 * an external camera, both device-camera properties return a new one-element list holding its
 * device camera. UpdateExternalCameras and UpdateDeviceCameras retarget those cameras to a render
 * texture and clear any custom matrices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Evrerel.SolarWalk.States;

public class BaseCameraManager : MonoBehaviour
{
    protected List<Camera> _externalCameras, _deviceCameras;
    public List<Camera> DeviceCamerasForBlur
    {
        // With no external camera this returns the external list rather than the device list. With
        // one, every call allocates a new list.
        get { return ExternalScreenManager.externalCamera == null ? _externalCameras : new List<Camera> { ExternalScreenManager.deviceCamera }; }
    }
    public List<Camera> DeviceCameras
    {
        get { return ExternalScreenManager.externalCamera == null ? _deviceCameras : new List<Camera> { ExternalScreenManager.deviceCamera }; }
    }
    public DisplayMode cameraManagerDisplayMode;
    public SolarCamera Main { get; protected set; }
    public SolarCamera Hud { get; protected set; }
    public SolarCamera Stars { get; protected set; }
    public GameObject MainCamera;
    public GameObject HudCamera;
    public GameObject StarCamera;
    public float HudCameraPixelWidth
    {
        get
        {
            return HudCamera.camera.pixelWidth;
        }
    }
    public float HudCameraPixelHeight
    {
        get
        {
            return HudCamera.camera.pixelHeight;
        }
    }

    /// <summary>
    /// Writes to both stereo eyes, so Main must already be in stereo mode: SolarCamera only creates
    /// Left and Right when IsStereo turns on.
    /// </summary>
    public void SetMainCameraPoints(IEnumerable<GLPointsData> points)
    {
        SetPoints(Main.Left, points);
        SetPoints(Main.Right, points);
    }
    public void SetStarCameraPoints(IEnumerable<GLPointsData> points)
    {
        SetPoints(Stars.Left, points);
        SetPoints(Stars.Right, points);
    }
    public static void SetPoints(Camera camera, IEnumerable<GLPointsData> points)
    {
        // A new GLPointRenderer is added on each call, so calling twice leaves two renderers on
        // the camera, each drawing its own list.
        GLPointRenderer renderer = camera.gameObject.AddComponent<GLPointRenderer>();
        renderer.ListPointsData.AddRange(points);
    }

    public static void UpdateSideCamera(GameObject camera, GameObject baseCamera, float distanceBetweenCameras, Vector3 camerasFocalPosition, Vector3 UpVector, bool isLeftSide)
    {
        // Offsets along the base camera's local X axis, negative for left and positive for right,
        // then aims at the shared focal point so the two eyes converge on it.
        camera.transform.position = baseCamera.transform.position + baseCamera.transform.TransformDirection(isLeftSide ? -distanceBetweenCameras : distanceBetweenCameras, 0, 0);
        camera.transform.LookAt(camerasFocalPosition, UpVector);
    }
    public static void UpdateCameraView(Camera camera, Matrix4x4 matrixMain, float zNear, float zFar)
    {
        camera.projectionMatrix = matrixMain;
        camera.nearClipPlane = zNear;
        camera.farClipPlane = zFar;
    }
    protected static void SetSizeChangedForCamera(GameObject camera, Action<GameObject, int, int> onSizeChanged)
    {
        CameraSizeChanged sc = camera.GetComponent<CameraSizeChanged>();
        // The lambda captures camera, so the handler learns which GameObject changed size. Check
        // is called once right after subscribing.
        sc.onSizeChanged += (int width, int height) => { onSizeChanged(camera, width, height); };
        sc.Check();
    }
    public void UpdateExternalCameras(RenderTexture texture)
    {
        foreach (var cam in _externalCameras)
        {
            // The Reset calls drop any aspect, projection or view matrix set earlier, for example
            // by UpdateCameraView, so Unity derives them again from the new target and the
            // transform.
            cam.targetTexture = texture;
            cam.ResetAspect();
            cam.ResetProjectionMatrix();
            cam.ResetWorldToCameraMatrix();
        }
    }
    public void UpdateDeviceCameras(RenderTexture texture)
    {
        foreach (var cam in DeviceCameras)
        {
            cam.targetTexture = texture;
            cam.ResetAspect();
            cam.ResetProjectionMatrix();
            cam.ResetWorldToCameraMatrix();
        }
    }
}
