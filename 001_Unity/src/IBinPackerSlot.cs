/// <summary>
/// A rectangle that a BinPacker places: it gives its size and receives its position.
/// </summary>
public interface IBinPackerSlot
{
	uint Width { get; }

	uint Height { get; }

	void SetPosition(uint left, uint top);
}
