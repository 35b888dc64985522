/// <summary>
/// Tick need: NeedTick, Optional or NoTick; NeedTick is 0 and therefore the default.
/// </summary>
public enum TickableState
{
	NeedTick,
	Optional,
	NoTick
}
