/*
 * Wraps a Unit for one battle encounter by building a flat copy of its simulation object with
 * movement-capacity descriptors and the "ClassBattleUnit" descriptor added, then sending property
 * reads and writes to that copy while it exists. AnalyseRoundReport replays a round's critical
 * instructions in order. Simulation changes go to the copy of whichever encounter unit each
 * instruction names, and position, target and spawn changes go to this unit.
 * ApplyBattleSimulationModification writes the copy's sealed properties back to the real unit and
 * drops the copy, after which reads fall back to the unit itself. Descriptor and property edits
 * raise SimulationPropertyChanged with before/after values unless told to stay silent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using UnityEngine;

/// <summary>
/// Also acts as a line-of-sight source: vision range and height are fixed at construction, and the
/// position changes as spawn, move, teleport and position instructions arrive.
/// </summary>
public class EncounterUnit : IDisposable, ILineOfSightEntity, IWorldPositionable
{
	/// <summary>
	/// Current-round effects; emptied at the start of each AnalyseRoundReport.
	/// </summary>
	private readonly List<ActiveBattleEffect> activeBattleEffects;

	private readonly List<ActiveBattleAction> activeBattleActions;

	/// <summary>
	/// Holds the actions of the round before, copied from activeBattleActions just before
	/// AnalyseRoundReport clears it.
	/// </summary>
	private readonly List<ActiveBattleAction> lastActiveBattleActions;

	/// <summary>
	/// Scratch list reused by InitUnitDuplicatedSimulationObject to gather movement-capacity
	/// descriptors; cleared before each fill.
	/// </summary>
	private List<SimulationDescriptor> descriptors;

	public event EventHandler<BattleTargetingStrategyChangeEventArgs> BattleTargetingStrategyChange;

	public event EventHandler<EncounterUnitSpawnEventArgs> EncounterUnitSpawn;

	public event EventHandler<EncounterUnitTargetingIntentionChangedEventArgs> TargetingIntentionChanged;

	public event EventHandler<EncounterUnitPropertyChangedEventArgs> SimulationPropertyChanged;

	/// <summary>
	/// Bit flags, so one value can hold several kinds; GetAvailableTargetTypes always includes
	/// Position and may OR in Ally and Enemy.
	/// </summary>
	[Flags]
	public enum TargetType
	{
		Ally = 1,
		Enemy = 2,
		Position = 4
	}

	/// <summary>
	/// Set in the constructor and used to resolve descriptor names in AddDescriptor,
	/// RemoveDescriptor and replayed descriptor instructions.
	/// </summary>
	[Database]
	private IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }

	/// <summary>
	/// Returns a read-only wrapper over the live list, so later changes to the list show through
	/// it.
	/// </summary>
	public ReadOnlyCollection<ActiveBattleEffect> ActiveBattleEffects
	{
		get
		{
			Diagnostics.Assert(activeBattleEffects != null);
			return activeBattleEffects.AsReadOnly();
		}
	}

	public ReadOnlyCollection<ActiveBattleAction> ActiveBattleActions
	{
		get
		{
			Diagnostics.Assert(activeBattleActions != null);
			return activeBattleActions.AsReadOnly();
		}
	}

	public TargetType AvailableTargetFlags { get; private set; }

	/// <summary>
	/// Reads the real unit rather than the battle copy, then rounds, so a stored 1.0 gives true and
	/// 0.4 gives false.
	/// </summary>
	public bool CanPlayBattleRound => Mathf.RoundToInt(Unit.GetPropertyValue(SimulationProperties.CanPlayBattleRound)) > 0;

	public Contender Contender { get; internal set; }

	public Empire Empire => Contender.Empire;

	public bool IsOnBattlefield { get; set; }

	/// <summary>
	/// Goes through GetPropertyValue, so it reads the battle copy while one exists; any counter
	/// above zero counts.
	/// </summary>
	public bool IsMindControlled => GetPropertyValue(SimulationProperties.MindControlCounter) > 0f;

	public ReadOnlyCollection<ActiveBattleAction> LastActiveBattleActions
	{
		get
		{
			Diagnostics.Assert(lastActiveBattleActions != null);
			return lastActiveBattleActions.AsReadOnly();
		}
	}

	public bool LineOfSightActive { get; set; }

	public LineOfSightData LineOfSightData { get; set; }

	public int LineOfSightDetectionRange => 1;

	public bool LineOfSightDirty { get; set; }

	public int LineOfSightVisionRange { get; private set; }

	public int LineOfSightVisionHeight { get; private set; }

	public StaticString Strategy { get; private set; }

	public WorldPosition TargetedPosition { get; private set; }

	public Unit Unit { get; private set; }

	public UnitSnapShot UnitCurrentSnapshot { get; private set; }

	public SimulationObject UnitDuplicatedSimulationObject { get; private set; }

	public VisibilityController.VisibilityAccessibility VisibilityAccessibilityLevel => VisibilityController.VisibilityAccessibility.Public;

	public WorldPosition WorldPosition { get; set; }

	int ILineOfSightEntity.EmpireInfiltrationBits => 0;

	bool ILineOfSightEntity.IgnoreFog => false;

	/// <summary>
	/// Order matters: Unit must be set before InitAvailableTargets and the copy setup read it, and
	/// the copy must exist before the first snapshot so that snapshot holds battle values.
	/// </summary>
	public EncounterUnit(Unit unit, Contender contender, int visionRange, int visionHeight)
	{
		activeBattleEffects = new List<ActiveBattleEffect>();
		activeBattleActions = new List<ActiveBattleAction>();
		lastActiveBattleActions = new List<ActiveBattleAction>();
		descriptors = new List<SimulationDescriptor>();
		Diagnostics.Assert(unit != null);
		Diagnostics.Assert(contender != null);
		Diagnostics.Assert(contender.Empire != null);
		Unit = unit;
		Contender = contender;
		LineOfSightVisionRange = visionRange;
		LineOfSightVisionHeight = visionHeight;
		// Starts flagged dirty; SpawnUnit and move, teleport or spawn instructions set the flag
		// again whenever the position changes.
		LineOfSightDirty = true;
		LineOfSightActive = true;
		SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		InitAvailableTargets();
		Strategy = Contender.Strategy;
		InitUnitDuplicatedSimulationObject(unit);
		UnitCurrentSnapshot = CreateUnitSnapShot(null);
	}

	/// <summary>
	/// Runs the same cleanup as Dispose when the object is collected without having been disposed.
	/// </summary>
	~EncounterUnit()
	{
		Dispose(disposing: false);
	}

	/// <summary>
	/// Gathers every battle action the unit can use: from each known ability, from that ability's
	/// entry at the unit's level, and from the body's battle parameters. A unit with no body
	/// definition or no body battle parameters gets Position only, even if its abilities list
	/// actions.
	/// </summary>
	public static TargetType GetAvailableTargetTypes(Unit unit)
	{
		TargetType targetType = TargetType.Position;
		if (unit.UnitDesign.UnitBodyDefinition == null)
		{
			return targetType;
		}
		List<XmlNamedReference> battleActionReferences = new List<XmlNamedReference>();
		UnitAbilityReference[] abilities = unit.GetAbilities();
		IDatabase<UnitAbility> database = Databases.GetDatabase<UnitAbility>(false);
		for (int i = 0; i < abilities.Length; i++)
		{
			UnitAbility ability = null;
			int level = abilities[i].Level;
			if (database.TryGetValue(abilities[i].Name, out ability))
			{
				if (ability.BattleActionUnitReferences != null)
				{
					battleActionReferences.AddRange(ability.BattleActionUnitReferences);
				}
				// The level indexes AbilityLevels, so levels such as -1 or one equal to the array
				// length are skipped instead of indexed.
				if (ability.AbilityLevels != null && level >= 0 && level < ability.AbilityLevels.Length && ability.AbilityLevels[level].BattleActionUnitReferences != null)
				{
					battleActionReferences.AddRange(ability.AbilityLevels[level].BattleActionUnitReferences);
				}
			}
		}
		if (unit.UnitDesign.UnitBodyDefinition.UnitBodyBattleParameters == null)
		{
			return targetType;
		}
		battleActionReferences.AddRange(unit.UnitDesign.UnitBodyDefinition.UnitBodyBattleParameters.BattleActionUnitReferences);
		if (battleActionReferences.Count <= 0)
		{
			return targetType;
		}
		IDatabase<BattleAction> battleActionDatabase = Databases.GetDatabase<BattleAction>(false);
		for (int j = 0; j < battleActionReferences.Count; j++)
		{
			BattleAction battleAction = null;
			XmlNamedReference xmlNamedReference = battleActionReferences[j];
			Diagnostics.Assert(battleActionDatabase != null, "this.battleActionDatabase != null");
			// References that do not resolve in the action database are skipped.
			if (!battleActionDatabase.TryGetValue(xmlNamedReference, out battleAction))
			{
				continue;
			}
			if (battleAction is BattleActionUnit battleActionUnit)
			{
				float shiftingForm = unit.SimulationObject.GetPropertyValue("ShiftingForm");
				// A negative ShiftingForm on the action means any form; for a unit in form 2,
				// actions with -1 or 2 count and one with 1 does not.
				if (battleActionUnit.ShiftingForm < 0 || battleActionUnit.ShiftingForm == shiftingForm)
				{
					// Because of the else-if, an action flagged both Attack and Support
					// contributes Enemy only.
					if ((battleActionUnit.Type & BattleActionUnit.ActionType.Attack) != 0)
					{
						targetType |= TargetType.Enemy;
					}
					else if ((battleActionUnit.Type & BattleActionUnit.ActionType.Support) != 0)
					{
						targetType |= TargetType.Ally;
					}
				}
			}
		}
		return targetType;
	}

	/// <summary>
	/// Does nothing once the battle copy is gone or when the name is unknown. With modifiers
	/// present and silent false, each modifier's target property is sampled before and after; a
	/// modifier taking Health from 80 to 100 reports diff 20 and new value 100, not critical.
	/// </summary>
	public void AddDescriptor(StaticString descriptorName, bool silent = false)
	{
		if (UnitDuplicatedSimulationObject != null && SimulationDescriptorDatabase.TryGetValue(descriptorName, out var descriptor))
		{
			if (silent || descriptor.SimulationModifierDescriptors == null)
			{
				UnitDuplicatedSimulationObject.AddDescriptor(descriptor);
				UnitDuplicatedSimulationObject.Refresh();
				return;
			}
			// Values are stored in modifier order so index j below matches i here; a property
			// targeted by two modifiers is reported twice with the same numbers.
			List<float> previousValues = new List<float>(descriptor.SimulationModifierDescriptors.Length);
			for (int i = 0; i < descriptor.SimulationModifierDescriptors.Length; i++)
			{
				previousValues.Add(UnitDuplicatedSimulationObject.GetPropertyValue(descriptor.SimulationModifierDescriptors[i].TargetPropertyName));
			}
			UnitDuplicatedSimulationObject.AddDescriptor(descriptor);
			UnitDuplicatedSimulationObject.Refresh();
			for (int j = 0; j < descriptor.SimulationModifierDescriptors.Length; j++)
			{
				float currentValue = UnitDuplicatedSimulationObject.GetPropertyValue(descriptor.SimulationModifierDescriptors[j].TargetPropertyName);
				float diffValue = currentValue - previousValues[j];
				OnSimulationPropertyChanged(descriptor.SimulationModifierDescriptors[j].TargetPropertyName, diffValue, currentValue, false);
			}
		}
	}

	/// <summary>
	/// Throws on a null report. Moves current actions into lastActiveBattleActions, clears both
	/// current lists, replays each critical instruction in order, then updates the existing
	/// snapshot in place rather than making a new one.
	/// </summary>
	public void AnalyseRoundReport(int roundIndex, RoundUnitReport roundUnitReport)
	{
		if (roundUnitReport == null)
		{
			throw new ArgumentNullException("roundUnitReport");
		}
		Diagnostics.Assert(activeBattleEffects != null);
		Diagnostics.Assert(activeBattleActions != null);
		Diagnostics.Assert(lastActiveBattleActions != null);
		// The copy must happen before the clear below, or the previous round's actions would be
		// lost.
		lastActiveBattleActions.Clear();
		lastActiveBattleActions.AddRange(activeBattleActions);
		activeBattleEffects.Clear();
		activeBattleActions.Clear();
		Diagnostics.Assert(roundUnitReport.CriticalInstructions != null);
		for (int i = 0; i < roundUnitReport.CriticalInstructions.Count; i++)
		{
			IUnitReportInstruction instruction = roundUnitReport.CriticalInstructions[i];
			AnalyseInstruction(instruction);
		}
		UpdateUnitCurrentSnapShot();
	}

	/// <summary>
	/// Refreshes the copy and writes only its sealed properties back as base values on the real
	/// unit, then refreshes the unit and releases the copy. Afterwards GetPropertyValue reads the
	/// unit, SetPropertyBaseValue, AddDescriptor and RemoveDescriptor do nothing, and snapshots
	/// read the unit's own object.
	/// </summary>
	public void ApplyBattleSimulationModification()
	{
		if (UnitDuplicatedSimulationObject != null)
		{
			UnitDuplicatedSimulationObject.Refresh();
			for (int i = 0; i < UnitDuplicatedSimulationObject.Properties.Count; i++)
			{
				SimulationProperty simulationProperty = UnitDuplicatedSimulationObject.Properties.Data[i];
				// Sealed properties are the ones replayed property instructions are asserted to
				// change; non-sealed properties on the unit are left as they are.
				if (simulationProperty != null && simulationProperty.PropertyDescriptor.IsSealed)
				{
					Unit.SetPropertyBaseValue(simulationProperty.Name, simulationProperty.Value);
				}
			}
		}
		Unit.Refresh(false);
		UnitDuplicatedSimulationObject.Dispose();
		UnitDuplicatedSimulationObject = null;
	}

	public void Dispose()
	{
		Dispose(disposing: true);
	}

	/// <summary>
	/// Reads the battle copy while it exists, otherwise the real unit.
	/// </summary>
	public float GetPropertyValue(StaticString propertyName)
	{
		if (UnitDuplicatedSimulationObject != null)
		{
			return UnitDuplicatedSimulationObject.GetPropertyValue(propertyName);
		}
		return Unit.GetPropertyValue(propertyName);
	}

	/// <summary>
	/// Returns null once Contender is cleared, as Dispose does.
	/// </summary>
	public UnitTargetingIntention GetTargetingIntention()
	{
		if (Contender != null)
		{
			return Contender.GetTargetingInstructionByUnit(Unit.GUID);
		}
		return null;
	}

	/// <summary>
	/// Sharing a Group counts as ally, including the unit itself; flags Position|Enemy accept only
	/// units of another group.
	/// </summary>
	public bool IsUnitValidAsTarget(EncounterUnit unit)
	{
		if (unit.Contender.Group == Contender.Group)
		{
			return (AvailableTargetFlags & TargetType.Ally) != 0;
		}
		return (AvailableTargetFlags & TargetType.Enemy) != 0;
	}

	/// <summary>
	/// Builds a new snapshot from the battle copy if present, otherwise from the unit's own
	/// simulation object; EmpireIndex stays -1 when the unit has no garrison.
	/// </summary>
	public UnitSnapShot CreateUnitSnapShot(ContenderSnapShot contenderSnapShot)
	{
		UnitSnapShot unitSnapShot = new UnitSnapShot();
		unitSnapShot.ContenderSnapShot = contenderSnapShot;
		SimulationObject simulationObject = UnitDuplicatedSimulationObject ?? Unit.SimulationObject;
		unitSnapShot.UnitGUID = Unit.GUID;
		unitSnapShot.GarrisonGUID = (Unit.Garrison != null) ? Unit.Garrison.GUID : GameEntityGUID.Zero;
		unitSnapShot.UnitDesignDefinitionName = Unit.UnitDesign.Name;
		unitSnapShot.UnitDesignModel = Unit.UnitDesign.Model;
		unitSnapShot.UnitDesignModelRevision = Unit.UnitDesign.ModelRevision;
		unitSnapShot.EmpireIndex = -1;
		if (Unit.Garrison != null)
		{
			unitSnapShot.EmpireIndex = Unit.Garrison.Empire.Index;
		}
		// Reinforcement if the unit has no valid position yet but positive health; failing that,
		// if the contender's deployment has no entry with this unit's GUID. Without a deployment
		// only the first test applies.
		unitSnapShot.IsReinforcement = !WorldPosition.IsValid && simulationObject.GetPropertyValue(SimulationProperties.Health) > 0f;
		if (!unitSnapShot.IsReinforcement && Contender.Deployment != null)
		{
			unitSnapShot.IsReinforcement = !Array.Exists(Contender.Deployment.UnitDeployment, (UnitDeployment deployment) => deployment != null && deployment.UnitGUID == Unit.GUID);
		}
		unitSnapShot.Properties = new Dictionary<StaticString, float>();
		// Copies each property's current value into a fresh dictionary;
		// UpdateUnitSnapShotProperties later overwrites these entries in place.
		for (int i = 0; i < simulationObject.Properties.Count; i++)
		{
			StaticString name = simulationObject.Properties.Data[i].Name;
			float propertyValue = simulationObject.GetPropertyValue(name);
			unitSnapShot.Properties.Add(name, propertyValue);
		}
		unitSnapShot.RankName = Unit.CurrentUnitRank.Name;
		// Read from the real unit, not the battle copy, and truncated by the int cast, so 2.7
		// becomes 2.
		unitSnapShot.RankLevel = (int)Unit.GetPropertyValue(Unit.CurrentUnitRank.LevelPropertyName);
		unitSnapShot.ValidUnitAbilitiesReferences = Unit.GetAbilities();
		unitSnapShot.Embarked = Unit.Embarked;
		IMiragesService service = Services.GetService<IGameService>().Game.Services.GetService<IMiragesService>();
		MirageDefinition mirageDefinition = service.GetMirageDefinition(Unit);
		// MirageDefinitionName is left unset when the service finds no mirage for the unit.
		if (mirageDefinition != null)
		{
			unitSnapShot.MirageDefinitionName = mirageDefinition.Name;
		}
		return unitSnapShot;
	}

	public void OnRoundEnd()
	{
	}

	/// <summary>
	/// Replaces the snapshot with a new object, unlike UpdateUnitCurrentSnapShot, which edits the
	/// existing one.
	/// </summary>
	public void OnRoundUpdate()
	{
		UnitCurrentSnapshot = CreateUnitSnapShot(null);
	}

	public void OnSimulationPropertyChanged(StaticString propertyName, float diffValue, float newValue, bool critical)
	{
		if (this.SimulationPropertyChanged != null)
		{
			this.SimulationPropertyChanged(this, new EncounterUnitPropertyChangedEventArgs(this, propertyName, diffValue, newValue, critical));
		}
	}

	public void OnTargetingIntentionChanged(UnitTargetingIntention intention, List<GameEntityGUID> availableOpportunityTargets)
	{
		if (this.TargetingIntentionChanged != null)
		{
			this.TargetingIntentionChanged(this, new EncounterUnitTargetingIntentionChangedEventArgs(this, intention, availableOpportunityTargets));
		}
	}

	/// <summary>
	/// Mirrors AddDescriptor: unknown names or a missing copy do nothing, and diffs are taken
	/// around the removal, so a modifier that had lifted Health from 80 to 100 reports diff -20 and
	/// new value 80.
	/// </summary>
	public void RemoveDescriptor(StaticString descriptorName, bool silent = false)
	{
		if (UnitDuplicatedSimulationObject != null && SimulationDescriptorDatabase.TryGetValue(descriptorName, out var descriptor))
		{
			if (silent || descriptor.SimulationModifierDescriptors == null)
			{
				UnitDuplicatedSimulationObject.RemoveDescriptor(descriptor);
				UnitDuplicatedSimulationObject.Refresh();
				return;
			}
			List<float> previousValues = new List<float>(descriptor.SimulationModifierDescriptors.Length);
			for (int i = 0; i < descriptor.SimulationModifierDescriptors.Length; i++)
			{
				previousValues.Add(UnitDuplicatedSimulationObject.GetPropertyValue(descriptor.SimulationModifierDescriptors[i].TargetPropertyName));
			}
			UnitDuplicatedSimulationObject.RemoveDescriptor(descriptor);
			UnitDuplicatedSimulationObject.Refresh();
			for (int j = 0; j < descriptor.SimulationModifierDescriptors.Length; j++)
			{
				float currentValue = UnitDuplicatedSimulationObject.GetPropertyValue(descriptor.SimulationModifierDescriptors[j].TargetPropertyName);
				float diffValue = currentValue - previousValues[j];
				OnSimulationPropertyChanged(descriptor.SimulationModifierDescriptors[j].TargetPropertyName, diffValue, currentValue, false);
			}
		}
	}

	/// <summary>
	/// Null or empty names throw ArgumentNullException. The new name is stored before the lookup,
	/// so an unknown strategy is still kept; only a known one flagged
	/// CancelTargetingIntentionOnSelection clears the unit's targeting intention. Subscribers get
	/// both the previous and the new name.
	/// </summary>
	public void ReportStrategyChange(StaticString strategy)
	{
		if (StaticString.IsNullOrEmpty(strategy))
		{
			throw new ArgumentNullException("strategy");
		}
		StaticString previousStrategy = Strategy;
		Strategy = strategy;
		IDatabase<BattleTargetingStrategy> database = Databases.GetDatabase<BattleTargetingStrategy>(false);
		Diagnostics.Assert(database != null);
		if (database.TryGetValue(strategy, out var targetingStrategy) && targetingStrategy.CancelTargetingIntentionOnSelection)
		{
			Contender.SetTargetingIntentionForUnit(Unit.GUID, null, null);
		}
		if (this.BattleTargetingStrategyChange != null)
		{
			this.BattleTargetingStrategyChange(this, new BattleTargetingStrategyChangeEventArgs(Contender, previousStrategy, strategy));
		}
	}

	/// <summary>
	/// Does nothing once the copy is gone. The diff is taken against the current computed value,
	/// not the old base: with base 10 and modifiers giving 15, setting 12 reports diff -3 and new
	/// value 12, whatever the refresh then computes.
	/// </summary>
	public void SetPropertyBaseValue(StaticString propertyName, float newValue, bool silent = false, bool critical = false)
	{
		if (UnitDuplicatedSimulationObject != null)
		{
			float currentValue = UnitDuplicatedSimulationObject.GetPropertyValue(propertyName);
			float diffValue = newValue - currentValue;
			UnitDuplicatedSimulationObject.SetPropertyBaseValue(propertyName, newValue);
			UnitDuplicatedSimulationObject.Refresh();
			if (!silent)
			{
				OnSimulationPropertyChanged(propertyName, diffValue, newValue, critical);
			}
		}
	}

	/// <summary>
	/// Position, line-of-sight flag and battlefield flag are all set before subscribers are
	/// notified, so handlers see the new state.
	/// </summary>
	public void SpawnUnit(WorldPosition position)
	{
		WorldPosition = position;
		LineOfSightDirty = true;
		IsOnBattlefield = true;
		if (this.EncounterUnitSpawn != null)
		{
			this.EncounterUnitSpawn(this, new EncounterUnitSpawnEventArgs(this));
		}
	}

	public void UpdateUnitCurrentSnapShot()
	{
		UpdateUnitSnapShotProperties(UnitCurrentSnapshot);
	}

	/// <summary>
	/// Drops the contender, unit and database references and empties the lists; afterwards
	/// GetTargetingIntention returns null.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		Contender = null;
		activeBattleActions.Clear();
		activeBattleEffects.Clear();
		lastActiveBattleActions.Clear();
		LineOfSightActive = false;
		LineOfSightData = null;
		LineOfSightDirty = false;
		SimulationDescriptorDatabase = null;
		Unit = null;
	}

	/// <summary>
	/// Dispatches one report instruction by type and recurses into nested instruction lists.
	/// Simulation instructions are skipped when the encounter has no unit with the named GUID.
	/// </summary>
	private void AnalyseInstruction(IUnitReportInstruction reportInstruction)
	{
		if (reportInstruction is IReportSimulationInstruction)
		{
			EncounterUnit encounterUnit = Contender.Encounter.GetEncounterUnitByGUID(reportInstruction.UnitGUID);
			if (encounterUnit == null)
			{
				return;
			}
			if (reportInstruction is SimulationPropertyChangeInstruction propertyChangeInstruction)
			{
				Diagnostics.Assert(encounterUnit.UnitDuplicatedSimulationObject != null);
				// Written as a base value; only sealed properties are expected here, as the assert
				// below checks.
				SimulationProperty property = encounterUnit.UnitDuplicatedSimulationObject.GetProperty(propertyChangeInstruction.PropertyName);
				Diagnostics.Assert(property != null && property.PropertyDescriptor != null && property.PropertyDescriptor.IsSealed, "A SimulationPropertyChangeInstruction is trying to modify the non sealed property '{0}'.", propertyChangeInstruction.PropertyName);
				encounterUnit.UnitDuplicatedSimulationObject.SetPropertyBaseValue(propertyChangeInstruction.PropertyName, propertyChangeInstruction.Value);
			}
			if (reportInstruction is SimulationDescriptorChangeInstruction descriptorChangeInstruction)
			{
				Diagnostics.Assert(SimulationDescriptorDatabase != null);
				SimulationDescriptor descriptor;
				// An unknown descriptor is logged and the whole instruction is skipped, including
				// the refresh below.
				if (!SimulationDescriptorDatabase.TryGetValue(descriptorChangeInstruction.DescriptorReference, out descriptor))
				{
					Diagnostics.LogWarning("Can't replicate the simulation descriptor {0}.", descriptorChangeInstruction.DescriptorReference);
					return;
				}
				switch (descriptorChangeInstruction.InstructionAction)
				{
				case SimulationDescriptorChangeInstruction.Action.Add:
					Diagnostics.Assert(encounterUnit.UnitDuplicatedSimulationObject != null);
					encounterUnit.UnitDuplicatedSimulationObject.AddDescriptor(descriptor);
					break;
				case SimulationDescriptorChangeInstruction.Action.Remove:
					Diagnostics.Assert(encounterUnit.UnitDuplicatedSimulationObject != null);
					encounterUnit.UnitDuplicatedSimulationObject.RemoveDescriptor(descriptor);
					break;
				default:
					Diagnostics.Assert("Invalid simulation descriptor change instruction action {0}.", descriptorChangeInstruction.InstructionAction);
					break;
				}
			}
			// A single refresh after either kind of change, so computed values include it.
			encounterUnit.UnitDuplicatedSimulationObject.Refresh();
			return;
		}
		if (reportInstruction is UnitActionInstruction unitActionInstruction)
		{
			if (unitActionInstruction is UnitActionMoveInstruction unitActionMoveInstruction)
			{
				Diagnostics.Assert(unitActionMoveInstruction.Path != null);
				// Only the final cell of the path matters; the unit ends there.
				WorldPosition = unitActionMoveInstruction.Path[unitActionMoveInstruction.Path.Length - 1];
				LineOfSightDirty = true;
				return;
			}
			if (unitActionInstruction is UnitActionTeleportInstruction unitActionTeleportInstruction)
			{
				Diagnostics.Assert(unitActionTeleportInstruction.Path != null);
				WorldPosition = unitActionTeleportInstruction.Path[unitActionTeleportInstruction.Path.Length - 1];
				LineOfSightDirty = true;
				return;
			}
			// Other unit actions carry no position of their own; their nested instructions are
			// replayed first, then the post-action instructions, each in order.
			for (int i = 0; i < unitActionInstruction.UnitActionsInstructions.Count; i++)
			{
				for (int j = 0; j < unitActionInstruction.UnitActionsInstructions[i].ReportInstructions.Length; j++)
				{
					AnalyseInstruction(unitActionInstruction.UnitActionsInstructions[i].ReportInstructions[j]);
				}
			}
			for (int k = 0; k < unitActionInstruction.PostUnitActionsInstructions.Count; k++)
			{
				for (int l = 0; l < unitActionInstruction.PostUnitActionsInstructions[k].ReportInstructions.Length; l++)
				{
					AnalyseInstruction(unitActionInstruction.PostUnitActionsInstructions[k].ReportInstructions[l]);
				}
			}
		}
		if (reportInstruction is UnitSpawnInstruction unitSpawnInstruction)
		{
			Diagnostics.Assert(unitSpawnInstruction.SpawnPosition.IsValid);
			SpawnUnit(unitSpawnInstruction.SpawnPosition);
			return;
		}
		// Effect updates are containers whose inner instructions are replayed in order.
		if (reportInstruction is BattleEffectUpdateInstruction battleEffectUpdateInstruction)
		{
			for (int m = 0; m < battleEffectUpdateInstruction.ReportInstructions.Count; m++)
			{
				AnalyseInstruction(battleEffectUpdateInstruction.ReportInstructions[m]);
			}
			return;
		}
		if (reportInstruction is UnitTargetChangeInstruction unitTargetChangeInstruction)
		{
			TargetedPosition = unitTargetChangeInstruction.TargetPosition;
			return;
		}
		// Sets the position without flagging line of sight dirty, unlike move, teleport and spawn.
		if (reportInstruction is UnitPositionChangeInstruction unitPositionChangeInstruction)
		{
			WorldPosition = unitPositionChangeInstruction.Position;
		}
	}

	private void InitAvailableTargets()
	{
		AvailableTargetFlags = GetAvailableTargetTypes(Unit);
	}

	/// <summary>
	/// Builds a flat copy named after the unit and adds its movement-capacity descriptors, plus
	/// "ClassBattleUnit" when the database has it. It is refreshed once after assignment so the
	/// values include all of them.
	/// </summary>
	private void InitUnitDuplicatedSimulationObject(Unit unit)
	{
		SimulationObject simulationObject = unit.SimulationObject.DuplicateFlat(unit.Name);
		Diagnostics.Assert(simulationObject != null);
		descriptors.Clear();
		unit.FillDescriptorListFromType(PathfindingContext.MovementCapacityDescriptorType, ref descriptors);
		for (int i = 0; i < descriptors.Count; i++)
		{
			simulationObject.AddDescriptor(descriptors[i]);
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (database.TryGetValue("ClassBattleUnit", out var value))
		{
			simulationObject.AddDescriptor(value);
		}
		UnitDuplicatedSimulationObject = simulationObject;
		UnitDuplicatedSimulationObject.Refresh();
	}

	/// <summary>
	/// Adds new keys and overwrites existing ones, so properties that appeared since the snapshot
	/// was made are included; keys no longer on the object are kept. A null snapshot is ignored.
	/// </summary>
	private void UpdateUnitSnapShotProperties(UnitSnapShot snapShot)
	{
		if (snapShot != null)
		{
			SimulationObject simulationObject = UnitDuplicatedSimulationObject ?? Unit.SimulationObject;
			for (int i = 0; i < simulationObject.Properties.Count; i++)
			{
				StaticString key = simulationObject.Properties.Data[i].Name;
				float propertyValue = simulationObject.GetPropertyValue(key);
				if (!snapShot.Properties.ContainsKey(key))
				{
					snapShot.Properties.Add(key, propertyValue);
				}
				else
				{
					snapShot.Properties[key] = propertyValue;
				}
			}
		}
	}
}
