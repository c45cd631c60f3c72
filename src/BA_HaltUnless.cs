/*
 * Acts as a gate that lets later actions run only when one of the bubble's integer variables
 * passes a comparison with a fixed value.
 */
using UnityEngine;

public class BA_HaltUnless : BubbleAction
{
	public string variableName;
	public int requiredValue;
	public BuffRequirementOperator operation;
	
	public override void Execute(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		// A missing or non-numeric variable reads as 0.
		int variable_value = bubble.GetIntValue(variableName);
		// An operator value with no case leaves this false, so the event halts.
		bool meets_requirement = false;
	
		switch (operation)
		{
			case BuffRequirementOperator.Equal:
				meets_requirement = (variable_value == requiredValue);
				break;

			case BuffRequirementOperator.GreaterOrEqual:
				meets_requirement = (variable_value >= requiredValue);
				break;
			
			case BuffRequirementOperator.GreaterThan:
				meets_requirement = (variable_value > requiredValue);
				break;
			
			case BuffRequirementOperator.LessOrEqual:
				meets_requirement = (variable_value <= requiredValue);
				break;
			
			case BuffRequirementOperator.LessThan:
				meets_requirement = (variable_value < requiredValue);
				break;
		
			case BuffRequirementOperator.NotEqual:
				meets_requirement = (variable_value != requiredValue);
				break;
		}

		// For example, a value of 2 under GreaterOrEqual with 3 gives false, so halt becomes true
		// and the rest of this target's actions are skipped.
		state.halt = !meets_requirement;
	}
}
