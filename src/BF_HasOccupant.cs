/*
 * Keeps only targets whose tile holds a bubble.
 */
using UnityEngine;

public class BF_HasOccupant : BubbleFilter
{
	public override bool MeetsCriteria (Bubble bubble, ActionTarget target)
	{
		// With negate set, the same test keeps only empty targets instead.
		return (target.bubble != null);
	}
}
