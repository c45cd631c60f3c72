using UnityEngine;

public class BA_SetElement : BubbleAction
{
	public bool inheritFromFiredBubble;
	public Element element;

	/// <summary>
	/// Changes an occupied target's element, taking the fired bubble's, the configured one, or a
	/// random one.
	/// </summary>
	public override void Execute(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		Bubble new_bubble = target.bubble;
		if (new_bubble != null)
		{
			if (inheritFromFiredBubble)
			{
				new_bubble.SetElement(bubble.GetElement());
			}
			else if (element == null)
			{
				new_bubble.SetElement(new_bubble.GetField().GetGame().GetRandomElement());
			}
	        else
			{
				new_bubble.SetElement(element);
			}

			new_bubble.AnimateSqueeze();
        }
	}
}
