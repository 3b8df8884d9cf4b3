using UnityEngine;

/// <summary>
/// Sky-shell twin of GroundFromSpace: feeds the same scattering uniforms, plus the Mie phase
/// factors _G and _G2, to the shared atmosphere material every frame.
/// </summary>
public class AtmosphereFromSpace : MonoBehaviour
{
    public Transform mainCamera;
    public Transform mainLight;

    public Color waveLength = new Color(0.650f, 0.570f, 0.475f);
    public float ESun = 12.0f;			// Sun intensity
    public float Kr = 0.0025f;			// Rayleigh scattering constant
    public float Km = 0.0015f;			// Mie scattering constant
    public float scaleDepth = 0.25f;	// The scale depth (i.e. the altitude at which the atmosphere's average density is found)
    public float g = -0.95f;			// Mie phase asymmetry factor
    public float heightCoef = 1.03f;

    void Start()
    {
        if (mainCamera == null)
        {
            mainCamera = Camera.main.transform;
        }
        if (mainLight == null)
        {
            mainLight = GameObject.Find("SunLight").transform;
        }
    }

    void Update()
    {
        float innerRadius = transform.lossyScale.x;
        float outerRadius = heightCoef * innerRadius;
        float scale = 1f / (outerRadius - innerRadius);

        Material m = renderer.sharedMaterial;
        Vector3 v3Direction = transform.InverseTransformDirection((mainLight.position - transform.position).normalized);
        m.SetVector("_Light", new Vector4(v3Direction.x, v3Direction.y, v3Direction.z, 0f));
        m.SetColor("_InvWaveLength", new Color(1f / Mathf.Pow(waveLength[0], 4), 1f / Mathf.Pow(waveLength[1], 4), 1f / Mathf.Pow(waveLength[2], 4), 0.5f));
        m.SetFloat("_CameraHeight2", (mainCamera.position - transform.position).sqrMagnitude);
        m.SetFloat("_OuterRadius", outerRadius);
        m.SetFloat("_OuterRadius2", outerRadius * outerRadius);
        m.SetFloat("_InnerRadius", innerRadius);
        m.SetFloat("_KrESun", Kr * ESun);
        m.SetFloat("_KmESun", Km * ESun);
        m.SetFloat("_Kr4PI", Kr * 4f * Mathf.PI);
        m.SetFloat("_Km4PI", Km * 4f * Mathf.PI);
        m.SetFloat("_Scale", scale);
        m.SetFloat("_ScaleDepth", scaleDepth);
        m.SetFloat("_ScaleOverScaleDepth", scale / scaleDepth);
        m.SetFloat("_G", g);
        m.SetFloat("_G2", g * g);
    }
}
