using Cyrotor.Utilities;

/// <summary>
/// Computes a target world position for a battle unit from the supplied random source.
/// </summary>
public interface IBattleTargeting
{
	WorldPosition ComputeTarget(BattleSimulationUnit unit, BattleSimulation battleSimulation, Random random);
}
