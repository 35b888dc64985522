/*
 * Presents a village as a garrison in an encounter by forwarding almost every property and method
 * to the wrapped village, and it hands the village's simulation object to its base. The only state
 * it keeps apart is a copy of the village's standard units taken at construction. StandardUnits
 * therefore does not follow later changes to the village's list, while Units reads the village's
 * current units each time it is enumerated. It never accepts hero assignments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Graphics.Maps;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EncounterVillageGarrison : SimulationObjectWrapper, IGarrison, IGameEntity, IWorldPositionable
{
	private Village village;

	private List<Unit> standardUnits = new List<Unit>();

	public event EventHandler<HeroChangeEventArgs> HeroChange;

	public event EventHandler<EventArgs> EncounterChange;

	public event CollectionChangeEventHandler StandardUnitCollectionChange;

	public int CurrentUnitSlot => this.village.CurrentUnitSlot;

	public Village Village => this.village;

	public Encounter Encounter => this.village.Encounter;

	public List<Encounter> ExternalEncounters => this.village.ExternalEncounters;

	public Empire Empire => this.village.Empire;

	public GameEntityGUID GUID => this.village.GUID;

	public bool IsEmpty => this.village.IsEmpty;

	public bool IsInEncounter => this.village.IsInEncounter;

	public bool IsSettler => this.village.IsSettler;

	public Unit Hero => this.village.Hero;

	public int MaximumUnitSlot => this.village.MaximumUnitSlot;

	/// <summary>
	/// AsReadOnly wraps the copied list, so callers see the construction-time units and cannot
	/// change them through this property.
	/// </summary>
	public ReadOnlyCollection<Unit> StandardUnits => this.standardUnits.AsReadOnly();

	public IEnumerable<Unit> Units => this.UnitEnumerator();

	public int UnitsCount => this.village.UnitsCount;

	public string LocalizedName => this.village.LocalizedName;

	public WorldPosition WorldPosition => this.village.WorldPosition;

	public EncounterVillageGarrison(Village village)
		: base(village.SimulationObject)
	{
		this.village = village;
		this.standardUnits.AddRange(this.village.StandardUnits);
	}

	public void AddUnit(Unit unit)
	{
		this.village.AddUnit(unit);
	}

	public void CleanAfterEncounter(Encounter encounter)
	{
		this.village.CleanAfterEncounter(encounter);
	}

	public void ClearUnits()
	{
		this.village.ClearUnits();
	}

	public bool ContainsUnit(Unit unit)
	{
		return this.village.ContainsUnit(unit);
	}

	public bool ContainsUnit(GameEntityGUID unitGuid)
	{
		return this.village.ContainsUnit(unitGuid);
	}

	public Color GetEmpireColor(Empire empireLooking)
	{
		return this.village.GetEmpireColor(empireLooking);
	}

	public string GetLocalizedName(Empire empireLooking)
	{
		return this.village.GetLocalizedName(empireLooking);
	}

	public bool IsAcceptingHeroAssignments(out Garrison.IsAcceptingHeroAssignmentReasonsEnum reason)
	{
		// Every call answers false with IsMinor as the reason, whatever the village's own state.
		reason = Garrison.IsAcceptingHeroAssignmentReasonsEnum.IsMinor;
		return false;
	}

	/// <summary>
	/// Joining, and the two spectator calls below, go through the village's IGarrison
	/// implementation via an explicit cast.
	/// </summary>
	public void JoinEncounterAsContender(Encounter encounter)
	{
		((IGarrison)this.village).JoinEncounterAsContender(encounter);
	}

	public void JoinEncounterAsSpectator(Encounter encounter)
	{
		((IGarrison)this.village).JoinEncounterAsSpectator(encounter);
	}

	public void LeaveEncounterAsSpectator(Encounter encounter)
	{
		((IGarrison)this.village).LeaveEncounterAsSpectator(encounter);
	}

	public bool RemoveUnit(Unit unit)
	{
		return this.village.RemoveUnit(unit);
	}

	public bool RemoveUnit(GameEntityGUID guid)
	{
		return this.village.RemoveUnit(guid);
	}

	public void SetHero(Unit hero)
	{
		this.village.SetHero(hero);
	}

	public void UpdateLifeAfterEncounter(Encounter encounter)
	{
		this.village.UpdateLifeAfterEncounter(encounter);
	}

	public bool HasOnlySeafaringUnits(bool includeHero)
	{
		return this.village.HasOnlySeafaringUnits(includeHero);
	}

	public bool HasSeafaringUnits()
	{
		return this.village.HasSeafaringUnits();
	}

	public bool HasTag(StaticString tag)
	{
		return this.village.HasTag(tag);
	}

	/// <summary>
	/// Enumeration is deferred: the village's Units is read only when iteration starts, and each
	/// new enumeration reads it again, so results reflect the village at that moment.
	/// </summary>
	private IEnumerable<Unit> UnitEnumerator()
	{
		foreach (Unit unit in this.village.Units)
		{
			yield return unit;
		}
	}
}
