using UnityEngine;
using Liba;

/// <summary>
/// Movie track that switches its object on and off by a boolean envelope.
/// </summary>
public class AnimateObjectActivity : MonoBehaviour, IAnimationObject
{
    public EnvelopeBoolean curve;

    public void ChangeTime(float time)
    {
        bool active = curve.Evaluate(time);
        if (gameObject.activeSelf != active)
            gameObject.SetActive(active);
    }

    public float Length
    {
        get { return curve.Length; }
    }
}
