/*
 * Adds a glow and optional sun shafts after a camera renders. A hidden copy of the camera draws
 * the scene with a mask shader into a temporary texture; that mask is downsampled, ping-pong
 * blurred and blended onto the camera's target, and separately radially blurred from the sun's
 * viewport position and blended with a second pass. Cameras with CameraViewPortFix whose names end
 * in Left or Right are treated as halves of a split view, and a FisheyeCamera, when present, takes
 * the mask render and sun projection.
 */
using System;



using UnityEngine;
[AddComponentMenu("Image Effects IOS/Sun Surface Effect")]
public class SunSurfaceEffect : MonoBehaviour
{
    /// <summary>
    /// Divides the camera's pixel size for the mask texture; 2 on a 1024x768 camera gives 512x384.
    /// </summary>
    public float downsample = 1.0f;
    /// <summary>
    /// Clamped to 0..30 and written back each frame the blur runs.
    /// </summary>
    public int blurIterations = 3;
    public float blurSpread = 0.3f;
    /// <summary>
    /// Divisor on the mask size for the blur buffers; it must be nonzero, as the division is on
    /// integers.
    /// </summary>
    public int bloorQuality = 4;
    /// <summary>
    /// Its alpha is quartered for the downsample pass but used whole as the blur material color.
    /// </summary>
    public Color glowTint = new Color(1.0f, 0.678431392f, 0.32156864f, 0.3137255f);
    public Shader maskShader;
    public Shader screenBlendShader;
    private     Material m_ScreenBlendMaterial;
    public Shader blurShader;
    private Material m_BlurMaterial;
    public Shader downsampleShader;
    private Material m_DownsampleMaterial;
    public Transform sunTransform;
    public Shader sunShaftsShader;
    private Material m_SunShaftsMaterial;
    public int radialBlurIterations = 2;
    public Color sunColor = Color.white;
    public float sunShaftBlurRadius = 2.5f;
    public float sunShaftIntensity = 1.15f;
    public float maxRadius = 0.75f;
    public bool enableBlur = true;
    private GameObject shaderCamera;
    public bool enableShaft;
    public Texture2D tex;
    /// <summary>
    /// Each material getter builds its material from the matching shader on first use and again
    /// after OnDisable clears it.
    /// </summary>
    protected Material screenBlendMaterial
    {
        get
        {
            if (m_ScreenBlendMaterial == null)
                m_ScreenBlendMaterial = new Material(screenBlendShader);
            return m_ScreenBlendMaterial;
        }
    }
    protected Material blurMaterial
    {
        get
        {
            if (m_BlurMaterial == null)
                m_BlurMaterial = new Material(blurShader);
            return m_BlurMaterial;
        }
    }

    protected Material downsampleMaterial
    {
        get
        {
            if (m_DownsampleMaterial == null)
                m_DownsampleMaterial = new Material(downsampleShader);
            return m_DownsampleMaterial;
        }
    }
    protected Material sunShaftsMaterial
    {
        get
        {
            if (m_SunShaftsMaterial == null)
                m_SunShaftsMaterial = new Material(sunShaftsShader);
            return m_SunShaftsMaterial;
        }
    }

    /// <summary>
    /// Offset grows with the iteration, so each pass spreads its taps wider; e.g. at spread 0.3
    /// passes 0, 1 and 2 take 0.5, 0.8 and 1.1 texels.
    /// </summary>
    public void FourTapCone(RenderTexture source, RenderTexture dest, int iteration, Material bm)
    {
        float off = 0.5f + iteration * blurSpread;
        // Tells Unity that rendering into dest without a prior clear or discard is expected.
        dest.MarkRestoreExpected();
        Graphics.BlitMultiTap(source, dest, bm,
            new Vector2(off, off),
            new Vector2(-off, off),
            new Vector2(off, -off),
            new Vector2(-off, -off));
    }
    void DownSample4x(RenderTexture source, RenderTexture dest)
    {
        // Only the alpha is divided by four; the default tint's 0.31 alpha becomes about 0.078.
        downsampleMaterial.color = new Color(glowTint.r, glowTint.g, glowTint.b, glowTint.a / 4.0f);
        Graphics.Blit(source, dest, downsampleMaterial);
    }
    /// <summary>
    /// Destroys each lazily built material and the hidden camera, nulling the fields so the getters
    /// and OnPostRender rebuild them.
    /// </summary>
    void OnDisable()
    {
        if (m_ScreenBlendMaterial)
        {
            DestroyImmediate(m_ScreenBlendMaterial);
            m_ScreenBlendMaterial = null;
        }

        if (m_BlurMaterial)
        {
            DestroyImmediate(m_BlurMaterial);
            m_BlurMaterial = null;
        }

        if (m_DownsampleMaterial)
        {
            DestroyImmediate(m_DownsampleMaterial);
            m_DownsampleMaterial = null;
        }

        if (m_SunShaftsMaterial)
        {
            DestroyImmediate(m_SunShaftsMaterial);
            m_SunShaftsMaterial = null;
        }
        if (shaderCamera)
        {
            DestroyImmediate(shaderCamera);
            shaderCamera = null;
        }
    }

