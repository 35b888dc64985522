/// <summary>
/// A report instruction that also carries a unit's GameEntityGUID, read-only.
/// </summary>
public interface IUnitReportInstruction : IReportInstruction
{
	GameEntityGUID UnitGUID { get; }
}
