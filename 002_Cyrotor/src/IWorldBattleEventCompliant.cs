/// <summary>
/// Marks the world battle objects (units and pawns) that run queued world battle events.
/// </summary>
public interface IWorldBattleEventCompliant
{
}