    void OnPostRender()
    {
        CameraViewPortFix cameraViewport = gameObject.GetComponent<CameraViewPortFix>();
        // A split half needs both the CameraViewPortFix component and a name ending in Left or
        // Right.
        bool leftSplitCamera = cameraViewport != null && gameObject.name.EndsWith("Left");
        bool rightSplitCamera = cameraViewport != null && gameObject.name.EndsWith("Right");
    
        RenderTexture tmpRT = RenderTexture.GetTemporary((int)(camera.pixelWidth / downsample), (int)(camera.pixelHeight / downsample), 16);

        if (shaderCamera == null)
        {
            shaderCamera = new GameObject("ShaderCamera", typeof(Camera));
            shaderCamera.camera.enabled = false;
        }

        Camera miniCam = shaderCamera.camera;
        miniCam.CopyFrom(camera);
        // Clears to transparent black so only what the mask render draws reaches tmpRT.
        miniCam.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        miniCam.clearFlags = CameraClearFlags.SolidColor;
        miniCam.targetTexture = tmpRT;
        miniCam.projectionMatrix = camera.projectionMatrix;
        // Split cameras first draw the scene with the Unlit/Black replacement into tmpRT using the
        // copied rect, then narrow the rect to their own half.
        if (leftSplitCamera || rightSplitCamera)
        {
            Shader depthShader = Shader.Find("Unlit/Black");
            miniCam.RenderWithShader(depthShader, "RenderType");
        }
        if (leftSplitCamera)
        {
            miniCam.rect = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
        }
        if (rightSplitCamera) {
            miniCam.rect = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
        }
        RenderTexture target = null;
        // A null target makes the later Blits write to the screen.
        if (gameObject.camera.targetTexture)
        {
            target = gameObject.camera.targetTexture;
        }
        FisheyeCamera fish = GetComponent<FisheyeCamera>();
        // With a fisheye component, it gets the mask shader call and the hidden camera then
        // renders normally; otherwise the hidden camera renders with the mask shader.
        if (fish != null)
        {
            fish.RenderWithShader(maskShader, "RenderType");
            miniCam.Render();
        }
        else
        {
            miniCam.RenderWithShader(maskShader, "RenderType");
        }

        // A 1024x768 tmpRT with bloorQuality 4 gives 256x192 blur buffers.
        int rtW = tmpRT.width / bloorQuality;
        int rtH = tmpRT.height / bloorQuality;
        RenderTexture buffer = RenderTexture.GetTemporary(rtW, rtH, 0, RenderTextureFormat.ARGB32);
        RenderTexture buffer2 = RenderTexture.GetTemporary(rtW, rtH, 0, RenderTextureFormat.ARGB32);
        if (enableBlur)
        {
            blurIterations = Mathf.Clamp(blurIterations, 0, 30);
            blurMaterial.color = glowTint;
            DownSample4x(tmpRT, buffer);
            // True means the next pass reads buffer into buffer2; after three passes it ends false
            // with the result in buffer2, and with zero passes the downsampled buffer is used.
            bool oddEven = true;
            for (int i = 0; i < blurIterations; i++)
            {
                if (oddEven)
                    FourTapCone(buffer, buffer2, i, blurMaterial);
                else
                    FourTapCone(buffer2, buffer, i, blurMaterial);
                oddEven = !oddEven;
            }
            if (target != null)
            {
                target.MarkRestoreExpected();
            }
            // Split cameras swap the rect to the opposite half and draw Unlit/Black there into the
            // result buffer before it is blended.
            if (leftSplitCamera)
            {
                miniCam.rect = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
            }
            if (rightSplitCamera)
            {
                miniCam.rect = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
            }
            if (leftSplitCamera || rightSplitCamera)
            {
                miniCam.targetTexture = oddEven ? buffer : buffer2;
                Shader depthShader = Shader.Find("Unlit/Black");
                miniCam.RenderWithShader(depthShader, "RenderType");
            }
            // Blends the last written buffer onto target with pass 1 of the screen blend material.
            if (oddEven)
                Graphics.Blit(buffer, target, screenBlendMaterial, 1);
            else
                Graphics.Blit(buffer2, target, screenBlendMaterial, 1);
        }
        if (enableShaft)
        {
            Vector3 v;
            if (fish)
            {
                v = fish.WorldToViewportPoint(sunTransform.position);
            }
            else {
                v = camera.WorldToViewportPoint(sunTransform.position);
            }
            // Viewport x is squeezed into the camera's half; x 0.6 becomes 0.3 on the left and 0.8
            // on the right.
            if (leftSplitCamera)
            {
                v.Scale(new Vector3(0.5f, 1f, 1f));
            }
            if (rightSplitCamera)
            {
                v.Scale(new Vector3(0.5f, 1f, 1f));
                v += new Vector3(0.5f, 0, 0);
            }

            // buff is 768, so the default radius 2.5 starts the first pass at about 0.0033.
            float buff = 16.0f * 3.0f * 16.0f;
            float radius = sunShaftBlurRadius * (1.0f / buff);
            sunShaftsMaterial.SetVector("_BlurRadius4", new Vector4(radius, radius, 0.0f, 0.0f));
            sunShaftsMaterial.SetVector("_SunPosition", new Vector4(v.x, v.y, v.z, maxRadius));
            // Each iteration blits its source into buffer and back into buffer2, starting from
            // tmpRT; for j 0 the second blit uses 6 and the next iteration's first blit 12 times
            // sunShaftBlurRadius over 768.
            for (int j = 0; j < radialBlurIterations; j++)
            {
                RenderTexture source = j == 0 ? tmpRT : buffer2;
                buffer.MarkRestoreExpected();
                Graphics.Blit(source, buffer, sunShaftsMaterial, 1);
                // each iteration takes 2 * 6 samples
                // we update _BlurRadius each time to cheaply get a very smooth look
                radius = sunShaftBlurRadius * ((j * 2.0f + 1.0f) * 6.0f) / buff;
                sunShaftsMaterial.SetVector("_BlurRadius4", new Vector4(radius, radius, 0.0f, 0.0f));
                buffer2.MarkRestoreExpected();
                Graphics.Blit(buffer, buffer2, sunShaftsMaterial, 1);
                radius = sunShaftBlurRadius * ((j * 2.0f + 2.0f) * 6.0f) / buff;
                sunShaftsMaterial.SetVector("_BlurRadius4", new Vector4(radius, radius, 0.0f, 0.0f));
            }
            // v.z is the distance in front of the camera, so a sun behind it adds no shaft color.
            if (v.z >= 0.0)
                screenBlendMaterial.SetVector("_SunColor", new Vector4(sunColor.r, sunColor.g, sunColor.b, sunColor.a) * sunShaftIntensity);
            else
                screenBlendMaterial.SetVector("_SunColor", Vector4.zero); // no backprojection !
            screenBlendMaterial.SetTexture("_ColorBuffer", buffer2);
            screenBlendMaterial.SetTexture("_DepthBuffer", tmpRT);
            if (target != null)
            {
                target.MarkRestoreExpected();
            }
            if (leftSplitCamera)
            {
                miniCam.rect = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
            }
            if (rightSplitCamera)
            {
                miniCam.rect = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
            }
            if (leftSplitCamera || rightSplitCamera)
            {
                miniCam.targetTexture = buffer2;
                Shader depthShader = Shader.Find("Unlit/Black");
                miniCam.RenderWithShader(depthShader, "RenderType");
            }
            // Pass 2 blends the shafts onto target after the glow blend.
            Graphics.Blit(buffer2, target, screenBlendMaterial, 2);
        }
        RenderTexture.ReleaseTemporary(tmpRT);
        RenderTexture.ReleaseTemporary(buffer);
        RenderTexture.ReleaseTemporary(buffer2);
        if (leftSplitCamera || rightSplitCamera)
        {
            // Restores the GL viewport to CameraViewPortFix's rect after the hidden camera's
            // half-rect renders.
            GL.Viewport(cameraViewport.rect);
        }
	}
}
