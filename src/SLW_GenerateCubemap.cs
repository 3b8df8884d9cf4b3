/*
 * Renders the scene into a cubemap render texture and binds it as _Cube on each shared material of
 * this object's renderer. The render is taken from this object's position, or from
 * transformMirrorPoint's pose when one is set. A disabled camera and the texture are created on
 * first use. Start waits for two frame ends, then renders all six faces once.
 */
using UnityEngine;

public class SLW_GenerateCubemap : MonoBehaviour
{
    public bool oneFacePerFrame = false;

    private RenderTexture rtex = null;
    public int cubemapSize = 512;
    private Camera cam = null;
    public LayerMask cullingMask = 1;
    public Transform transformMirrorPoint;

    void UpdateCubemap(int faceMask)
    {
        if (!cam)
        {
            GameObject go = new GameObject("CubemapCamera", typeof(Camera));
            cam = go.camera;
            cam.farClipPlane = go.camera.farClipPlane;
            // Kept disabled so it renders only when RenderToCubemap is called.
            cam.enabled = false;
            cam.nearClipPlane = 0.1f;
            cam.farClipPlane = 10000f;
            cam.backgroundColor = Color.black;
            cam.cullingMask = cullingMask;
        }

        if (!rtex)
        {
            rtex = new RenderTexture(cubemapSize, cubemapSize, 24);
            rtex.isCubemap = true;
            // Materials are bound only when the texture is created, so materials added later stay
            // unbound.
            foreach (Material mat in renderer.sharedMaterials)
            {
                mat.SetTexture("_Cube", rtex);
            }
        }

        if (transformMirrorPoint == null)
        {
            // Without a mirror point, only the position is set and the camera's rotation is left
            // as it was.
            cam.transform.position = transform.position;
        }
        else
        {
            cam.gameObject.transform.rotation = transformMirrorPoint.rotation;
            cam.gameObject.transform.position = transformMirrorPoint.position;
        }

        cam.RenderToCubemap(rtex, faceMask);
    }

    void OnDisable()
    {
        // The camera is made again when the cubemap is next rendered.
        if (cam)
            DestroyImmediate(cam.gameObject);
    }

    void OnDestroy()
    {
        // The materials keep showing the cubemap while this object is only disabled.
        if (rtex)
            DestroyImmediate(rtex);
    }
    
    System.Collections.IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        UpdateCubemap(63);
    }
}
