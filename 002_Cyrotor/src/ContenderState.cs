/// <summary>
/// Battle contender states, declared from Invalid and Setup through the round phases to Survived or
/// Defeated.
/// </summary>
public enum ContenderState
{
	Invalid,
	Setup,
	ReadyForDeployment,
	Deployment,
	ReadyForBattle,
	ReadyForBattle_DeploymentFinished,
	TargetingPhaseInProgress,
	ReadyForNextPhase,
	RoundInProgress,
	ReadyForNextRound,
	Survived,
	Defeated
}
