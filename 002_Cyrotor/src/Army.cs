/*
 * Represents an army on the world map as a Garrison subclass. It keeps its tile in a shared grid
 * map of armies, along with a travel path, an estimated arrival time and one auto action.
 * Privateers, catspaw and camouflage states live as tags or descriptors on its simulation object,
 * and it tracks the map boosts carried by its units. Setters and toggles report changes through
 * the events below, and most of them call Refresh afterwards. WriteXml emits version 4, and
 * ReadXml also accepts older versions, upgrading their state as it reads. GenerateContext turns
 * the army's properties and tags into a cached pathfinding context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class Army : Garrison, IXmlSerializable, IPathfindingContextProvider, ILineOfSightEntity, IGarrison, IGarrisonWithPosition, IGameEntity, IGameEntityWithLineOfSight, IGameEntityWithWorldPosition, ILockableTarget, IWorldPositionable, IAttributeFeatureProvider, ICategoryProvider, IPropertyEffectFeatureProvider
{
	/// <summary>
	/// Raised by OnArmyAction, and only when the action passed in is not null.
	/// </summary>
	public event EventHandler<ArmyActionEventArgs> ArmyAction;

	public event EventHandler Army_OnMoveStop;

	public event EventHandler CamouflageChange;

	public event EventHandler PrivateersStateChange;

	public event EventHandler SailsChange;

	public event EventHandler<ArmyShiftingFormChangeEventArgs> ShiftingFormChange;

	public event EventHandler<ArmyWorldPathChangeEventArgs> WorldPathChange;

	public event EventHandler<ArmyWorldPositionChangeEventArgs> WorldPositionChange;

	public event EventHandler AutoActionChange;

	public event EventHandler<ArmyMapBoostChangeEventArgs> MapBoostChange;

	public event EventHandler<ArmyUnitsImmolatedEventArgs> Army_OnUnitsImmolated;

	/// <summary>
	/// An army holds one auto action at a time; IsAutoExploring and IsGuarding are both views over
	/// CurrentAutoAction.
	/// </summary>
	public enum AutoActionsEnum
	{
		None,
		AutoExplore,
		Guard
	}

	public static readonly StaticString ReadOnlyCategory = "Army";

	/// <summary>
	/// Starts from the owner's armies infiltration bits when the owner is a major empire, otherwise
	/// from zero. While aspirating, the bits of the empire owning the city in the target's region
	/// are ORed in, unless they equal the army's own empire bits. Example: start 0b0001 and city
	/// owner 0b0100 gives 0b0101.
	/// </summary>
	int ILineOfSightEntity.EmpireInfiltrationBits
	{
		get
		{
			int infiltrationBits = 0;
			if (this.Empire is MajorEmpire)
			{
				infiltrationBits = ((MajorEmpire)this.Empire).ArmiesInfiltrationBits;
			}
			if (this.IsAspirating)
			{
				IGameService gameService = Services.GetService<IGameService>();
				Diagnostics.Assert(gameService != null);
				IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
				Diagnostics.Assert(gameEntityRepositoryService != null);
				IGameEntity aspirateTargetEntity = null;
				if (gameEntityRepositoryService.TryGetValue(this.AspirateTarget, out aspirateTargetEntity))
				{
					PointOfInterest pointOfInterest = aspirateTargetEntity as PointOfInterest;
					if (pointOfInterest.Region.City != null && pointOfInterest.Region.City.Empire != null)
					{
						int bits = pointOfInterest.Region.City.Empire.Bits;
						if (bits != this.Empire.Bits)
						{
							infiltrationBits |= bits;
						}
					}
				}
			}
			return infiltrationBits;
		}
	}

	/// <summary>
	/// Fog is ignored only when the property is strictly greater than zero.
	/// </summary>
	bool ILineOfSightEntity.IgnoreFog
	{
		get
		{
			return base.SimulationObject.GetPropertyValue("IgnoreFog") > 0f;
		}
	}

	/// <summary>
	/// Locked as long as at least one entity GUID is registered through ILockableTarget.Lock.
	/// </summary>
	public bool IsLocked
	{
		get
		{
			return this.lockedByEntities.Count != 0;
		}
	}

	StaticString ICategoryProvider.Category
	{
		get
		{
			return Army.ReadOnlyCategory;
		}
	}

	StaticString ICategoryProvider.SubCategory
	{
		get
		{
			return StaticString.Empty;
		}
	}

	float IAttributeFeatureProvider.GetAttributeValue(StaticString attributeName)
	{
		return base.GetPropertyValue(attributeName);
	}

	/// <summary>
	/// No delta is tracked for attributes, so zero is returned for every name.
	/// </summary>
	float IAttributeFeatureProvider.GetAttributeDelta(StaticString attributeName)
	{
		return 0f;
	}

	SimulationObject IPropertyEffectFeatureProvider.GetSimulationObject()
	{
		return base.SimulationObject;
	}

	/// <summary>
	/// Works as a set of lockers stored as ulong. Locking twice with the same GUID adds it once, so
	/// a single unlock releases it, and unlocking a GUID that was never added changes nothing.
	/// </summary>
	void ILockableTarget.Lock(GameEntityGUID lockedByGuid, bool locked)
	{
		Diagnostics.Assert(lockedByGuid.IsValid);
		if (locked)
		{
			if (!this.lockedByEntities.Contains((ulong)lockedByGuid))
			{
				this.lockedByEntities.Add((ulong)lockedByGuid);
			}
		}
		else
		{
			this.lockedByEntities.Remove((ulong)lockedByGuid);
		}
	}

	/// <summary>
	/// Reads in the same order WriteXml writes: attributes first, then the base garrison, then this
	/// class's elements. Older versions stop before later-version elements and get upgraded
	/// instead.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();
		this.userDefinedName = reader.GetAttribute("UserDefinedName");
		this.Sails = reader.GetAttribute<bool>("Sails");
		this.currentAutoAction = reader.GetAttribute<Army.AutoActionsEnum>("AutoAction");
		this.PillageTarget = (GameEntityGUID)reader.GetAttribute<ulong>("PillageTarget");
		this.AspirateTarget = (GameEntityGUID)reader.GetAttribute<ulong>("AspirateTarget");
		base.ReadXml(reader);
		this.WorldPosition = reader.ReadElementSerializable<WorldPosition>();
		int worldOrientation = reader.ReadElementString<int>("WorldOrientation");
		this.WorldOrientation = (WorldOrientation)worldOrientation;
		this.WorldPath = reader.ReadElementSerializable<WorldPath>("WorldPath");
		// Arrival time is reset to the sentinel used by IsMoving, so a freshly loaded army never
		// reports itself as moving.
		this.EstimatedTimeOfArrival = double.MaxValue;
		// Optional element; when it is absent the property keeps its current value.
		if (reader.IsStartElement("IsFromGlobalQuest"))
		{
			this.IsFromGlobalQuest = reader.ReadElementString<bool>("IsFromGlobalQuest");
		}
		// Armies loaded with sails drop the besieger and defender status descriptors. For saves
		// below version 2 each unit is also re-embarked: transport ships are first switched with
		// false, then every unit with true.
		if (this.Sails)
		{
			if (version < 2)
			{
				foreach (Unit unit in this.Units)
				{
					if (unit.SimulationObject.Tags.Contains(DownloadableContent16.TransportShipUnit))
					{
						unit.SwitchToEmbarkedUnit(false);
					}
					unit.SwitchToEmbarkedUnit(true);
				}
			}
			base.SimulationObject.RemoveDescriptorByName(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName);
			base.SimulationObject.RemoveDescriptorByName(DepartmentOfTheInterior.ArmyStatusDefenderDescriptorName);
		}
		// The original empire index exists only from version 3. Older catspaw armies lose both
		// their catspaw and privateers state rather than keeping an unknown origin.
		if (version >= 3)
		{
			this.CatspawOriginalEmpireIndex = reader.ReadElementString<int>("CatspawOriginalEmpireIndex");
		}
		else if (this.HasCatspaw)
		{
			this.SetCatspaw(false);
			this.SetPrivaters(false);
		}
		// Restores the unsalable ability on standard units the same way SetCatspaw(true) does,
		// keeping any existing reference enabled.
		if (this.HasCatspaw)
		{
			UnitAbilityReference unitAbilityReference = new UnitAbilityReference(UnitAbility.ReadonlyUnsalable, 0);
			for (int i = 0; i < this.StandardUnits.Count; i++)
			{
				Unit.UnitAbilityReferenceCount unitAbilityReferenceCount;
				this.StandardUnits[i].AddUnitAbility(unitAbilityReference, out unitAbilityReferenceCount);
				if (unitAbilityReferenceCount != null)
				{
					unitAbilityReferenceCount.Disabled = false;
				}
			}
		}
		// Version 4 adds the dismantling target, the forge flag and the map boost list. Boost
		// names read here are deduplicated against MapBoostsOnArmy.
		if (version >= 4)
		{
			this.DismantlingDeviceTarget = (GameEntityGUID)reader.ReadElementString<ulong>("DismantlingDeviceTarget");
			this.PortableForgeActive = reader.ReadElementString<bool>("PortableForgeActive");
			if (reader.IsStartElement("MapBoosts"))
			{
				int count = reader.GetAttribute<int>("Count");
				reader.ReadStartElement("MapBoosts");
				for (int j = 0; j < count; j++)
				{
					string boostName = reader.ReadElementString("BoostName");
					if (!this.MapBoostsOnArmy.Contains(boostName))
					{
						this.MapBoostsOnArmy.Add(boostName);
					}
				}
			}
			reader.ReadEndElement("MapBoosts");
		}
	}

	/// <summary>
	/// Writes version 4 and every element that ReadXml expects for that version, in the matching
	/// order. UserDefinedName is written only when non-empty, and ReadXml then gets null for it.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteVersionAttribute(4);
		writer.WriteAttributeString<GameEntityGUID>("GUID", this.GUID);
		if (!string.IsNullOrEmpty(this.userDefinedName))
		{
			writer.WriteAttributeString("UserDefinedName", this.userDefinedName);
		}
		writer.WriteAttributeString<bool>("Sails", this.Sails);
		writer.WriteAttributeString<GameEntityGUID>("PillageTarget", this.PillageTarget);
		writer.WriteAttributeString<GameEntityGUID>("AspirateTarget", this.AspirateTarget);
		writer.WriteAttributeString<Army.AutoActionsEnum>("AutoAction", this.CurrentAutoAction);
		base.WriteXml(writer);
		IXmlSerializable worldPosition = this.WorldPosition;
		writer.WriteElementSerializable<IXmlSerializable>(ref worldPosition);
		writer.WriteElementString<int>("WorldOrientation", (int)this.WorldOrientation);
		WorldPath worldPath = this.WorldPath;
		writer.WriteElementSerializable<WorldPath>("WorldPath", ref worldPath);
		writer.WriteElementString<bool>("IsFromGlobalQuest", this.IsFromGlobalQuest);
		writer.WriteElementString<int>("CatspawOriginalEmpireIndex", this.CatspawOriginalEmpireIndex);
		writer.WriteElementString<ulong>("DismantlingDeviceTarget", (ulong)this.DismantlingDeviceTarget);
		writer.WriteElementString<bool>("PortableForgeActive", this.PortableForgeActive);
		writer.WriteStartElement("MapBoosts");
		writer.WriteAttributeString<int>("Count", this.MapBoostsOnArmy.Count);
		for (int i = 0; i < this.MapBoostsOnArmy.Count; i++)
		{
			writer.WriteElementString("BoostName", this.MapBoostsOnArmy[i]);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Returns one cached context per army, rebuilt only when missing or when the owning empire
	/// changed; otherwise only its movement capacity is refreshed from the units. Properties, Goal
	/// and extra capacities are reapplied on every call, so any state a caller put on the returned
	/// context is overwritten by the next call.
	/// </summary>
	public PathfindingContext GenerateContext()
	{
		if (this.pathfindingContext == null || this.pathfindingContext.Empire != this.Empire)
		{
			this.pathfindingContext = new PathfindingContext(this.guid, this.Empire, this.Units);
		}
		else
		{
			this.pathfindingContext.RefreshMovementCapacity(this.Units);
		}
		this.pathfindingContext.RefreshProperties(base.GetPropertyValue(SimulationProperties.MovementRatio), base.GetPropertyValue(SimulationProperties.MaximumMovement), this.IsPrivateers, this.IsCamouflaged, base.GetPropertyValue(SimulationProperties.MaximumMovementOnLand), base.GetPropertyValue(SimulationProperties.MaximumMovementOnWater));
		this.pathfindingContext.Goal = WorldPosition.Invalid;
		if (base.SimulationObject.Tags.Contains(PathfindingContext.MovementCapacitySailDescriptor))
		{
			this.pathfindingContext.AddMovementCapacity(PathfindingMovementCapacity.Water);
		}
		// Frozen water is added only when the frozen tile global tag is set and no unit at all is
		// seafaring or a transport ship.
		if (SimulationGlobal.GlobalTagsContains(DownloadableContent13.FrozenTile) && !this.IsNavalOrPartiallySo)
		{
			this.pathfindingContext.AddMovementCapacity(PathfindingMovementCapacity.FrozenWater);
		}
		if (this.Hero != null && this.Hero.SimulationObject.Tags.Contains(PathfindingContext.HeroSkillPathfinderDescriptor))
		{
			this.pathfindingContext.AddMovementCapacity(PathfindingMovementCapacity.Crusher);
		}
		if (this.Hero != null && this.Hero.SimulationObject.Tags.Contains(PathfindingContext.HeroSkillLordOfTheSeaDescriptor))
		{
			this.pathfindingContext.AddMovementCapacity(PathfindingMovementCapacity.IgnoreFlotsam);
		}
		// In winter, faster water needs both the empire's season tag and a Water capacity already
		// present, so the order after the sail check matters. The ice capacities need every unit
		// tagged as an ice walker, and an army with no units passes that test.
		if (SimulationGlobal.GlobalTagsContains(Season.ReadOnlyWinter))
		{
			if (this.Empire != null && this.Empire.SimulationObject.Tags.Contains(SeasonEffect.SeasonEffectMovement2) && (this.pathfindingContext.MovementCapacities & PathfindingMovementCapacity.Water) != 0)
			{
				this.pathfindingContext.AddMovementCapacity(PathfindingMovementCapacity.FasterWater);
			}
			bool allUnitsWalkOnIce = true;
			foreach (Unit unit in this.Units)
			{
				if (!unit.SimulationObject.Tags.Contains(DownloadableContent13.MovementCapacityIceWalker))
				{
					allUnitsWalkOnIce = false;
					break;
				}
			}
			if (allUnitsWalkOnIce)
			{
				this.pathfindingContext.AddMovementCapacity(PathfindingMovementCapacity.FrozenRiverSurfer);
				this.pathfindingContext.AddMovementCapacity(PathfindingMovementCapacity.IceWalker);
			}
		}
		return this.pathfindingContext;
	}

	/// <summary>
	/// Other empires see a generic roaming title for privateers, while the owner sees the real
	/// name.
	/// </summary>
	public override string GetLocalizedName(global::Empire empireLooking)
	{
		if (this.IsPrivateers && this.Empire.Index != empireLooking.Index)
		{
			return AgeLocalizer.Instance.LocalizeString("%RoamingArmyTitle");
		}
		return this.LocalizedName;
	}

	/// <summary>
	/// Same rule as the name: other empires see the shared privateers color instead of the owner's
	/// color.
	/// </summary>
	public override Color GetEmpireColor(global::Empire empireLooking)
	{
		if (this.IsPrivateers && this.Empire.Index != empireLooking.Index)
		{
			return Game.PrivateersColor;
		}
		return this.Empire.Color;
	}

	/// <summary>
	/// A cost of zero or less always passes. Otherwise the cost must fit in the remaining points.
	/// Example: maximum 2, spent 1.5, cost 1 gives 1 &gt; 0.5, so a warning is logged and false is
	/// returned.
	/// </summary>
	public bool HasEnoughActionPoint(float cost)
	{
		if (cost > 0f)
		{
			float maximumActionPoints = base.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints);
			float actionPointsSpent = base.GetPropertyValue(SimulationProperties.ActionPointsSpent);
			if (cost > maximumActionPoints - actionPointsSpent)
			{
				Diagnostics.LogWarning("Not enough action points.");
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Catspaw is checked before the naval rule. A naval army is refused only when the science
	/// department exists and no ship technology is researched; everything else falls through to the
	/// base rules.
	/// </summary>
	public override bool IsAcceptingHeroAssignments(out Garrison.IsAcceptingHeroAssignmentReasonsEnum reason)
	{
		if (this.HasCatspaw)
		{
			reason = Garrison.IsAcceptingHeroAssignmentReasonsEnum.IsCatspaw;
			return false;
		}
		if (this.IsNaval)
		{
			DepartmentOfScience departmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();
			if (departmentOfScience != null && !departmentOfScience.HaveResearchedShipTechnology())
			{
				reason = Garrison.IsAcceptingHeroAssignmentReasonsEnum.NoTechnologyShip;
				return false;
			}
		}
		return base.IsAcceptingHeroAssignments(out reason);
	}

	public void OnArmyAction(ArmyAction armyAction, IGameEntityWithWorldPosition target)
	{
		if (armyAction != null && this.ArmyAction != null)
		{
			this.ArmyAction(this, new ArmyActionEventArgs(this, armyAction, target));
		}
	}

	/// <summary>
	/// A still-moving army gets its arrival time set to now, which makes IsMoving false because the
	/// arrival is no longer after Game.Time.
	/// </summary>
	public void OnMoveStop()
	{
		if (this.IsMoving)
		{
			this.EstimatedTimeOfArrival = Game.Time;
		}
		if (this.Army_OnMoveStop != null)
		{
			this.Army_OnMoveStop(this, new EventArgs());
		}
	}

	/// <summary>
	/// The IsCamouflaged flag is stored on every call, but the tag is changed and CamouflageChange
	/// raised only when the tag state actually flips.
	/// </summary>
	public void SetCamouflaged(bool camouflaged)
	{
		this.IsCamouflaged = camouflaged;
		if (camouflaged)
		{
			if (base.SimulationObject.Tags.Contains(Army.TagCamouflaged))
			{
				return;
			}
			base.SimulationObject.Tags.AddTag(Army.TagCamouflaged);
		}
		else
		{
			if (!base.SimulationObject.Tags.Contains(Army.TagCamouflaged))
			{
				return;
			}
			base.SimulationObject.Tags.RemoveTag(Army.TagCamouflaged);
		}
		if (this.CamouflageChange != null)
		{
			this.CamouflageChange(this, new EventArgs());
		}
	}

	/// <summary>
	/// Refuses to act on an army whose empire or simulation object is gone. Giving a hero to a
	/// privateers army turns privateers off through the defense department, and map boosts are
	/// re-aggregated after the hero change.
	/// </summary>
	public override void SetHero(Unit hero)
	{
		if (this.Empire == null || base.SimulationObject == null)
		{
			Diagnostics.LogError("The army as been destroyed: Guid={0}, Name={1}.", new object[]
			{
				this.guid,
				this.LocalizedName
			});
			return;
		}
		base.SetHero(hero);
		if (this.Hero != null && this.IsPrivateers)
		{
			Diagnostics.Assert(this.Empire != null);
			DepartmentOfDefense departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense != null)
			{
				departmentOfDefense.TogglePrivateers(this, false);
			}
		}
		this.CheckMapBoostOnUnits();
	}

	public void SetPillageTarget(GameEntityGUID pointOfInterestGuid)
	{
		this.PillageTarget = pointOfInterestGuid;
	}

	/// <summary>
	/// Adds the descriptor only if the tag is missing and the database has it. Refresh and
	/// PrivateersStateChange still run on every call, even when nothing changed.
	/// </summary>
	public void SetPrivaters(bool state)
	{
		if (state)
		{
			if (!base.SimulationObject.Tags.Contains(Army.ReadOnlyPrivateers))
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(true);
				SimulationDescriptor descriptor;
				if (database.TryGetValue(Army.ReadOnlyPrivateers, out descriptor))
				{
					base.AddDescriptor(descriptor, false);
				}
			}
		}
		else
		{
			base.RemoveDescriptorByName(Army.ReadOnlyPrivateers);
		}
		this.Refresh(false);
		if (this.PrivateersStateChange != null)
		{
			this.PrivateersStateChange(this, new EventArgs());
		}
	}

	/// <summary>
	/// Uses the same descriptor pattern as SetPrivaters. Every standard unit also gains or loses
	/// the unsalable ability, and a newly added reference is kept enabled. No event is raised for
	/// this state.
	/// </summary>
	public void SetCatspaw(bool state)
	{
		if (state)
		{
			if (!base.SimulationObject.Tags.Contains(Army.ReadOnlyCatspaw))
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(true);
				SimulationDescriptor descriptor;
				if (database.TryGetValue(Army.ReadOnlyCatspaw, out descriptor))
				{
					base.AddDescriptor(descriptor, false);
				}
			}
		}
		else
		{
			base.RemoveDescriptorByName(Army.ReadOnlyCatspaw);
		}
		UnitAbilityReference unitAbilityReference = new UnitAbilityReference(UnitAbility.ReadonlyUnsalable, 0);
		for (int i = 0; i < this.StandardUnits.Count; i++)
		{
			if (state)
			{
				Unit.UnitAbilityReferenceCount unitAbilityReferenceCount;
				this.StandardUnits[i].AddUnitAbility(unitAbilityReference, out unitAbilityReferenceCount);
				if (unitAbilityReferenceCount != null)
				{
					unitAbilityReferenceCount.Disabled = false;
				}
			}
			else
			{
				this.StandardUnits[i].RemoveUnitAbility(unitAbilityReference);
			}
		}
		this.Refresh(false);
	}

	/// <summary>
	/// Toggles sails for a naval army: on when sails are off and not every unit is seafaring, off
	/// when sails are on and every unit is seafaring. A non-naval army is forced off. SailsChange
	/// can fire twice, once inside SetSails(bool) and once here. Returns the resulting state.
	/// </summary>
	public bool SetSails()
	{
		if (this.IsNaval)
		{
			if (this.Sails && this.IsSeafaring)
			{
				this.SetSails(false);
			}
			else if (!this.Sails && !this.IsSeafaring)
			{
				this.SetSails(true);
			}
		}
		else if (this.Sails)
		{
			this.SetSails(false);
		}
		if (this.IsNavalOrPartiallySo && this.SailsChange != null)
		{
			this.SailsChange(this, new EventArgs());
		}
		return this.Sails;
	}

	public void SetSails(bool active)
	{
		this.Sails = active;
		if (this.SailsChange != null)
		{
			this.SailsChange(this, new EventArgs());
		}
	}

	public void ShiftingFormHasChange(bool isForceShift)
	{
		if (this.ShiftingFormChange != null)
		{
			this.ShiftingFormChange(this, new ArmyShiftingFormChangeEventArgs(isForceShift));
		}
	}

	/// <summary>
	/// Both values are stored before WorldPathChange is raised, so handlers read the new path and
	/// arrival time.
	/// </summary>
	public void SetWorldPathWithEstimatedTimeOfArrival(WorldPath worldPath, double estimatedTimeOfArrival)
	{
		this.WorldPath = worldPath;
		this.EstimatedTimeOfArrival = estimatedTimeOfArrival;
		if (this.WorldPathChange != null)
		{
			this.WorldPathChange(this, new ArmyWorldPathChangeEventArgs(this, this.WorldPath, estimatedTimeOfArrival));
		}
	}

	/// <summary>
	/// Goes through the WorldPosition setter, which moves the army in the armies map and raises
	/// WorldPositionChange. The arrival time passed in is not stored here.
	/// </summary>
	public void SetWorldPositionWithEstimatedTimeOfArrival(WorldPosition worldPosition, double estimatedTimeOfArrival)
	{
		if (this.WorldPosition != worldPosition)
		{
			this.WorldPosition = worldPosition;
		}
	}

	/// <summary>
	/// Writes the field directly, so the setter's event is not reused. The arrival time becomes
	/// Game.Time + 1, keeping IsMoving true until that time. Any path is cleared, and the change
	/// event carries the teleport flag set to true.
	/// </summary>
	public void SetWorldPositionAndTeleport(WorldPosition worldPosition)
	{
		if (this.worldPosition != worldPosition)
		{
			WorldPosition previousWorldPosition = this.WorldPosition;
			this.worldPosition = worldPosition;
			this.EstimatedTimeOfArrival = Game.Time + 1.0;
			if (this.WorldPath != null)
			{
				this.WorldPath = null;
			}
			this.OnWorldPositionChange(previousWorldPosition, this.worldPosition);
			if (this.WorldPositionChange != null)
			{
				this.WorldPositionChange(this, new ArmyWorldPositionChangeEventArgs(this, this.WorldPosition, true));
			}
		}
	}

	/// <summary>
	/// Reacts only to a colonization whose city lies in the same region as this army. It notifies
	/// visibility for the city's empire, then adds the "MantaApprovalBonus" descriptor to the city
	/// and refreshes it, provided the descriptor exists.
	/// </summary>
	public void UpdateAspirateDescriptors_OnColonizationEventRaise(object sender, EventRaiseEventArgs eventArgs)
	{
		EventColonize eventColonize = eventArgs.RaisedEvent as EventColonize;
		if (eventColonize == null || eventColonize.City == null || this.Empire == null)
		{
			return;
		}
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(worldPositionningService != null);
		IVisibilityService visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
		Diagnostics.Assert(visibilityService != null);
		Region region = worldPositionningService.GetRegion(this.worldPosition);
		if (region == null || eventColonize.City.Region != region)
		{
			return;
		}
		visibilityService.NotifyVisibilityHasChanged(eventColonize.City.Empire);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (database == null)
		{
			return;
		}
		SimulationDescriptor descriptor;
		if (database.TryGetValue("MantaApprovalBonus", out descriptor))
		{
			eventColonize.City.AddDescriptor(descriptor, false);
			eventColonize.City.Refresh(false);
		}
	}

	/// <summary>
	/// The army's tile in the armies map is cleared only on a disposing call, while the map
	/// reference, GUID and boost list are reset on every call.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		if (disposing && this.armiesMap != null)
		{
			this.armiesMap.SetValue(this.worldPosition, null);
		}
		this.armiesMap = null;
		this.guid = GameEntityGUID.Zero;
		this.MapBoostsOnArmy.Clear();
	}

	/// <summary>
	/// Handles Refreshed: line of sight is marked dirty only when the rounded vision range or
	/// height differs from the last seen value, which is then remembered.
	/// </summary>
	private void Army_Refreshed(object sender)
	{
		int lineOfSightVisionRange = this.LineOfSightVisionRange;
		if (lineOfSightVisionRange != this.lastLineOfSightRange)
		{
			this.LineOfSightDirty = true;
			this.lastLineOfSightRange = lineOfSightVisionRange;
		}
		int lineOfSightVisionHeight = this.LineOfSightVisionHeight;
		if (lineOfSightVisionHeight != this.lastLineOfSightHeight)
		{
			this.LineOfSightDirty = true;
			this.lastLineOfSightHeight = lineOfSightVisionHeight;
		}
	}

	private void OnAutoActionChange(Army.AutoActionsEnum autoAction)
	{
		if (this.AutoActionChange != null)
		{
			this.AutoActionChange(this, new EventArgs());
		}
	}

	/// <summary>
	/// Fetches the armies grid map lazily on first use. It clears the old tile when that tile is
	/// valid and takes the new tile even if another army holds it, logging a warning. It then
	/// resets the tower flags, dirties line of sight and lets weather react to the move.
	/// </summary>
	private void OnWorldPositionChange(WorldPosition lastPosition, WorldPosition newPosition)
	{
		if (this.armiesMap == null)
		{
			IGameService service = Services.GetService<IGameService>();
			global::Game game = service.Game as global::Game;
			this.armiesMap = (game.World.Atlas.GetMap(WorldAtlas.Maps.Armies) as Cyrotor.Utilities.Maps.GridMap<Army>);
			Diagnostics.Assert(this.armiesMap != null);
		}
		if (lastPosition.IsValid)
		{
			this.armiesMap.SetValue(lastPosition, null);
		}
		Diagnostics.Assert(this.armiesMap.GetValue(newPosition) == null);
		if (this.armiesMap.GetValue(newPosition) != null)
		{
			Diagnostics.LogWarning("Army (guid: {0}) entering tile {1} that is already occupied by another army (guid: {2}).", new object[]
			{
				this.GUID,
				newPosition.ToString(),
				this.armiesMap.GetValue(newPosition).GUID
			});
		}
		this.armiesMap.SetValue(newPosition, this);
		this.HasBeenHitByTower = false;
		this.HasBeenHealedByTower = false;
		this.LineOfSightDirty = true;
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null && gameService.Game != null);
		IWeatherService weatherService = gameService.Game.Services.GetService<IWeatherService>();
		if (weatherService != null)
		{
			weatherService.UpdateWeatherEffectsOnArmyWorldPositionChange(this, lastPosition, newPosition);
		}
	}

	/// <summary>
	/// Each unit change re-aggregates map boosts, which can raise MapBoostChange and ends with a
	/// Refresh.
	/// </summary>
	public override void AddUnit(global::Unit unit)
	{
		base.AddUnit(unit);
		this.CheckMapBoostOnUnits();
	}

	public override bool RemoveUnit(global::Unit unit)
	{
		bool result = base.RemoveUnit(unit);
		this.CheckMapBoostOnUnits();
		return result;
	}

	public override bool RemoveUnit(GameEntityGUID guid)
	{
		bool result = base.RemoveUnit(guid);
		this.CheckMapBoostOnUnits();
		return result;
	}

	/// <summary>
	/// Collects the distinct boost names from units that have a map boost and refreshes those
	/// units. Names new to the army are announced with Add and appended. Additions run first, so
	/// the army list can only be longer than the unit list when stale names remain. Example: army
	/// [A,B] and units [A,C] gives army [A,B,C]; 3 &gt; 2, so B is announced with Remove and
	/// dropped. The removal loop runs backwards so removing an entry does not skip the next one.
	/// </summary>
	public void CheckMapBoostOnUnits()
	{
		if (this.Units == null)
		{
			return;
		}
		List<string> unitBoostNames = new List<string>();
		foreach (Unit unit in this.Units)
		{
			if (unit.HasMapBoost)
			{
				for (int i = 0; i < unit.AppliedBoosts.Count; i++)
				{
					if (!unitBoostNames.Contains((string)unit.AppliedBoosts[i]))
					{
						unitBoostNames.Add((string)unit.AppliedBoosts[i]);
					}
				}
				unit.Refresh(false);
			}
		}
		for (int j = 0; j < unitBoostNames.Count; j++)
		{
			if (!this.MapBoostsOnArmy.Contains(unitBoostNames[j]))
			{
				MapBoostInfo mapBoostInfo = new MapBoostInfo(unitBoostNames[j], MapBoostChangeAction.Add);
				if (this.MapBoostChange != null)
				{
					this.MapBoostChange(this, new ArmyMapBoostChangeEventArgs(this, mapBoostInfo));
				}
				this.MapBoostsOnArmy.Add(unitBoostNames[j]);
			}
		}
		if (this.MapBoostsOnArmy.Count > unitBoostNames.Count)
		{
			for (int k = this.MapBoostsOnArmy.Count - 1; k >= 0; k--)
			{
				if (!unitBoostNames.Contains(this.MapBoostsOnArmy[k]))
				{
					MapBoostInfo mapBoostInfo = new MapBoostInfo(this.MapBoostsOnArmy[k], MapBoostChangeAction.Remove);
					if (this.MapBoostChange != null)
					{
						this.MapBoostChange(this, new ArmyMapBoostChangeEventArgs(this, mapBoostInfo));
					}
					this.MapBoostsOnArmy.Remove(this.MapBoostsOnArmy[k]);
				}
			}
		}
		this.Refresh(false);
	}

	public void NotifyUnitsImmolated(bool value)
	{
		if (this.Army_OnUnitsImmolated != null)
		{
			this.Army_OnUnitsImmolated(this, new ArmyUnitsImmolatedEventArgs(this, value));
		}
	}

	/// <summary>
	/// Shared grid with one army per tile; looked up lazily in OnWorldPositionChange and cleared on
	/// Dispose.
	/// </summary>
	private Cyrotor.Utilities.Maps.GridMap<Army> armiesMap;

	/// <summary>
	/// Vision range and height from the last refresh, compared in Army_Refreshed to detect changes.
	/// </summary>
	private int lastLineOfSightRange;

	private int lastLineOfSightHeight;

	private List<ulong> lockedByEntities = new List<ulong>();

	private GameEntityGUID guid;

	private string userDefinedName;

	public static readonly StaticString ReadOnlyPrivateers = "Privateers";

	public static readonly StaticString ReadOnlyCatspaw = "Catspaw";

	public static readonly StaticString TagCamouflaged = new StaticString("Camouflaged");

	/// <summary>
	/// Starts invalid, so the first placement does not clear any tile in the armies map.
	/// </summary>
	private WorldPosition worldPosition = WorldPosition.Invalid;

	private PathfindingContext pathfindingContext;

	private Army.AutoActionsEnum currentAutoAction;

	/// <summary>
	/// double.MaxValue means no arrival is pending; IsMoving treats that sentinel as not moving.
	/// </summary>
	public double EstimatedTimeOfArrival
	{
		get;
		private set;
	}

	/// <summary>
	/// AutoActionChange is raised only when the value actually changes.
	/// </summary>
	public Army.AutoActionsEnum CurrentAutoAction
	{
		get
		{
			return this.currentAutoAction;
		}
		set
		{
			if (this.currentAutoAction != value)
			{
				this.currentAutoAction = value;
				this.OnAutoActionChange(this.currentAutoAction);
			}
		}
	}

	public GameEntityGUID DismantlingDeviceTarget
	{
		get;
		set;
	}

	public override GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}

	public bool HasBeenHitByTower
	{
		get;
		set;
	}

	public bool HasBeenHealedByTower
	{
		get;
		set;
	}

	public bool IsAbleToMove
	{
		get
		{
			return !this.IsLocked;
		}
	}

	/// <summary>
	/// Setting false clears the action only when it is AutoExplore, so it never cancels Guard.
	/// IsGuarding mirrors this.
	/// </summary>
	public bool IsAutoExploring
	{
		get
		{
			return this.CurrentAutoAction == Army.AutoActionsEnum.AutoExplore;
		}
		set
		{
			if (value)
			{
				this.CurrentAutoAction = Army.AutoActionsEnum.AutoExplore;
			}
			else if (this.CurrentAutoAction == Army.AutoActionsEnum.AutoExplore)
			{
				this.CurrentAutoAction = Army.AutoActionsEnum.None;
			}
		}
	}

	public bool IsBombarding
	{
		get
		{
			return base.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusSeafaringBesiegerDescriptorName);
		}
	}

	public bool IsCamouflaged
	{
		get;
		set;
	}

	/// <summary>
	/// True only when the target GUID is valid and the terraform device repository still holds that
	/// device.
	/// </summary>
	public bool IsDismantlingDevice
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			ITerraformDeviceRepositoryService terraformDeviceRepositoryService = gameService.Game.Services.GetService<ITerraformDeviceRepositoryService>();
			return this.DismantlingDeviceTarget.IsValid && terraformDeviceRepositoryService[this.DismantlingDeviceTarget] != null;
		}
	}

	public bool IsFromGlobalQuest
	{
		get;
		set;
	}

	public bool IsGuarding
	{
		get
		{
			return this.CurrentAutoAction == Army.AutoActionsEnum.Guard;
		}
		set
		{
			if (value)
			{
				this.CurrentAutoAction = Army.AutoActionsEnum.Guard;
			}
			else if (this.CurrentAutoAction == Army.AutoActionsEnum.Guard)
			{
				this.CurrentAutoAction = Army.AutoActionsEnum.None;
			}
		}
	}

	/// <summary>
	/// The sentinel check comes first so an army with no pending arrival is never compared against
	/// the game time. Otherwise the army is moving while its arrival lies after Game.Time.
	/// </summary>
	public bool IsMoving
	{
		get
		{
			if (Math.Abs(this.EstimatedTimeOfArrival - double.MaxValue) < double.Epsilon)
			{
				return false;
			}
			return this.EstimatedTimeOfArrival > Game.Time;
		}
	}

	public bool IsPillaging
	{
		get
		{
			return this.PillageTarget.IsValid;
		}
	}

	public bool IsAspirating
	{
		get
		{
			return this.AspirateTarget.IsValid;
		}
	}

	public bool IsPrivateers
	{
		get
		{
			return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Army.ReadOnlyPrivateers);
		}
	}

	public bool HasCatspaw
	{
		get
		{
			return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Army.ReadOnlyCatspaw);
		}
	}

	public int CatspawOriginalEmpireIndex
	{
		get;
		set;
	}

	/// <summary>
	/// Every unit must carry the Fomorian affinity tag; an army with no units counts as Fomorian.
	/// </summary>
	public bool IsFomorian
	{
		get
		{
			using (IEnumerator<Unit> enumerator = this.Units.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (!enumerator.Current.SimulationObject.Tags.Contains("AffinityFomorians"))
					{
						return false;
					}
				}
			}
			return true;
		}
	}

	public bool IsSolitary
	{
		get
		{
			// Solitary means exactly one unit, and whichever of hero or standard unit is present
			// must carry the solitary tag. The standard unit is read at index 0 only when
			// StandardUnits is not empty.
			return this.UnitsCount == 1 && (this.Hero == null || this.Hero.UnitDesign.Tags.Contains(DownloadableContent9.TagSolitary)) && (this.StandardUnits == null || this.StandardUnits.Count == 0 || this.StandardUnits[0].UnitDesign.Tags.Contains(DownloadableContent9.TagSolitary));
		}
	}

	/// <summary>
	/// Every unit must be seafaring or a transport ship, and at least one unit is required.
	/// Example: one seafaring unit plus one transport gives IsNaval true but IsSeafaring false.
	/// </summary>
	public bool IsNaval
	{
		get
		{
			int unitCount = 0;
			foreach (Unit unit in this.Units)
			{
				if (!unit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit) && !unit.SimulationObject.Tags.Contains(DownloadableContent16.TransportShipUnit))
				{
					return false;
				}
				unitCount++;
			}
			return unitCount > 0;
		}
	}

	/// <summary>
	/// True as soon as any single unit is seafaring or a transport ship.
	/// </summary>
	public bool IsNavalOrPartiallySo
	{
		get
		{
			foreach (Unit unit in this.Units)
			{
				if (unit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit) || unit.SimulationObject.Tags.Contains(DownloadableContent16.TransportShipUnit))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Every unit must be seafaring, and transports do not count; an empty army returns true.
	/// </summary>
	public bool IsSeafaring
	{
		get
		{
			foreach (Unit unit in this.Units)
			{
				if (!unit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit))
				{
					return false;
				}
			}
			return true;
		}
	}

	public bool PortableForgeActive
	{
		get;
		set;
	}

	public List<string> MapBoostsOnArmy
	{
		get;
		private set;
	}

	public LineOfSightData LineOfSightData
	{
		get;
		set;
	}

	public bool LineOfSightActive
	{
		get;
		set;
	}

	/// <summary>
	/// The simulation property is rounded to the nearest integer; the two properties below are
	/// rounded the same way.
	/// </summary>
	public int LineOfSightDetectionRange
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.DetectionRange));
		}
	}

	public bool LineOfSightDirty
	{
		get;
		set;
	}

	public int LineOfSightVisionRange
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.VisionRange));
		}
	}

	public int LineOfSightVisionHeight
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.VisionHeight));
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	public string ClientLocalizedName
	{
		get;
		set;
	}

	/// <summary>
	/// Precedence is the user-defined name, then the client-provided name, then the localized base
	/// name prefixed with "%".
	/// </summary>
	public override string LocalizedName
	{
		get
		{
			if (!string.IsNullOrEmpty(this.userDefinedName))
			{
				return this.userDefinedName;
			}
			if (!string.IsNullOrEmpty(this.ClientLocalizedName))
			{
				return this.ClientLocalizedName;
			}
			return AgeLocalizer.Instance.LocalizeString("%" + base.Name);
		}
	}

	public bool Sails
	{
		get;
		private set;
	}

	public GameEntityGUID PillageTarget
	{
		get;
		private set;
	}

	public GameEntityGUID AspirateTarget
	{
		get;
		set;
	}

	[System.Xml.Serialization.XmlElement(ElementName = "UserDefinedName")]
	public string UserDefinedName
	{
		get
		{
			return this.userDefinedName;
		}
		set
		{
			this.userDefinedName = value;
		}
	}

	public WorldOrientation WorldOrientation
	{
		get;
		set;
	}

	public WorldPath WorldPath
	{
		get;
		private set;
	}

	/// <summary>
	/// Private setter: on a real change it updates the armies map through OnWorldPositionChange
	/// before raising WorldPositionChange.
	/// </summary>
	public WorldPosition WorldPosition
	{
		get
		{
			return this.worldPosition;
		}
		private set
		{
			if (this.worldPosition != value)
			{
				WorldPosition lastPosition = this.worldPosition;
				this.worldPosition = value;
				this.OnWorldPositionChange(lastPosition, this.worldPosition);
				if (this.WorldPositionChange != null)
				{
					this.WorldPositionChange(this, new ArmyWorldPositionChangeEventArgs(this, this.worldPosition));
				}
			}
		}
	}

	/// <summary>
	/// Privateers use global visibility accessibility, while every other army uses standard
	/// accessibility.
	/// </summary>
	public VisibilityController.VisibilityAccessibility VisibilityAccessibilityLevel
	{
		get
		{
			if (this.IsPrivateers)
			{
				return VisibilityController.VisibilityAccessibility.GlobalVisibilityIndependent;
			}
			return VisibilityController.VisibilityAccessibility.StandardVisibilityIndependent;
		}
	}

	/// <summary>
	/// The GUID must be non-zero and forms the simulation name "Army#" plus the GUID. The last line
	/// of sight values are seeded from the current properties, and Army_Refreshed is subscribed so
	/// later property changes can dirty line of sight.
	/// </summary>
	public Army(GameEntityGUID guid) : base(new StaticString("Army#" + guid))
	{
		Diagnostics.Assert(guid != GameEntityGUID.Zero, "Game entity GUID is null.");
		this.guid = guid;
		this.WorldOrientation = WorldOrientation.East;
		this.DismantlingDeviceTarget = GameEntityGUID.Zero;
		this.lastLineOfSightRange = this.LineOfSightVisionRange;
		this.lastLineOfSightHeight = this.LineOfSightVisionHeight;
		this.LineOfSightDirty = true;
		this.LineOfSightActive = true;
		this.IsFromGlobalQuest = false;
		this.HasBeenHitByTower = false;
		this.HasBeenHealedByTower = false;
		this.MapBoostsOnArmy = new List<string>();
		base.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Army_Refreshed);
	}

	/// <summary>
	/// Sets only a zero GUID. None of the other constructor's setup runs here, so MapBoostsOnArmy
	/// and the Refreshed subscription are not created.
	/// </summary>
	protected Army()
	{
		this.guid = GameEntityGUID.Zero;
	}
}
