/// <summary>
/// When a buff counts down its life or runs its events: at the start or end of its monster's turn
/// or of its team's turn, or never.
/// </summary>
public enum BuffCondition {
	None,
	StartTurn,
	EndTurn,
	StartTeamTurn,
	EndTeamTurn
}
