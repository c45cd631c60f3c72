/// <summary>
/// How a calculated buff, or BA_ModifyVariable, combines an amount with a value.
/// </summary>
public enum BuffOperator {
	Add,
	Subtract,
	Divide,
	Max,
	Min
}
