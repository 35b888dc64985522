using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An auction whose items are scored by the simulation: the score of an item is the value of the
/// property that the auction's definition names (a hero's upkeep, ...).
/// </summary>
public abstract class SimulationAuction<T> : Auction<T> where T : IAuctionItem
{
	/// <summary>
	/// The simulation property that scores the items.
	/// </summary>
	[XmlAttribute]
	public string ScoreProperty { get; set; }

	/// <summary>
	/// The value of the score property on the item; an auction that names none scores every item
	/// alike (0).
	/// </summary>
	protected float ComputeSimulationScore(SimulationObjectWrapper simulationObjectWrapper)
	{
		if (simulationObjectWrapper == null)
		{
			throw new ArgumentNullException("simulationObjectWrapper");
		}
		if (string.IsNullOrEmpty(this.ScoreProperty))
		{
			return 0f;
		}
		return simulationObjectWrapper.GetPropertyValue(new StaticString(this.ScoreProperty));
	}
}
