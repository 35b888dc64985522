/*
 * Wraps a simulation object named "Item#" plus the item's GUID and exposes it through the
 * property-effect provider interface.
 */
using Cyrotor.Unity.Simulation;

public class Item : SimulationObjectWrapper, IGameEntity, IPropertyEffectFeatureProvider
{
	public GameEntityGUID GUID { get; private set; }

	public Item(GameEntityGUID guid)
		: base("Item#" + guid)
	{
		GUID = guid;
	}

	SimulationObject IPropertyEffectFeatureProvider.GetSimulationObject()
	{
		return base.SimulationObject;
	}
}
