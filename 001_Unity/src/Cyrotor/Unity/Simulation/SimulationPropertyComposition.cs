namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// How a property composes the values of the same property on the children: Sum (or Add)
	/// adds them to the base value, Minimum and Maximum take the lowest or highest child value,
	/// Literal keeps the first child's value.
	/// </summary>
	public enum SimulationPropertyComposition
	{
		None,
		Sum,
		Add = Sum,
		Minimum,
		Maximum,
		Literal,
	}
}
