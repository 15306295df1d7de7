using UnityEngine;

/// <summary>
/// A condition's model state given by an animation: on plays the clip on the target, off puts the target back at the clip's start.
/// </summary>
public class SequenceState : MonoBehaviour
{
    public GameObject Target;
    public AnimationClip Clip;

    public void Apply(bool on)
    {
        if (on)
        {
            Target.animation.Play(Clip.name);
        }
        else
        {
            Target.animation.Stop();
            Target.SampleAnimation(Clip, 0);
        }
    }
}
