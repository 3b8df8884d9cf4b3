/*
 * Scrolls two detail texture layers on the renderer's material each frame. The material is the
 * second shared material when there are several, otherwise the shared material, otherwise the
 * instance material. Whenever that choice changes, any empty _DetailTex1 or _DetailTex2 slot is
 * filled from the textures loaded in Start.
 */
using UnityEngine;

public class DetailRotate : MonoBehaviour
{
    public Material detailMaterial;
    private Texture[] _detailTextures;

    public float speed1 = 180.0f;
    public float speed2 = -180.0f;

    void Start()
    {
        if (_detailTextures == null)
            _detailTextures = lib.Utils.LoadTextures("PlanetTextures/Detail/sun");
    }

    void Update()
    {
        Material mat = null;
        if (renderer.sharedMaterials != null && renderer.sharedMaterials.Length > 1)
            mat = renderer.sharedMaterials[1];
        else if (renderer.sharedMaterial)
            mat = renderer.sharedMaterial;
        else
            mat = renderer.material;
        // Defaults are applied only when the chosen material changes, and only to empty slots, so
        // textures already set on the material are kept.
        if (detailMaterial != mat)
        {
            detailMaterial = mat;
            if (detailMaterial != null)
            {
                if (detailMaterial.GetTexture("_DetailTex1") == null)
                    detailMaterial.SetTexture("_DetailTex1", _detailTextures[0]);
                if (detailMaterial.GetTexture("_DetailTex2") == null)
                    detailMaterial.SetTexture("_DetailTex2", _detailTextures[1]);
            }
        }
        if (detailMaterial == null)
            return;
        // At speed1 = 180 the first layer moves one texture width every 180 seconds. speed2 = -180
        // moves the second layer the other way, starting half a width apart.
        detailMaterial.SetTextureOffset("_DetailTex1", new Vector2(Time.time / speed1, 0));
        detailMaterial.SetTextureOffset("_DetailTex2", new Vector2(0.5f + Time.time / speed2, 0));
    }
}
