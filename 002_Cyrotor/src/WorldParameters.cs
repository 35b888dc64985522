/// <summary>
/// Immutable grid size in columns and rows, plus whether the world is cyclic.
/// </summary>
public struct WorldParameters
{
	public readonly short Columns;

	public readonly bool IsCyclicWorld;

	public readonly short Rows;

	public WorldParameters(short columns, short rows, bool isCyclicWorld = false)
	{
		Columns = columns;
		Rows = rows;
		IsCyclicWorld = isCyclicWorld;
	}
}
