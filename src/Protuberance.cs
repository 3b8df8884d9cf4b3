/*
 * Animates one pooled solar flare: Activate places it at a random direction 0.95 from its parent's
 * origin and picks a lifetime of 3 to 5 seconds, a size and a spin, then Update grows, fades and
 * turns it until its life runs out and Deactivate hands it back to its ProtoStorage. The two
 * materials are static, loaded by the first Start and shared by all instances, so Activate needs
 * some instance's Start to have run. spAnaglyph is shown only in anaglyph display mode, where the
 * two sprites use left and right shaders on layers 20 and 21.
 */
using Evrerel.SolarWalk;
using UnityEngine;

public class Protuberance : MonoBehaviour
{
    public float lifeTime;

    public float targetScale;

    public float life;
    public float currentScale;

    public Color clr;

    private bool _anaglyphModeOn;

    public Quaternion q;
    public float angleStart;
    public float angleSpeed;

    public ConstSprite spMain = null;
    public ConstSprite spAnaglyph = null;

    public ProtoStorage protoStorage;

    static Material rotatingMaterial, staticMaterial;

    public void Activate(Color color, Transform parent)
    {
        angleStart = Mathfx.RandomNumber(SolarSystem.rnd, 0, 360);
        angleSpeed = Mathfx.RandomNumber(SolarSystem.rnd, 0, 1);
        // About 40% of draws give a static flare, which uses staticMaterial and grows then
        // fades; the rest rotate at 100 to 106 degrees over their life and use rotatingMaterial.
        if (angleSpeed <= 0.4f)
        {
            angleSpeed = 0;
            // renderer.material returns an instance whose name starts with the shared material's
            // name, so this prefix test skips the swap when the right material is already set;
            // otherwise the old instances are destroyed first.
            if (!spMain.gameObject.renderer.material.name.StartsWith(staticMaterial.name))
            {
                DestroyImmediate(spMain.gameObject.renderer.material);
                DestroyImmediate(spAnaglyph.gameObject.renderer.material);

                spMain.gameObject.renderer.material = staticMaterial;
                spAnaglyph.gameObject.renderer.material = staticMaterial;
            }
            targetScale = Mathfx.RandomNumber(SolarSystem.rnd, 0.001f, 0.003f);
        }
        else
        {
            if (!spMain.gameObject.renderer.material.name.StartsWith(rotatingMaterial.name))
            {
                DestroyImmediate(spMain.gameObject.renderer.material);
                DestroyImmediate(spAnaglyph.gameObject.renderer.material);

                spMain.gameObject.renderer.material = rotatingMaterial;
                spAnaglyph.gameObject.renderer.material = rotatingMaterial;
            }
            angleSpeed = 100 + (angleSpeed - 0.4f) * 10;
            targetScale = Mathfx.RandomNumber(SolarSystem.rnd, 0.0005f, 0.003f);
        }
        lifeTime = Mathfx.RandomNumber(SolarSystem.rnd, 3, 5);
        life = 0;
        clr = color;
        transform.parent = parent;
        gameObject.layer = parent.gameObject.layer;
        spMain.gameObject.layer = gameObject.layer;
        spAnaglyph.gameObject.layer = gameObject.layer;


        // a1 and a2 go to Mathf.Cos and Mathf.Sin, which take radians; the vector still has unit
        // length, so the flare sits 0.95 from the parent's origin.
        float a1 = (float)SolarSystem.rnd.NextDouble() * 360;
        float a2 = ((float)SolarSystem.rnd.NextDouble() - 0.5f) * 180;

        float x = Mathf.Cos(a1) * Mathf.Cos(a2);
        float y = Mathf.Sin(a1) * Mathf.Cos(a2);
        float z = Mathf.Sin(a2);

        Vector3 normal = new Vector3(x, y, z) * 0.95f;
        gameObject.transform.localPosition = normal;

        // q turns local up onto the normal with a random twist around it; angleStart then spins
        // about local forward.
        Quaternion q0 = Quaternion.AngleAxis(((float)SolarSystem.rnd.NextDouble() - 0.5f) * 360, normal);
        Quaternion q1 = Quaternion.FromToRotation(Vector3.up, normal);
        q = q0 * q1;
        gameObject.transform.localRotation = q * Quaternion.AngleAxis(angleStart, Vector3.forward);

        gameObject.SetActive(true);
        spMain.gameObject.SetActive(true);

        _anaglyphModeOn = false;

        // Sets scale, rotation and colour at once so the first frame is not drawn with stale
        // values.
        Update();
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
        protoStorage.DeactivateProto(this);

        gameObject.transform.parent = protoStorage.gameObject.transform;
        spMain.gameObject.SetActive(false);
        spAnaglyph.gameObject.SetActive(false);

        // Restores the plain shader so the next Activate, which resets _anaglyphModeOn to false,
        // starts in the matching state.
        if (_anaglyphModeOn)
        {
            Shader s = Shader.Find("Proto");
            spMain.gameObject.renderer.material.shader = s;
            spAnaglyph.gameObject.renderer.material.shader = s;
        }
    }

