/// <summary>
/// A report instruction that also identifies its contender by GameEntityGUID.
/// </summary>
public interface IContenderReportInstruction : IReportInstruction
{
	// Other properties
	GameEntityGUID ContenderGUID { get; }
}
