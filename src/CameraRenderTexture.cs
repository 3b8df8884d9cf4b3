/*
 * Shows a texture across the whole view of this component's orthographic camera by drawing it on a
 * Sprite2D that is created on first use and kept across scene loads. Setting activeTexture creates
 * the sprite if needed and stretches the full texture over the camera's pixel size. FillToScreen
 * and FillToScreenForStereo then crop the UVs so the image keeps its own aspect ratio. Both read
 * the sprite's texture, so activeTexture must be set before either is called. Awake sets the
 * camera's orthographic size to half its pixel height, so one world unit covers one screen pixel.
 */
using UnityEngine;

public class CameraRenderTexture : MonoBehaviour
{
    Sprite2D sprite;

    public Texture activeTexture
    {
        set
        {
            if (sprite == null)
            {
                sprite = new GameObject("Sprite").AddComponent<Sprite2D>();
                DontDestroyOnLoad(sprite.gameObject);
                sprite.material = new Material(Shader.Find("Unlit/Texture"));
                // Awake places the camera at z -10, so the sprite sits 210 units away from it
                // along z.
                sprite.gameObject.transform.position = new Vector3(0.0f, 0.0f, 200);
            }

            sprite.material.mainTexture = value;
            // The setter always shows the full texture, which undoes any crop made by an earlier
            // FillToScreen call.
            sprite.uv_width = 1.0f;
            sprite.uv_height = 1.0f;
            sprite.width = camera.pixelWidth;
            sprite.height = camera.pixelHeight;
            sprite.UpdateMesh();
        }
    }

    public void FillToScreen()
    {
        camera.ResetAspect();
        camera.orthographicSize = camera.pixelHeight / 2;

        float w = sprite.material.mainTexture.width;
        float h = sprite.material.mainTexture.height;
        float cameraAspect = camera.aspect;
        float imageAspect = w / h;

        if (imageAspect > cameraAspect)
        {
            sprite.uv_height = 1.0f;
            sprite.uv_top = 0;
            // The image is wider than the view, so equal strips are cut from the left and right.
            // For a 2000x1000 texture (aspect 2) and a camera aspect of 1.5, uv_left is (1 - 0.75)
            // / 2 = 0.125 and uv_width is 0.75.
            sprite.uv_left = (1.0f - Mathf.Clamp01(cameraAspect / imageAspect)) / 2;
            sprite.uv_width = 1.0f - 2 * sprite.uv_left;
        }
        else
        {
            sprite.uv_width = 1.0f;
            sprite.uv_left = 0;
            // The image is taller than or equal to the view, so equal strips are cut from the top
            // and bottom; equal aspects give uv_top 0 and the full texture.
            sprite.uv_top = (1.0f - Mathf.Clamp01(imageAspect / cameraAspect)) / 2;
            sprite.uv_height = 1.0f - 2 * sprite.uv_top;
        }

        sprite.width = camera.pixelWidth;
        sprite.height = camera.pixelHeight;
        sprite.UpdateMesh();
    }

    public void FillToScreenForStereo()
    {
        camera.ResetAspect();
        camera.orthographicSize = camera.pixelHeight / 2;

        float w = sprite.material.mainTexture.width;
        float h = sprite.material.mainTexture.height;
        float cameraAspect = camera.aspect;
        float imageAspect = w / h;

        if (imageAspect > cameraAspect)
        {
            sprite.uv_height = 1.0f;
            sprite.uv_top = 0;
            // Only the left half of the texture's U range, from 0 to 0.5, is used, as in a
            // side-by-side stereo frame. Unlike FillToScreen, the ratio is not clamped here.
            sprite.uv_left = (1.0f - cameraAspect / imageAspect) / 4;
            sprite.uv_width = 0.5f - 2 * sprite.uv_left;
        }
        else
        {
            sprite.uv_width = 0.5f;
            sprite.uv_left = 0;
            sprite.uv_top = (1.0f - imageAspect / cameraAspect) / 2;
            sprite.uv_height = 1.0f - 2 * sprite.uv_top;
        }

        sprite.width = camera.pixelWidth;
        sprite.height = camera.pixelHeight;
        sprite.UpdateMesh();
    }

    void Awake()
    {
        camera.transform.position = new Vector3(0.0f, 0.0f, -10);
        camera.orthographic = true;
        camera.orthographicSize = camera.pixelHeight / 2;
    }

    public void SetLayer(int layer)
    {
        sprite.gameObject.layer = layer;
        // The camera draws only that single layer. For example, layer 8 gives a mask of 256. The
        // sprite must already exist.
        camera.cullingMask = 1 << layer;
    }

    /// <summary>
    /// The sprite was marked DontDestroyOnLoad, so it must be destroyed here, with the material
    /// made for it, or it outlives this component.
    /// </summary>
    void OnDestroy()
    {
        if (sprite != null)
        {
            if (sprite.gameObject != null)
            {
                DestroyImmediate(sprite.material);
                DestroyImmediate(sprite.gameObject);
                sprite = null;
            }
        }
    }
}