    void Start()
    {
        if (rotatingMaterial == null)
        {
            rotatingMaterial = (Material)Resources.Load("Materials/Protuberance1", typeof(Material));
            staticMaterial = (Material)Resources.Load("Materials/Protuberance2", typeof(Material));
        }
        gameObject.SetActive(false);
        gameObject.transform.parent = protoStorage.gameObject.transform;
    }

    void Update()
    {
        bool isAnaglyph = SolarSystem.Instance != null && States.displayMode == States.DisplayMode.Anaglyph; //anaglyph mode

        // Checked before life is advanced, so the flare is removed on the frame after life passes
        // lifeTime.
        if (life > lifeTime)
        {
            Deactivate();
            return;
        }

        life += Time.deltaTime;

        // The angle moves from angleStart to angleStart - angleSpeed over the life, e.g. 103
        // degrees for angleSpeed 103; static flares have angleSpeed 0 and do not turn.
        gameObject.transform.localRotation = q * Quaternion.AngleAxis(angleStart - angleSpeed * life / lifeTime, Vector3.forward);

        if (isAnaglyph != _anaglyphModeOn)
        {
            _anaglyphModeOn = isAnaglyph;
            if (_anaglyphModeOn)
            {
                spMain.gameObject.renderer.material.shader = Shader.Find("Proto_L");
                spAnaglyph.gameObject.renderer.material.shader = Shader.Find("Proto_R");

                spMain.gameObject.layer = 20;
                spAnaglyph.gameObject.layer = 21;

                spAnaglyph.gameObject.SetActive(true);
            }
            else
            {
                Shader s = Shader.Find("Proto");
                spMain.gameObject.renderer.material.shader = s;
                spMain.gameObject.layer = 0;
                spAnaglyph.gameObject.SetActive(false);
            }
        }


        // Static flares grow linearly to targetScale with alpha 1 - t², e.g. half size and alpha
        // 0.75 at t = 0.5; rotating ones follow (1 - 16(t - 0.5)^4) * targetScale, which is 0 at
        // both ends, full at t = 0.5 and 0.9375 of full at t = 0.25, with alpha (t - 1)², 0.25 at
        // t = 0.5.
        float t = Mathf.Clamp01(life / lifeTime);

        if (angleSpeed == 0)
        {
            currentScale = t * targetScale;
            clr.a = 1 - t * t;
        }
        else
        {
            float z = t - 0.5f;
            z *= z;
            z *= z;
            currentScale = (1 - 16 * z) * targetScale;

            clr.a = (t - 1) * (t - 1);
        }

        gameObject.transform.localScale = Vector3.one * currentScale;
        spMain.gameObject.renderer.material.color = clr;
        spAnaglyph.gameObject.renderer.material.color = clr;
    }
}
