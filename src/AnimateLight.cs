/*
 * Drives one property of a Light from a curve: Bind stores the curve and picks a setter, Start
 * caches the Light, and ChangeTime passes the curve's value at a time to that setter, so Bind and
 * Start must both run first.
 */
using UnityEngine;
using Liba;
public enum AnimateChannel
{
    Red, Green, Blue, Intensity, Alpha
}

public interface AnimateComponent
{
    void Bind(AnimateChannel channel, AnimationCurve curve);
}

public class AnimateLight : MonoBehaviour, AnimateComponent, IAnimationObject
{
    public AnimationCurve curve = new AnimationCurve();

    private delegate void SetChannelDelegate(float channelValue);
    private SetChannelDelegate SetChannel = null;

    /// <summary>
    /// Each color setter reads the whole color, replaces one channel clamped to 0..1, and writes it
    /// back, since Color is a struct.
    /// </summary>
    private void SetR(float R)
    {
        Color color = light_.color;
        color.r = Mathf.Clamp01(R);
        light_.color = color;
    }

    private void SetG(float G)
    {
        Color color = light_.color;
        color.g = Mathf.Clamp01(G);
        light_.color = color;
    }

    private void SetB(float B)
    {
        Color color = light_.color;
        color.b = Mathf.Clamp01(B);
        light_.color = color;
    }

    private void SetIntensity(float I)
    {
        // Clamped to 0..8; a curve value of 10 sets 8.
        light_.intensity = Mathf.Clamp(I, 0f, 8f);
    }

    public void Bind(AnimateChannel channel, AnimationCurve env)
    {
        curve = env;

        // Alpha has no case, so binding it keeps the earlier setter, or null if none was set.
        switch(channel)
        {
            case AnimateChannel.Red:        { SetChannel = SetR; break; }
            case AnimateChannel.Green:      { SetChannel = SetG; break; }
            case AnimateChannel.Blue:       { SetChannel = SetB; break; }
            case AnimateChannel.Intensity:  { SetChannel = SetIntensity; break; }
        }
    }

    private void Start()
    {
        light_ = gameObject.GetComponent<Light>();
    }

    public void ChangeTime(float time)
    {
        SetChannel(curve.Evaluate(time));
    }

    public float Length
    {
        get { return curve.keys[curve.length - 1].time; }
    }
    private Light light_;
}
