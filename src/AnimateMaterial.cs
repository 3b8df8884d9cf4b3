using UnityEngine;
using Liba;

/// <summary>
/// Movie track that fades the object's material: the bound curve drives material.color.a.
/// </summary>
public class AnimateMaterial : MonoBehaviour, AnimateComponent, IAnimationObject
{
    public AnimationCurve curve = new AnimationCurve();

    public void Bind(AnimateChannel channel, AnimationCurve env)
    {
        curve = env;
    }

    public void ChangeTime(float time)
    {
        Color color = renderer.material.color;
        color.a = Mathf.Clamp01(curve.Evaluate(time));
        renderer.material.color = color;
    }

    public float Length
    {
        get { return curve.keys[curve.length - 1].time; }
    }
}
