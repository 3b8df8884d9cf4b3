/*
 * Plays each animation state of this object in sequence. All states are enabled and rewound, the
 * first clip starts at once, each later clip waits until the others complete, and Sample applies
 * the first pose immediately.
 */
using UnityEngine;

public class SLW_AnimateLoop : MonoBehaviour
{
    void Awake()
    {
        if (animation==null)
        {
            Debug.LogError("animation == null in " + name);
            return;
        }

        // collect animation names
        string[] anims = new string[animation.GetClipCount()];
        int i = 0;

        animation.Play();

        foreach (AnimationState state in animation)
        {
            state.enabled = true;
            anims[i] = state.name;
            state.normalizedTime = 0;
            i++;
        }

        // play them one after another
        if (anims.Length>0)
            animation.PlayQueued(anims[0], QueueMode.PlayNow);

        for (i = 1; i < anims.Length; i++)
        {
            animation.PlayQueued(anims[i], QueueMode.CompleteOthers);
        }

        animation.Sample();
    }
}
