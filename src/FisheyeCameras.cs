using System;
using UnityEngine;

/// <summary>
/// One set of the four fisheye side cameras; depth orders the sets.
/// </summary>
[Serializable]
public class FisheyeCameras
{
    public Camera leftCamera;
    public Camera rightCamera;
    public Camera topCamera;
    public Camera bottomCamera;
    public int depth;

    // A set left empty is skipped, as FisheyeCamera.AddCameras skips it.
    public void RenderWithShader(Shader shader, string replacementTag)
    {
        if (leftCamera == null)
            return;
        leftCamera.RenderWithShader(shader, replacementTag);
        rightCamera.RenderWithShader(shader, replacementTag);
        topCamera.RenderWithShader(shader, replacementTag);
        bottomCamera.RenderWithShader(shader, replacementTag);
    }
}
