/*
 * Keeps targets whose tile lies within a number of bubble heights of the fired bubble, measured in
 * world space.
 */
using UnityEngine;

public class BF_IsWithinRadius : BubbleFilter
{
	public int radius;

	public override bool MeetsCriteria(Bubble bubble, ActionTarget target)
	{
		float distance = Mathf.Abs((bubble.transform.position - target.tile.GetPosition()).magnitude) - radius * bubble.GetField().bubbleHeight;

		// There is a 0.1 tolerance. For example, radius 2 with bubbleHeight 1 accepts tiles up to
		// 2.1 units away.
		if (distance <= 0.1f)
		{
            return true;
        }

        return false;
	}
}
