/*
 * Switches an occupied target bubble to a configured type and plays a squeeze animation.
 */
using UnityEngine;

public class BA_SetType : BubbleAction
{
	public BubbleType bubbleType;
	
	public override void Execute(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		Bubble target_bubble = target.bubble;
		if (target_bubble != null)
		{
			// A change of type clears the bubble's variables and rebuilds its model.
			target_bubble.SetType(bubbleType);
			target_bubble.AnimateSqueeze();
		}
	}
}
