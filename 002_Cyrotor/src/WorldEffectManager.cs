using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

/// <summary>
/// The world effects of the game (IWorldEffectService): each one stands on a tile, belongs to an
/// owner (a pillar, ...) and acts on the tiles within its range while it is active. The manager
/// keeps the movement cost modifiers that the effects lay on the tiles (which the pathfinding
/// adds to the tiles' costs) and gives the districts the FIDS descriptors of the effects that
/// reach them.
/// </summary>
public class WorldEffectManager : GameAncillary, IService, IWorldEffectService
{
	private readonly List<WorldEffect> worldEffects = new List<WorldEffect>();

	public WorldEffectManager()
	{
		this.PositionMovementCostModifiers = new Dictionary<WorldPosition, List<float>>();
	}

	/// <summary>
	/// The movement cost modifiers of each tile, one entry per effect that reaches it.
	/// </summary>
	public Dictionary<WorldPosition, List<float>> PositionMovementCostModifiers { get; private set; }

	public IWorldPositionningService WorldPositionningService
	{
		get
		{
			return this.Game == null ? null : this.Game.Services.GetService<IWorldPositionningService>();
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IWorldEffectService>(this);
	}

	/// <summary>
	/// Creates the effect of the definition's EffectType on the tile, and activates it, or, given
	/// a reader, lets it read back what it saved (which puts its modifiers back).
	/// </summary>
	public void AddWorldEffect(WorldEffectDefinition worldEffectDefinition, WorldPosition position, int empireIndex, GameEntityGUID ownerGUID, XmlReader reader = null)
	{
		if (worldEffectDefinition == null)
		{
			throw new ArgumentNullException("worldEffectDefinition");
		}

		WorldEffect worldEffect = Activator.CreateInstance(worldEffectDefinition.EffectType ?? typeof(WorldEffect)) as WorldEffect;
		if (worldEffect == null)
		{
			Diagnostics.LogError("The world effect type '{0}' of '{1}' is no world effect.", worldEffectDefinition.EffectType, worldEffectDefinition.Name);
			return;
		}

		worldEffect.Initialize(empireIndex, position, ownerGUID, worldEffectDefinition, this);
		if (reader != null)
		{
			worldEffect.ReadXml(reader);
		}
		else
		{
			worldEffect.Activate();
		}

		this.worldEffects.Add(worldEffect);
	}

	public void RemoveWorldEffectFromPosition(WorldPosition position)
	{
		this.RemoveWorldEffects(worldEffect => worldEffect.WorldPosition == position);
	}

	public void RemoveWorldEffectFromOwnerGUID(GameEntityGUID ownerGUID)
	{
		this.RemoveWorldEffects(worldEffect => worldEffect.OwnerGUID == ownerGUID);
	}

	/// <summary>
	/// The descriptors of the FIDS modifier effects that reach the tile (their owner empire
	/// meeting their prerequisites).
	/// </summary>
	public ICollection<SimulationDescriptor> GetFidsModifierDescriptors(WorldPosition position)
	{
		List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
		foreach (WorldEffect worldEffect in this.worldEffects)
		{
			WorldEffectDefinition_FIDSModifier definition = worldEffect.WorldEffectDefinition as WorldEffectDefinition_FIDSModifier;
			if (definition == null || definition.SimulationDescriptors == null || !worldEffect.HasAnEffectOnPosition(position))
			{
				continue;
			}

			foreach (SimulationDescriptor descriptor in definition.SimulationDescriptors)
			{
				if (descriptor != null && !descriptors.Contains(descriptor))
				{
					descriptors.Add(descriptor);
				}
			}
		}

		return descriptors;
	}

	/// <summary>
	/// Gives the district on that tile the descriptors of the FIDS modifier effects that reach it.
	/// A real district is refreshed when it gained any; a proxy (a preview) is left for its
	/// maker to refresh.
	/// </summary>
	public void AddFidsModifierDescriptors(SimulationObject district, WorldPosition worldPosition, bool districtIsProxy)
	{
		if (district == null)
		{
			throw new ArgumentNullException("district");
		}

		bool added = false;
		foreach (SimulationDescriptor descriptor in this.GetFidsModifierDescriptors(worldPosition))
		{
			if (district.Tags.Contains(descriptor.Name))
			{
				continue;
			}

			district.AddDescriptor(descriptor);
			added = true;
		}

		if (added && !districtIsProxy)
		{
			district.Refresh();
		}
	}

	public List<float> GetWorldPositionMovementCostModifiers(WorldPosition worldPosition)
	{
		List<float> modifiers;
		if (!this.PositionMovementCostModifiers.TryGetValue(worldPosition, out modifiers) || modifiers == null)
		{
			return new List<float>();
		}

		return modifiers;
	}

	protected override void Releasing()
	{
		base.Releasing();
		this.worldEffects.Clear();
		this.PositionMovementCostModifiers.Clear();
	}

	private void RemoveWorldEffects(Predicate<WorldEffect> match)
	{
		for (int index = this.worldEffects.Count - 1; index >= 0; index--)
		{
			if (match(this.worldEffects[index]))
			{
				WorldEffect worldEffect = this.worldEffects[index];
				this.worldEffects.RemoveAt(index);
				worldEffect.Deactivate();
			}
		}
	}
}
