/// <summary>
/// Tendency float with a Flags bitfield: bit 1 marks an update this turn and bit 2 a change; it
/// converts implicitly to float.
/// </summary>
public class TradableCategoryTendency
{
	public const int HasBeenUpdatedThisTurn = 1;

	public const int HasChangedThisTurn = 2;

	public int Flags;

	public float Value;

	public static implicit operator float(TradableCategoryTendency tendency)
	{
		return tendency.Value;
	}
}
