/*
 * Game entity that holds a Hero and standard units for an Empire and joins encounters as contender
 * or spectator. Events fire on hero, encounter and standard-unit collection changes, and its name
 * and color are given per viewing empire.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public interface IGarrison : IGameEntity
{
	// Events
	event EventHandler<HeroChangeEventArgs> HeroChange;

	event EventHandler<EventArgs> EncounterChange;

	/// <summary>
	/// Uses the System.ComponentModel CollectionChangeEventHandler delegate rather than
	/// EventHandler&lt;T&gt;.
	/// </summary>
	event System.ComponentModel.CollectionChangeEventHandler StandardUnitCollectionChange;

	int CurrentUnitSlot { get; }

	Encounter Encounter { get; }

	List<Encounter> ExternalEncounters { get; }

	Empire Empire { get; }

	bool IsEmpty { get; }

	bool IsInEncounter { get; }

	bool IsSettler { get; }

	Unit Hero { get; }

	int MaximumUnitSlot { get; }

	ReadOnlyCollection<Unit> StandardUnits { get; }

	/// <summary>
	/// Units is a bare IEnumerable, while StandardUnits is a ReadOnlyCollection, so only the latter
	/// is indexable through this interface.
	/// </summary>
	IEnumerable<Unit> Units { get; }

	int UnitsCount { get; }

	string LocalizedName { get; }

	void AddUnit(Unit unit);

	void CleanAfterEncounter(Encounter encounter);

	void ClearUnits();

	bool ContainsUnit(Unit unit);

	/// <summary>
	/// Units can be checked and removed either by Unit reference or by GameEntityGUID.
	/// </summary>
	bool ContainsUnit(GameEntityGUID unitGuid);

	/// <summary>
	/// Color and name take the empire looking, unlike the parameterless LocalizedName property.
	/// </summary>
	Color GetEmpireColor(Empire empireLooking);

	string GetLocalizedName(Empire empireLooking);

	float GetPropertyValue(StaticString propertyName);

	bool HasOnlySeafaringUnits(bool includeHero);

	bool HasSeafaringUnits();

	/// <summary>
	/// Returns bool and reports a Garrison.IsAcceptingHeroAssignmentReasonsEnum through the out
	/// parameter.
	/// </summary>
	bool IsAcceptingHeroAssignments(out Garrison.IsAcceptingHeroAssignmentReasonsEnum reason);

	void JoinEncounterAsContender(Encounter encounter);

	void JoinEncounterAsSpectator(Encounter encounter);

	void LeaveEncounterAsSpectator(Encounter encounter);

	bool RemoveUnit(Unit unit);

	bool RemoveUnit(GameEntityGUID guid);

	void SetHero(Unit hero);

	void UpdateLifeAfterEncounter(Encounter encounter);

	bool HasTag(StaticString tag);
}
