/// <summary>
/// Top-level city machine choosing between AI-driven and player-driven compound states.
/// </summary>
public class AICityState_Main : AIStateMachine<AICityState>
{
	protected override void FillStateList()
	{
		RegisterState(new AICityState_AIBased());
		RegisterState(new AICityState_PlayerBased());
	}
}
