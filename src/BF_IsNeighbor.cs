/*
 * Keeps only targets whose tile lies next to the fired bubble's tile on the grid.
 */
using UnityEngine;
using System.Collections.Generic;

public class BF_IsNeighbor : BubbleFilter
{
	/// <summary>
	/// The dictionary is used as a set of tiles, and its values are not read.
	/// </summary>
	protected Dictionary<Tile, bool> _neighborDictionary;

	/// <summary>
	/// BubbleFilter.Execute calls this before filtering, so the set is rebuilt from the bubble's
	/// current tile on every run.
	/// </summary>
	public override void Initialize(Bubble bubble)
	{
		_neighborDictionary = new Dictionary<Tile, bool>();
		List<Point> neighborPoints = bubble.GetField().GetNeighborPoints(bubble.GetTile().GetGridPosition());
		foreach (Point neighborPoint in neighborPoints)
		{
			// Neighbor points that fall outside the field are skipped.
			if (bubble.GetField().IsValidTile(neighborPoint))
			{
				_neighborDictionary[bubble.GetField().GetTile(neighborPoint)] = true;
			}
		}
	}

	public override bool MeetsCriteria (Bubble bubble, ActionTarget target)
	{
		return _neighborDictionary.ContainsKey(target.tile);
	}
}
