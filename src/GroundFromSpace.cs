/*
 * Sends atmospheric scattering parameters to the ground material every frame. Start finds the
 * camera and the light by scene object name when they are not assigned. Update derives the radii
 * from the object's world x scale and the scattering products from the public constants. It also
 * computes the squared camera distance and the light direction in the object's local space, then
 * writes all of these into the renderer's shared material.
 */
using UnityEngine;

public class GroundFromSpace : MonoBehaviour
{
    public Transform mainCamera;
    public Transform mainLight;

    private float scale;
    private float scaleOverScaleDepth;
    private float outerRadius;
    private float innerRadius;
    private float cameraHeight;
    private float cameraHeight2;
    private float outerRadius2;
    private float innerRadius2;

    private float KrESun;
    private float KmESun;
    private float Kr4PI;
    private float Km4PI;

    private float g2;

    public Color waveLength = new Color(0.650f, 0.570f, 0.475f);
    public float ESun = 12.0f;			// Sun intensity
    public float Kr = 0.0025f;			// Rayleigh scattering constant
    public float Km = 0.0015f;			// Mie scattering constant
    public float scaleDepth = 0.25f;	// The scale depth (i.e. the altitude at which the atmosphere's average density is found)
    public float samples = 2f;
    public float g = -0.95f;			// Mie phase asymmetry factor
    public float heightCoef = 1.03f;

    void Start()
    {
        if (mainCamera == null)
        {
            // GameObject.Find returns null when no object has that name, and the chained call
            // would then throw.
            mainCamera = GameObject.Find("CameraManager").GetComponent<CameraManager>().MainCamera.transform;
        }
        if (mainLight == null)
        {
            mainLight = GameObject.Find("SunLight").transform;
        }
    }

    void Update()
    {
        // Example: with a lossyScale.x of 100 and a heightCoef of 1.03, the outer radius is 103,
        // the inner radius 100, scale is 1/3 and scaleOverScaleDepth is about 1.33. A heightCoef
        // of 1 makes the difference zero and scale infinite.
        outerRadius = heightCoef * transform.lossyScale.x;
        innerRadius = transform.lossyScale.x;
        outerRadius2 = outerRadius * outerRadius;

        scale = 1f / (outerRadius - innerRadius);
        scaleOverScaleDepth = scale / scaleDepth;

        KrESun = Kr * ESun;
        KmESun = Km * ESun;
        Kr4PI = Kr * 4f * Mathf.PI;
        Km4PI = Km * 4f * Mathf.PI;

        // The squared distance from the planet centre is sent as is, so no square root is taken.
        cameraHeight2 = (mainCamera.position - transform.position).sqrMagnitude;

        // The light direction is normalized in world space before being turned into local space,
        // so the shader receives it relative to the object's rotation, with w set to 0.
        Vector3 v3Direction = transform.InverseTransformDirection((mainLight.position - transform.position).normalized);
        // Writing to sharedMaterial changes every renderer that uses this material, not only this
        // one.
        renderer.sharedMaterial.SetVector("_Light", new Vector4(v3Direction.x, v3Direction.y, v3Direction.z, 0f));
        // Each channel is 1 / wavelength^4. For example, 0.650 gives about 5.60, so shorter
        // wavelengths get larger values.
        renderer.sharedMaterial.SetColor("_InvWaveLength", new Color(InversePow(waveLength[0], 4), InversePow(waveLength[1], 4), InversePow(waveLength[2], 4), 0.5f));

        renderer.sharedMaterial.SetFloat("_CameraHeight2", cameraHeight2);
        renderer.sharedMaterial.SetFloat("_OuterRadius", outerRadius);
        renderer.sharedMaterial.SetFloat("_OuterRadius2", outerRadius2);
        renderer.sharedMaterial.SetFloat("_InnerRadius", innerRadius);
        renderer.sharedMaterial.SetFloat("_KrESun", KrESun);
        renderer.sharedMaterial.SetFloat("_KmESun", KmESun);
        renderer.sharedMaterial.SetFloat("_Kr4PI", Kr4PI);
        renderer.sharedMaterial.SetFloat("_Km4PI", Km4PI);
        renderer.sharedMaterial.SetFloat("_Scale", scale);
        renderer.sharedMaterial.SetFloat("_ScaleDepth", scaleDepth);
        renderer.sharedMaterial.SetFloat("_ScaleOverScaleDepth", scaleOverScaleDepth);
    }

    float InversePow(float f, int p)
    {
        return 1f / Mathf.Pow(f, p);
    }
}
