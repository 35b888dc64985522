/// <summary>
/// A garrison that sits on a world position (army, camp, militia, fortress...).
/// </summary>
public interface IGarrisonWithPosition : IGarrison, IGameEntityWithWorldPosition, IWorldPositionable
{
}
