/// <summary>
/// A game entity that sits on a world position (army, city, district, point of interest...).
/// </summary>
public interface IGameEntityWithWorldPosition : IGameEntity, IWorldPositionable
{
}
