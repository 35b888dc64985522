/// <summary>
/// Encounter lifecycle states, declared from Invalid and Initialize to BattleHasEnded.
/// </summary>
public enum EncounterState
{
	Invalid,
	Initialize,
	Setup,
	Deployment,
	BattleIsPending,
	BattleIsInProgress,
	BattleIsReporting,
	BattleHasEnded
}
