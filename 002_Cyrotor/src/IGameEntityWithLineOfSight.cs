/// <summary>
/// A game entity that sees around itself (army, camp, city...), so the visibility service
/// computes its line of sight.
/// </summary>
public interface IGameEntityWithLineOfSight : IGameEntity, ILineOfSightEntity, IWorldPositionable
{
}
