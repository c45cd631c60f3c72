/*
 * Keeps targets whose tile shares a grid column, row or both with the fired bubble's tile.
 */
using UnityEngine;

public class BF_CoordinateMatches : BubbleFilter
{
	public bool checkX;
	public bool checkY;

	public override bool MeetsCriteria (Bubble bubble, ActionTarget target)
	{
		// An unchecked axis always passes, so with both flags off every target passes. Both tiles
		// must be non-null.
		if (checkX && target.tile.GetGridPosition().x != bubble.GetTile().GetGridPosition().x) return false;
		if (checkY && target.tile.GetGridPosition().y != bubble.GetTile().GetGridPosition().y) return false;
		return true;
	}
}
