using System;
using UnityEngine;

[Serializable]
public class AnimationObjectAppearSequence : AnimationSequenceClass
{
	public float delay;
	
	Crucible.Task task;

	// A game object is initially inactive, then after a specified time
	// it becomes active and the animation clips play
	private void Awake()
	{
        // Initially inactive
        Target.active = false;
	}

    /// <summary>
    /// Activation is deferred by delay seconds. The task is kept so that Stop can cancel an
    /// activation that is still pending.
    /// </summary>
    public override void Play()
    {
        this.isPlaying = true;

        // Schedule the game object to become active after the specified time
        this.task = Crucible.Task.DeferredCall
            (
                delay,
                () =>
                {
                    this.Target.active = true;
                        
                    // The animation automatically starts playing when the
                    // game object becomes active.
                }
            );
    }

    /// <summary>
    /// Stop also hides Target, so a sequence stopped before its delay runs out never appears.
    /// </summary>
    public override void Stop()
    {
        this.isPlaying = false;
        
        // Get rid of the task if it is running
        if (this.task != null)
        {
            this.task.Stop();
        }

        // Reset object to initial state
        this.Target.active = false;
    }
}
