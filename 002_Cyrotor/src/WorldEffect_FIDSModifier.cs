using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// While active, gives the districts within Range of its position the simulation descriptors of
/// its definition (which change what the tiles yield: food, industry, dust, science). A district
/// built later in its range gets them from WorldEffectManager.AddFidsModifierDescriptors.
/// </summary>
public class WorldEffect_FIDSModifier : WorldEffect
{
	public override void Activate()
	{
		if (!this.WorldEffectDefinition.CheckPrerequisites(this.Empire))
		{
			return;
		}

		base.Activate();
		foreach (District district in this.GetDistrictsInRange())
		{
			this.WorldEffectManager.AddFidsModifierDescriptors(district.SimulationObject, district.WorldPosition, false);
		}
	}

	public override void Deactivate()
	{
		base.Deactivate();
		WorldEffectDefinition_FIDSModifier definition = this.WorldEffectDefinition as WorldEffectDefinition_FIDSModifier;
		if (definition == null || definition.SimulationDescriptors == null)
		{
			return;
		}

		foreach (District district in this.GetDistrictsInRange())
		{
			// The manager no longer holds this effect, so only the descriptors that no other
			// effect still lays on the tile go.
			System.Collections.Generic.ICollection<SimulationDescriptor> remaining = this.WorldEffectManager.GetFidsModifierDescriptors(district.WorldPosition);
			bool removed = false;
			foreach (SimulationDescriptor descriptor in definition.SimulationDescriptors)
			{
				if (descriptor != null && !remaining.Contains(descriptor))
				{
					removed |= district.SimulationObject.RemoveDescriptor(descriptor);
				}
			}

			if (removed)
			{
				district.SimulationObject.Refresh();
			}
		}
	}

	private System.Collections.Generic.IEnumerable<District> GetDistrictsInRange()
	{
		IWorldPositionningService worldPositionningService = this.WorldEffectManager.WorldPositionningService;
		if (worldPositionningService == null || worldPositionningService.World == null)
		{
			yield break;
		}

		WorldCircle circle = new WorldCircle(this.WorldPosition, this.WorldEffectDefinition.Range);
		foreach (WorldPosition position in circle.GetWorldPositions(worldPositionningService.World.WorldParameters))
		{
			District district = worldPositionningService.GetDistrict(position);
			if (district != null && district.SimulationObject != null)
			{
				yield return district;
			}
		}
	}
}
