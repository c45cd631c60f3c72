/*
 * Runs an event configured by the components on its GameObject. It gathers targets by list type
 * and narrows them through each BubbleFilter in turn. It then runs every BubbleAction on each
 * target, waiting on pausing actions. The game's runningCoroutines counter stays raised for the
 * whole run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BubbleEvent : MonoBehaviour
{
	public enum BubbleList
	{
		AllBubbles,
        Matches,
        Orphans,
        Self,
        AllTiles,
        Other
    }

    /// <summary>
    /// Selects which bubbles or tiles become targets.
    /// </summary>
    public BubbleList list;

    /// <summary>
    /// Must be run as a coroutine. other is passed through to actions in the state.
    /// </summary>
    public IEnumerator Execute(Bubble bubble, Bubble other)
	{
		Debug.Log("Executing Bubble Action: " + this);

        bubble.GetField().GetGame().runningCoroutines++;

		List<ActionTarget> targets = new List<ActionTarget>();
		switch (list)
		{
			case BubbleList.AllBubbles:
				foreach (Bubble found_bubble in bubble.GetField().GetBubbles())
				{
					targets.Add(new ActionTarget(found_bubble));
				}
				break;
			
			case BubbleList.Matches:
				foreach (Bubble found_bubble in bubble.GetField().GetMatches(bubble, 3))
				{
					targets.Add(new ActionTarget(found_bubble));
				}
				break;
			
			case BubbleList.Orphans:
				foreach (Bubble found_bubble in bubble.GetField().GetOrphanedBubbles())
				{
					targets.Add(new ActionTarget(found_bubble));
				}
				break;
			
			case BubbleList.Self:
				targets.Add(new ActionTarget(bubble));
				break;

			case BubbleList.AllTiles:
				foreach (Tile tile in bubble.GetField().GetValidTiles())
				{
					// The target's bubble is the tile's occupant, which is null on empty tiles.
					targets.Add(new ActionTarget(tile));
				}
				break;

			case BubbleList.Other:
				// other may be null here, and then there is no target.
				if (other != null)
				{
					targets.Add(new ActionTarget(other));
				}
				break;
		}
		
		// Each filter receives the previous filter's output.
		BubbleFilter[] filters = gameObject.GetComponents<BubbleFilter>();
		foreach (BubbleFilter filter in filters)
		{
			targets = filter.Execute(bubble, targets);
		}
		
		// One state is shared by all targets.
		BubbleEventState state = new BubbleEventState();
		state.other = other;
		
		foreach (ActionTarget target in targets)
		{
			// Resetting halt here means a halt skips only the remaining actions of the current
			// target.
			state.halt = false;
			
			BubbleAction[] actions = gameObject.GetComponents<BubbleAction>();
			foreach (BubbleAction action in actions)
			{
				// Pausing actions are awaited before the next action runs.
				if (action.ShouldPause())
				{
					yield return bubble.GetField().GetGame().StartCoroutine(action.ExecuteCoroutine(bubble, target, state));
				}
				else
				{
					action.Execute(bubble, target, state);
				}
				
				if (state.halt)
				{
					break;
				}
			}
		}


        // The decrement happens only after every target has been processed.
        bubble.GetField().GetGame().runningCoroutines--;

        yield break;
	}
}
