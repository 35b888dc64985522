/*
 * Rounding choices: none, ceiling, floor or nearest.
 */
namespace Cyrotor.Unity.Simulation
{
	public enum SimulationPropertyRoundingFunction
	{
		None,
		Ceil,
		Floor,
		Round,
	}
}
