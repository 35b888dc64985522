/// <summary>
/// Cursor target typed for a WorldEncounter, exposed as WorldEncounter.
/// </summary>
public class EncounterWorldCursorTarget : EntityWorldCursorTarget<WorldEncounter>
{
	public EncounterWorldCursorTarget()
	{
	}
	public WorldEncounter WorldEncounter
	{
		get
		{
			return base.WorldEntity;
		}
	}
}
