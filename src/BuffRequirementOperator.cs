/// <summary>
/// How a value is compared with a required one.
/// </summary>
public enum BuffRequirementOperator {
	Equal,
	NotEqual,
	GreaterThan,
	GreaterOrEqual,
	LessThan,
	LessOrEqual
}
