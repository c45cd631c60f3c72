/*
 * Changes the element of the target's bubble, using the same element priority as filling. It plays
 * a squeeze animation afterwards and ignores empty targets.
 */
using UnityEngine;

public class BA_SetElement : BubbleAction
{
	public bool inheritFromFiredBubble;
	public Element element;

	public override void Execute(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		Bubble target_bubble = target.bubble;
		if (target_bubble != null)
		{
			if (inheritFromFiredBubble)
			{
				target_bubble.SetElement(bubble.GetElement());
			}
			else if (element == null)
			{
				// The random element is taken from the target bubble's own field.
				target_bubble.SetElement(target_bubble.GetField().GetGame().GetRandomElement());
			}
	        else
			{
				target_bubble.SetElement(element);
			}

			target_bubble.AnimateSqueeze();
        }
	}
}
