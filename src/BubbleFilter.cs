/*
 * Base filter. Execute calls Initialize with the bubble and then keeps each target whose
 * MeetsCriteria result differs from negate.
 */
using UnityEngine;
using System.Collections.Generic;

public class BubbleFilter : MonoBehaviour
{
	public bool negate;

	public virtual List<ActionTarget> Execute(Bubble bubble, List<ActionTarget> targets)
	{
		Initialize(bubble);

		List<ActionTarget> filtered_targets = new List<ActionTarget>();

		foreach (ActionTarget target in targets)
		{
			// For example, with negate true, only targets that fail the criteria are kept.
			if (MeetsCriteria(bubble, target) != negate)
			{
				filtered_targets.Add(target);
			}
		}
		
		return filtered_targets;
	}

	public virtual void Initialize(Bubble bubble)
	{
	}

	/// <summary>
	/// The default accepts every target.
	/// </summary>
	public virtual bool MeetsCriteria(Bubble bubble, ActionTarget target)
	{
		return true;
	}
}
