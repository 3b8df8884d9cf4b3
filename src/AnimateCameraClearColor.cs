/*
 * Samples three curves at a time into an opaque color and assigns it to the camera background only
 * when a channel differs.
 */
using UnityEngine;
using Liba;
public class AnimateCameraClearColor : MonoBehaviour, IAnimationObject
{
    public AnimationCurve r = new AnimationCurve();
    public AnimationCurve g = new AnimationCurve();
    public AnimationCurve b = new AnimationCurve();

    public void ChangeTime(float time)
    {
        Color color = new Color(r.Evaluate(time), g.Evaluate(time), b.Evaluate(time));
        var clearColor = camera.backgroundColor;
        if (color.r != clearColor.r || color.g != clearColor.g || color.b != clearColor.b)
            camera.backgroundColor = color;
    }
    public float Length {
        // Length is the red curve's last key time alone.
        get { return r.keys[r.length - 1].time; }
    }
}
