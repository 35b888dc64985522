/// <summary>
/// Battle action subclass that adds no members beyond its base.
/// </summary>
public class BattleActionUser : BattleAction
{
	public BattleActionUser()
	{
	}
}
