/*
 * Fills an empty target tile with a newly created bubble of a chosen type. The new bubble's
 * element comes from the fired bubble, from a fixed element, or from a random pick. It halts the
 * event when placement fails.
 */
using UnityEngine;

public class BA_FillEmpty : BubbleAction
{
	public BubbleType bubbleType;
	public bool inheritFromFiredBubble;
	public Element element;

	public override void Execute(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		// Only acts on targets that have a tile with no occupant.
		if (target.tile == null) return;
		if (target.bubble != null) return;

		Bubble new_bubble = (Instantiate(bubble.GetField().GetGame().baseBubblePrefab) as GameObject).GetComponent<Bubble>();
		new_bubble.Initialize(bubble.GetField(), bubbleType);

		// Element priority is inheriting from the fired bubble first, then the configured element,
		// then a random element.
		if (inheritFromFiredBubble)
		{
			new_bubble.SetElement(bubble.GetElement());
		}
		else if (element != null)
		{
            new_bubble.SetElement(element);
        }
        else
		{
			new_bubble.SetElement(bubble.GetField().GetGame().GetRandomElement());
		}

		// PlaceOnTile returns false when the new bubble lands on an absorber and is absorbed
		// instead.
		if (new_bubble.PlaceOnTile(target.tile))
		{
			// The target is updated so that later actions on this target see the new occupant.
			target.bubble = new_bubble;
			new_bubble.AnimateSqueeze();
		}
		else
		{
			// This stops the remaining actions for this target only.
			state.halt = true;
            return;
		}
	}
}
