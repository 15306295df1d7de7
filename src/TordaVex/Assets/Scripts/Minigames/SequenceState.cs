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
        if (Target == null || Clip == null)
            return;

        var animation = Target.animation;

        if (on)
        {
            if (animation != null)
                animation.Play(Clip.name);
            else
                Target.SampleAnimation(Clip, Clip.length);
        }
        else
        {
            if (animation != null)
                animation.Stop();
            Target.SampleAnimation(Clip, 0);
        }
    }
}
