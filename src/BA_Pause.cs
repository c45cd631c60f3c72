/*
 * A pause action that delays the following actions of the current target by a set number of
 * seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BA_Pause : BubbleAction
{
	public float time;
	
	/// <summary>
	/// Returning true makes BubbleEvent wait on ExecuteCoroutine instead of calling Execute.
	/// </summary>
	public override bool ShouldPause()
	{
		return true;
	}

	public override IEnumerator ExecuteCoroutine(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		yield return new WaitForSeconds(time);
	}
}
