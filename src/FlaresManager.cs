/*
 * Draws a set of lens-flare sprites on the Hud layer for the solar system's sun. Awake builds the
 * sprites once, and each sprite's screen position is a blend factor kept at the same index in a
 * parallel list. Start finds the SolarSystem and CameraManager in the scene. Each Update tests
 * whether the sun is on screen and not blocked, eases a shared luminance toward that result, turns
 * the sprites on or off, tints the shared material, and places every sprite on the line from the
 * sun's screen point to the screen centre.
 */
using Evrerel.Interface;
using UnityEngine;
using Evrerel.Lib;
using System.Collections.Generic;


public class FlaresManager : MonoBehaviour
{
    public Material flareMaterial;
    /// <summary>
    /// Kept index-aligned with positions: CreateFlare appends to both lists, and Update reads
    /// positions[i] for flares[i].
    /// </summary>
    public List<Transform> flares = new List<Transform>();
    public List<float> positions = new List<float>();
    public Camera projCamera;

    private float flaresLastLuminance;
    private CameraManager CameraManager { get; set; }


    /// <summary>
    /// Sprite size is xy_width times a factor picked by exact Screen.width: 2048 gives 16, 1024
    /// gives 8, 960 gives 9.6, and any other width gives 4.8. For example, xy_width 50 at width
    /// 1024 becomes 400.
    /// </summary>
    void CreateFlare(int uv_left, int uv_top, int uv_width, int uv_height, float xy_width, Color color, float position)
    {
        GameObject flare = new GameObject("flare");
        flare.layer = LayerMask.NameToLayer("Hud");
        flare.transform.parent = transform;
        ConstSprite sprite = flare.AddComponent<ConstSprite>();
        // Every sprite gets this same material, so the colour Update writes to flareMaterial
        // reaches all of them.
        sprite.material = flareMaterial;
        sprite.uv_left = uv_left;
        sprite.uv_top = uv_top;
        sprite.uv_width = uv_width;
        sprite.uv_height = uv_height;
        if (Screen.width == 2048)
        {
            sprite.xy_width = 16 * xy_width;
        }
        else if (Screen.width == 1024)
        {
            sprite.xy_width = 8 * xy_width;
        }
        else if (Screen.width == 960)
        {
            sprite.xy_width = 9.6f * xy_width;
        }
        else
        {
            sprite.xy_width = 4.8f * xy_width;
        }
        sprite.UpdateMesh();
        sprite.SetColors(color);
        positions.Add(position);
        flares.Add(flare.transform);
    }

    public void Create50mmFlares()
    {
        CreateFlare(128, 448, 64, 64, 50f, Color.white, 0f);
        CreateFlare(0, 0, 256, 256, 50f, new Color(0.09411765f, 0.09411765f, 0.09411765f, 1.0f), 0f);
        CreateFlare(128, 320, 64, 64, 20f, new Color(0.03137255f, 0.019607844f, 0.019607844f, 1f), 0f);
        CreateFlare(128, 320, 64, 64, 36.39f, new Color(0.03137255f, 0.019607844f, 0.019607844f, 1f), -0.27f);
        CreateFlare(128, 320, 64, 64, 28.69f, new Color(0.03137255f, 0.019607844f, 0.019607844f, 1f), -0.7499999f);
        CreateFlare(128, 256, 64, 64, 10.25f, new Color(0.44705883f, 0.0f, 0.007843138f, 1f), 0f);
        CreateFlare(128, 320, 64, 64, 4.014f, new Color(0.011764706f, 0.023529412f, 0.039215688f, 1f), 0.4359998f);
        CreateFlare(128, 320, 64, 64, 2.59f, new Color(0.03529412f, 0.023529412f, 0.078431375f, 1f), 0.3359999f);
        CreateFlare(128, 320, 64, 64, 7.470001f, new Color(0.015686275f, 0.023529412f, 0.039215688f, 1f), 0.3909999f);
        CreateFlare(128, 384, 64, 64, 7.470001f, new Color(0.015686275f, 0.023529412f, 0.039215688f, 1f), 1.5f);
        CreateFlare(128, 320, 64, 64, 4.449994f, new Color(0.07058824f, 0.043137256f, 0.0f, 1f), 1.453f);
        CreateFlare(192, 256, 64, 64, 1.5f, new Color(0.27058825f, 0.81960785f, 0.57254905f, 1f), 1.282002f);
        CreateFlare(192, 320, 64, 64, 2.769993f, new Color(0.15686275f, 0.078431375f, 0.27058825f, 1f), 1.742002f);
        CreateFlare(128, 320, 64, 64, 2.769993f, new Color(0.02745098f, 0.09411765f, 0.05882353f, 1f), 1.723f);
        CreateFlare(128, 320, 64, 64, 2.129994f, new Color(0.050980393f, 0.03137255f, 0.0f, 1f), 1.523f);
        CreateFlare(192, 384, 64, 64, 4.589999f, new Color(0.1882353f, 0.14901961f, 0.05882353f, 1f), -0.239f);
        CreateFlare(0, 384, 128, 128, 25.97f, new Color(0.16470589f, 0.16470589f, 0.16470589f, 1f), 2.461f);
        CreateFlare(0, 256, 128, 128, 17.21f, new Color(0.16470589f, 0.16470589f, 0.16470589f, 1f), 2.131f);
        CreateFlare(128, 320, 64, 64, 2.659996f, new Color(0.050980393f, 0.023529412f, 0.0f, 1f), 0.82f);
    }

