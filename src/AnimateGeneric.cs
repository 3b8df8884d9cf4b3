/*
 * Forwards the curve's value at a given time to the responder on the set channel; length is the
 * curve's last key time.
 */
using UnityEngine;
using Liba;
public class AnimateGeneric : MonoBehaviour, IAnimationObject
{
    public AnimationCurve curve; 
    public int channel = 0;
    public AnimateGenericResponder responder;
    public void ChangeTime(float time)
    {
        responder.Animate(channel, curve.Evaluate(time));
    }
    public float Length
    {
        get { return curve.keys[curve.length - 1].time; }
    }
}
