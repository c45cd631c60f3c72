using UnityEngine;

public class BA_SetType : BubbleAction
{
	public BubbleType bubbleType;
	
	/// <summary>
	/// Retyping clears the target bubble's variables whenever the type changes.
	/// </summary>
	public override void Execute(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		Bubble new_bubble = target.bubble;
		if (new_bubble != null)
		{
			new_bubble.SetType(bubbleType);
			new_bubble.AnimateSqueeze();
		}
	}
}
