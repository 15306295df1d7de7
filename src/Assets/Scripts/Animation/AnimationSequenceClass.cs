/*
 * Base for sequence components: Play and Stop only flip the isPlaying flag that IsPlaying reports,
 * and subclasses override them to drive Target.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class AnimationSequenceClass : MonoBehaviour
{
    public GameObject Target;
	protected bool isPlaying;

    public virtual void Play()
    {
        isPlaying = true;
    }

    public virtual void Stop()
    {
        isPlaying = false;
    }

    public virtual void Update()
    {
        return;
    }

    public virtual bool IsPlaying
    {
        get { return isPlaying; }
    }


}
