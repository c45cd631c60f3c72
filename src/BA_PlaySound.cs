/*
 * Plays a configured sound clip each time it runs for a target.
 */
using UnityEngine;

public class BA_PlaySound : BubbleAction
{
	public AudioClip sound;

	public override void Execute (Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		SoundSystem.GetInstance().PlaySound(sound);
	}
}
