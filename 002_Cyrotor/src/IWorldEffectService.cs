/*
 * Service that adds world effects at a position for an empire and an owner, and removes them
 * either by position or by owner GUID. It also handles Fids modifier descriptors and movement-cost
 * modifiers per world position.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

public interface IWorldEffectService : IService
{
	void AddWorldEffect(WorldEffectDefinition worldEffectDefinition, WorldPosition position, int empireIndex, GameEntityGUID ownerGUID, XmlReader reader = null);

	void RemoveWorldEffectFromPosition(WorldPosition position);

	void RemoveWorldEffectFromOwnerGUID(GameEntityGUID ownerGUID);

	ICollection<SimulationDescriptor> GetFidsModifierDescriptors(WorldPosition position);

	void AddFidsModifierDescriptors(SimulationObject district, WorldPosition worldPosition, bool districtIsProxy);

	List<float> GetWorldPositionMovementCostModifiers(WorldPosition worldPosition);
}
