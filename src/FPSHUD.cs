/*
 * Shows a frame-rate box in debug builds. Update accumulates a per-frame rate and, after
 * updateInterval seconds, stores the average in fps. OnGUI draws the box green at 30 and above,
 * yellow below 30, and red below 10.
 */
using UnityEngine;

public class FPSHUD : MonoBehaviour
{

    float accum = 0f;
    int frames = 0;
    float timeleft = 0;
    float fps = 0;
    public float updateInterval = 0.5f;

    // Use this for initialization
    void Start()
    {
        timeleft = updateInterval;
    }

    // Update is called once per frame
    void Update()
    {
        if (Debug.isDebugBuild)
        {
            timeleft -= Time.deltaTime;
            // Time.deltaTime is itself scaled by timeScale, so this ratio is the real frame rate;
            // with timeScale 0 it is 0/0.
            accum += Time.timeScale / Time.deltaTime;
            ++frames;

            // Interval ended - update the measured rate and start new interval
            if (timeleft <= 0.0)
            {
                // Timer and sums reset only once the average reaches 30. Below that they keep
                // growing, and fps is recomputed every frame over all frames since the last reset.
                fps = accum / frames;
                if (fps >= 30) {
                    timeleft = updateInterval;
                    accum = 0.0F;
                    frames = 0;
                }
            }
        }
    }

    void OnGUI()
    {
        if (Debug.isDebugBuild)
        {
            string label = System.String.Format("{0:F2} FPS", fps);

            GUI.color = Color.green;
            if (fps < 30.0f)
                GUI.color = Color.yellow;
            if (fps < 10.0f)
                GUI.color = Color.red;            GUI.Box(new Rect(0, 0, 100, 20), label);
        }
    }
}
