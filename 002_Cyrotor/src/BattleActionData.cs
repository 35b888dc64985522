/// <summary>
/// Abstract base for battle action data with no members of its own; its protected constructor means
/// only subclasses can create instances.
/// </summary>
public abstract class BattleActionData
{
	protected BattleActionData()
	{
	}
}
