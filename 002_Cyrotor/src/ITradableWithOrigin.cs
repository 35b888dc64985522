/// <summary>
/// Exposes the last known TradableOrigin.
/// </summary>
public interface ITradableWithOrigin
{
  TradableOrigin LastKnownOrigin { get; }
}
