/*
 * Defines the state shared by one event run, the target an action works on, and the base action.
 * ShouldPause chooses whether an action runs through Execute or through ExecuteCoroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One instance is used per event run. BubbleEvent resets halt for each target, and other carries
/// the second bubble passed to the event.
/// </summary>
public class BubbleEventState
{
	public bool halt;
	public Bubble other;
}


/// <summary>
/// Pairs a tile with its bubble. Either may be null, for example an empty tile or a bubble not yet
/// placed. Actions may replace bubble.
/// </summary>
public class ActionTarget
{
	public Bubble bubble;
	public Tile tile;
	
	/// <summary>
	/// The tile is null when the bubble has not been placed.
	/// </summary>
	public ActionTarget(Bubble bubble)
	{
		this.bubble = bubble;
		this.tile = bubble.GetTile();
	}
	
	public ActionTarget(Tile tile)
	{
		this.tile = tile;
		this.bubble = tile.GetOccupant();
	}
	
	/// <summary>
	/// Prefers the bubble's position, then the tile's, and falls back to the world origin.
	/// </summary>
	public Vector3 GetPosition()
	{
		if (this.bubble != null)
		{
			return this.bubble.transform.position;
		}
		if (this.tile != null)
		{
			return this.tile.GetPosition();
		}
		return Vector3.zero;
	}
	
	public override string ToString()
	{
		return "(" + tile + "," + bubble + ")";
	}
}


/// <summary>
/// BubbleEvent calls exactly one of Execute or ExecuteCoroutine, depending on ShouldPause, and the
/// default versions do nothing.
/// </summary>
public class BubbleAction : MonoBehaviour
{
	public virtual bool ShouldPause()
	{
		return false;
	}

	public virtual void Execute(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
	}

	public virtual IEnumerator ExecuteCoroutine(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		yield break;
	}
}
