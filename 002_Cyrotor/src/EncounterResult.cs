/// <summary>
/// Outcome of an encounter, including battle still in progress and not a contender.
/// </summary>
public enum EncounterResult
{
	BattleIsStillInProgress,
	Defeat,
	Draw,
	Victory,
	NotAContender
}
