/*
 * Plays a particle effect by toggling its target object: Awake hides it and moves the delay onto
 * the particle system, Play shows it, and Stop hides it again.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationParticleSequence : AnimationSequenceClass
{
    public float delay;

    private void Awake()
    {
        this.Target.active = false;
        this.Target.GetComponent<ParticleSystem>().startDelay = delay;
    }

    public override void Play()
    {        
        this.isPlaying = true;
        
        // Turn on the particle system.
        this.Target.active = true;
    }

    public override void Stop()
    {
        this.isPlaying = false;
        
        // Reset object to initial state
        this.Target.active = false;
        // Clearing drops any live particles, so the next Play starts with none on screen.
        this.Target.GetComponent<ParticleSystem>().Clear();
    }
}
