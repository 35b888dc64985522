/// <summary>
/// Encounter option choices: Manual, Simulated, Retreat or Spectator.
/// </summary>
public enum EncounterOptionChoice
{
	Manual,
	Simulated,
	Retreat,
	Spectator
}
