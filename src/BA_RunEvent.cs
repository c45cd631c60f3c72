/*
 * Runs another BubbleEvent as a nested step, passing on the current other bubble, and waits until
 * it finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BA_RunEvent : BubbleAction
{
	public BubbleEvent bubbleEvent;
	
	public override bool ShouldPause()
	{
		return true;
	}

	public override IEnumerator ExecuteCoroutine(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		// The outer event resumes only after the nested event's coroutine completes.
		yield return StartCoroutine(bubbleEvent.Execute(bubble, state.other));
	}
}
