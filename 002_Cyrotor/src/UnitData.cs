/// <summary>
/// Pairs a GameEntityGUID with an integer empire index, both public fields.
/// </summary>
public struct UnitData
{
	public GameEntityGUID guid;

	public int empireIndex;
}
