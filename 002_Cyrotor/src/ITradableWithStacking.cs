/// <summary>
/// TryStack offers another stackable tradable and returns a bool.
/// </summary>
public interface ITradableWithStacking
{
  bool TryStack(ITradableWithStacking tradable);
}