    /// <summary>
    /// Sets the layer of each flare created so far; flares created later keep the Hud layer.
    /// </summary>
    public void ApplyCullingMask(int layer)
    {
        foreach (Transform trans in flares)
        {
            trans.gameObject.layer = layer;
        }
    }


    void Awake()
    {
        // With no material, no flares are created and the lists stay empty.
        if (flareMaterial != null)
        {
            Create50mmFlares();
        }
    }

    SolarSystem solarSystem;

	void Start()
	{
	    solarSystem = GameObject.Find ("/SolarAnimator/SolarSystem").GetComponent<SolarSystem> ();
        CameraManager = GameObject.Find("/CameraManager").GetComponent<CameraManager>();
	}

    void Update()
    {
        // Nothing is updated until the scene has a sun.
        if (solarSystem == null || solarSystem.sun == null)
            return;

        float width = CameraManager.HudCameraPixelWidth;
        float height = CameraManager.HudCameraPixelHeight;

        Planet planet = solarSystem.sun;

        float luminance = 0;
        Vector3 pointVector = planet.LastPosition;
        Vector3 direction = pointVector - projCamera.transform.position;
        float distance = direction.magnitude;
        // border is half the screen height scaled by the sun's PlanetScreenSize. The on-screen
        // test lets the sun stand out past each edge by this much, and it fails when border
        // reaches 40.
        float border = height / 2 * planet.PlanetScreenSize;
        Vector3 edge = projCamera.WorldToViewportPoint(pointVector);  
        edge.x *= width;
        edge.y *= height;

        // edge.z > 0 requires the sun to be in front of the camera.
        if (edge.x > -border && edge.x < width + border && edge.y > -border && edge.y < height + border && edge.z > 0 && border < 40)
        {
            // SunIntersection's result is reduced to 0 or 1, so the target luminance is either
            // full or none.
            luminance = planet.SunIntersection(direction, projCamera.transform.position, distance, planet.Radius, ref pointVector);
            if (luminance <= 0)
            {
                luminance = 0;
            }
            else
            {
                luminance = 1;
            }
        }

        if (distance > 1178000)
            luminance = 0.0f;

        // The step passed is 2 * Time.deltaTime, so the change in flaresLastLuminance depends on
        // frame time.
        if (flaresLastLuminance != luminance)
        {
            MathEx.go_to(ref flaresLastLuminance, luminance, 2 * Time.deltaTime);
        }
        bool flaresVisible = flaresLastLuminance >= float.Epsilon;

        // Only the first flare's state is checked, so SetActive runs on all flares only when
        // visibility changes.
        if (flares.Count > 0 && (flares[0].gameObject.activeSelf != flaresVisible))
        {
            foreach (Transform trans in flares)
                trans.gameObject.SetActive(flaresVisible);
        }

        Vector3 point = projCamera.WorldToViewportPoint(pointVector);  
        // Turns viewport coordinates into pixels measured from the screen centre. For example,
        // viewport x 0.75 at width 1024 gives 256.
        point.x = (point.x - 0.5f) * width;
        point.y = (point.y - 0.5f) * height;
        point.z = 10;

        flareMaterial.color = new Color(flaresLastLuminance, flaresLastLuminance, flaresLastLuminance);
        Vector3 center = new Vector3(0, 0, 10);
        for (int i = 0; i < flares.Count; i++)
        {
            float position = positions[i];
            // position 0 puts a flare on the sun's point and 1 puts it at the centre. For example,
            // 1.5 is half that distance past the centre, and -0.27 is behind the sun, away from
            // the centre.
            flares[i].position = center * position + (1 - position) * point;
        }
    }

    public void OnDestroy()
    {
        solarSystem = null;
    }
}
