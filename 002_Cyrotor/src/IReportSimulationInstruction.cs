/// <summary>
/// Report instruction that is also a unit report instruction and can be flagged as silent.
/// </summary>
public interface IReportSimulationInstruction : IReportInstruction, IUnitReportInstruction
{
  bool SilentInstruction { get; }
}
