/// <summary>
/// Object advanced by calls to Tick, with a TickableState that can be read and set.
/// </summary>
public interface ITickable
{
  TickableState State { get; set; }

  void Tick();
}
