/*
 * Renders scene views into four shared square textures, one per side, and maps points onto a
 * fisheye image. Awake creates the left, right, top and bottom RenderTextures and gives each side
 * object a new unlit material that shows its texture. While dirtyCamerasSet is true, Update points
 * the cameras of every set in listOfCamerasSet at those same four textures and then sorts the
 * array by depth. WorldToViewportPoint moves a world point into mainCamera's local space and
 * projects it onto fisheye viewport coordinates.
 */
using UnityEngine;
using System.Collections;

public class FisheyeCamera : MonoBehaviour
{
    [HideInInspector]
    public RenderTexture leftTexture;
    [HideInInspector]
    public RenderTexture rightTexture;
    [HideInInspector]
    public RenderTexture topTexture;
    [HideInInspector]
    public RenderTexture bottomTexture;

    public GameObject mainCamera;
    public GameObject left;
    public GameObject right;
    public GameObject top;
    public GameObject bottom;

    /// <summary>
    /// Sorts sets by ascending depth, so lower depths come first in listOfCamerasSet.
    /// </summary>
    class DepthSorter : IComparer
    {
        public int Compare(System.Object x, System.Object y)
        {
            return ((FisheyeCameras)x).depth - ((FisheyeCameras)y).depth;
        }
    }

    public FisheyeCameras[] listOfCamerasSet;
    public int sidesTextureSize = 1024;
    public bool dirtyCamerasSet = true;

    void Awake()
    {
        // sidesTextureSize is read only here, so changing it after Awake does not resize the
        // textures. Each texture has a 24-bit depth buffer.
        leftTexture = new RenderTexture(sidesTextureSize, sidesTextureSize, 24, RenderTextureFormat.ARGB32);
        leftTexture.wrapMode = TextureWrapMode.Clamp;
        leftTexture.filterMode = FilterMode.Bilinear;
        leftTexture.anisoLevel = 0;

        rightTexture = new RenderTexture(sidesTextureSize, sidesTextureSize, 24, RenderTextureFormat.ARGB32);
        topTexture = new RenderTexture(sidesTextureSize, sidesTextureSize, 24, RenderTextureFormat.ARGB32);
        bottomTexture = new RenderTexture(sidesTextureSize, sidesTextureSize, 24, RenderTextureFormat.ARGB32);

        Shader shader = Shader.Find("Unlit/Texture");
        left.renderer.material = new Material(shader);
        right.renderer.material = new Material(shader);
        top.renderer.material = new Material(shader);
        bottom.renderer.material = new Material(shader);

        left.renderer.material.mainTexture = leftTexture;
        right.renderer.material.mainTexture = rightTexture;
        top.renderer.material.mainTexture = topTexture;
        bottom.renderer.material.mainTexture = bottomTexture;
    }

    void Update()
    {
        if (dirtyCamerasSet)
        {
            // The flag is cleared first, so the sets are rewired once and again only after
            // something sets it back to true.
            dirtyCamerasSet = false;
            foreach (FisheyeCameras c in listOfCamerasSet)
            {
                AddCameras(c);
            }
            System.Array.Sort(listOfCamerasSet, new DepthSorter());
        }
    }

    public void AddCameras(FisheyeCameras cameras)
    {
        // A set whose leftCamera is null is skipped, but it is still sorted below. The other three
        // cameras are used without a null check.
        if (cameras.leftCamera == null)
        {
            return;
        }

        cameras.rightCamera.enabled = false;
        cameras.topCamera.enabled = false;
        cameras.bottomCamera.enabled = false;
        cameras.leftCamera.enabled = false;

        cameras.rightCamera.targetTexture = rightTexture;
        cameras.topCamera.targetTexture = topTexture;
        cameras.bottomCamera.targetTexture = bottomTexture;
        cameras.leftCamera.targetTexture = leftTexture;

        // The viewport covers the whole texture, for example 0,0 to 1024,1024 at the default size.
        Rect r = new Rect(0, 0, sidesTextureSize, sidesTextureSize);
        cameras.rightCamera.pixelRect = r;
        cameras.topCamera.pixelRect = r;
        cameras.bottomCamera.pixelRect = r;
        cameras.leftCamera.pixelRect = r;

        cameras.rightCamera.enabled = true;
        cameras.topCamera.enabled = true;
        cameras.bottomCamera.enabled = true;
        cameras.leftCamera.enabled = true;
    }

    public void RenderWithShader(Shader shader, string replacementTag)
    {
        foreach (FisheyeCameras cams in listOfCamerasSet)
        {
            cams.RenderWithShader(shader, replacementTag);
        }
    }

    Vector3 CalcUV(Vector3 p)
    {
        // This is the polar angle from the +z axis, from 0 to pi, scaled to 0..1. A point on +z
        // maps to (0.5, 0.5), (1,0,0) maps to x 1.0, and (0,0,-1) maps to x 1.5. The input z is
        // passed through unchanged.
        float len = Mathf.Atan2(Mathf.Sqrt(p.x * p.x + p.y * p.y), p.z);
        len /= Mathf.PI;
        float phi = Mathf.Atan2(p.y, p.x);

        float x = len * Mathf.Cos(phi) + 0.5f;
        float y = len * Mathf.Sin(phi) + 0.5f;

        return new Vector3(x, y, p.z);
    }


    
    Vector3 ConvertFromCartesian3dToFishEyeProj(Vector3 p)
    {
        float len = Mathf.Atan2(Mathf.Sqrt(p.x * p.x + p.y * p.y), p.z);
        len /= Mathf.PI;
        float phi = Mathf.Atan2(p.y, p.x);

        // x is divided by this component's camera aspect, not mainCamera's. With an aspect of 2,
        // (1,0,0) maps to x 0.75 instead of 1.0.
        float x = len * Mathf.Cos(phi) / camera.aspect + 0.5f;
        float y = len * Mathf.Sin(phi) + 0.5f;

        return new Vector3(x, y, p.z);
    }

    public Vector3 WorldToViewportPoint(Vector3 V)
    {
        // In mainCamera's local space its forward axis is +z, so points straight ahead land at the
        // viewport centre.
        V = mainCamera.transform.InverseTransformPoint(V);
        V = ConvertFromCartesian3dToFishEyeProj(V);
        return V;
    }
}
