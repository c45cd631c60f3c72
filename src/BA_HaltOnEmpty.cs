/*
 * Stops the remaining actions for a target that has no bubble.
 */
using UnityEngine;

public class BA_HaltOnEmpty : BubbleAction
{
	public override void Execute (Bubble bubble, ActionTarget target, BubbleEventState state)
	{
        if (!target.bubble)
        {
            state.halt = true;
        }
    }
}
