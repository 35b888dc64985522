/// <summary>
/// Which empire in a diplomatic exchange bears a cost, stored in one byte.
/// </summary>
public enum DiplomaticCostResponsible : byte
{
	EmpireWhichProposes,
	EmpireWhichProvides,
	EmpireWhichReceives
}
