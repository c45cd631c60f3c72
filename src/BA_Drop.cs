using UnityEngine;

public class BA_Drop : BubbleAction
{
	/// <summary>
	/// Takes the target's bubble off the field and lets it fall into the current team's absorber.
	/// </summary>
	public override void Execute(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		Bubble dropped_bubble = target.bubble;
		if (dropped_bubble != null)
		{
			dropped_bubble.RemoveFromField();
			dropped_bubble.gameObject.AddComponent<FallingBubble>().absorbLayer = LayerMask.NameToLayer("Team Absorber");
		}
	}
}
