/*
 * Plays a list of clips one after another on the target, driven from Update. Play resets the clock
 * and sets the step index to -1. Each frame the index advances once the current step's length has
 * passed. Running past the last step calls Stop, which plays the idle clip or rewinds to the last
 * clip's first frame.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationSequence : AnimationSequenceClass
{
	public AnimationClip IdleClip;
	private AnimationClip lastClipPlayed;
	[Serializable]
	public class Step
	{
		public AnimationClip Clip;
		public AnimationClip PauseClip;

		/// <summary>
		/// Uses the clip's length, then the pause clip's, then zero; a zero-length step still lasts
		/// until the next frame, because advancing needs dt to exceed it.
		/// </summary>
		public float Length
		{
			get
			{
				return Clip != null ? Clip.length :
						PauseClip != null ? PauseClip.length : 0;
			}
		}
	}
	public Step[] Steps;

	private float startTime;
	private int stepIndex;

    public override void Play()
    {
        this.isPlaying = true;
		startTime = Time.time;
		stepIndex = -1;
    }

    public override void Stop()
    {
        this.isPlaying = false;
        
		// Idle if there is an idle clip specified.
		if (IdleClip != null)
		{
			Target.animation.Play(IdleClip.name);
		}
		else  // Otherwise stop the animation.
		{
			Target.animation.Rewind();

			if (lastClipPlayed != null)
			{
				Target.SampleAnimation(lastClipPlayed, 0);
			}
		
			Target.animation.Stop();
		}
    }
    
    public void Update()
    {
		if (!isPlaying) return;

        float dt = Time.time - startTime;

        // The -1 set by Play makes the first frame enter step 0 without reading Steps[-1]; with an
        // empty Steps the next check stops at once.
        if (stepIndex < 0 || (dt > Steps[stepIndex].Length))
        {
            ++stepIndex;
            startTime = Time.time;
            dt = 0;
        }

        if (stepIndex >= Steps.Length)
        {
            this.Stop();
            return;
        }

        Step s = Steps[stepIndex];

        if (s.Clip != null)
        {
			lastClipPlayed = s.Clip;
            Target.animation.Play(s.Clip.name);
        }
        else
        {
            /* the current frame should already be applied... so just pause
             * the animation to maintain the state */
        }
    }
}
