using UnityEngine;

/// <summary>
/// Sky-shell twin of GroundFromSpace: the same scattering uniforms, plus the Mie phase factors _G
/// and _G2, for the shared atmosphere material.
/// </summary>
public class AtmosphereFromSpace : GroundFromSpace
{
    void LateUpdate()
    {
        renderer.sharedMaterial.SetFloat("_G", g);
        renderer.sharedMaterial.SetFloat("_G2", g * g);
    }
}
