/*
 * Updates one of the bubble's stored variables by applying an arithmetic or clamping operation
 * with a fixed amount.
 */
using UnityEngine;

public class BA_ModifyVariable : BubbleAction
{
	public string variableName;
	public int amount;
	public BuffOperator operation;

	public override void Execute(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		// A missing variable starts from 0.
		int variable_value = bubble.GetIntValue(variableName);

		switch (operation)
		{
			case BuffOperator.Add:
				variable_value += amount;
				break;
			
			case BuffOperator.Divide:
				// This is integer division, so 7 / 2 gives 3.
				variable_value /= amount;
				break;
			
			case BuffOperator.Max:
				variable_value = Mathf.Max(variable_value, amount);
				break;
			
			case BuffOperator.Min:
				variable_value = Mathf.Min(variable_value, amount);
				break;
			
			case BuffOperator.Subtract:
				variable_value -= amount;
				break;
		}

		// Variables are stored as strings, so the number is converted here, and GetIntValue parses
		// it back.
		bubble.SetVariable(variableName, variable_value + string.Empty);

		Debug.Log("Variable: " + variableName + " is now " + variable_value);
	}
}
