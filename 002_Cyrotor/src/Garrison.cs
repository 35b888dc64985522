/*
 * Keeps the standard units in an ordered list, exposed through a read-only view built once, and
 * the hero in a field of its own. AddUnit and SetHero take a unit out of the garrison it was in
 * before adopting it, make it a child of this simulation object and raise
 * StandardUnitCollectionChange or HeroChange. RemoveUnit undoes either one. The garrison tracks at
 * most one encounter as a contender and any number as a spectator, and each change raises
 * EncounterChange. Serialization writes a Units element and then a Hero element, each with a Count
 * attribute that ReadXml reads back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A unit container on the simulation side (army, city, camp, militia, fortress, village...): its
/// standard units and its optional hero are children of its simulation object, and it takes part
/// in encounters as a contender or as a spectator.
/// </summary>
public abstract class Garrison : SimulationObjectWrapper, IGarrison, IGameEntity, IXmlSerializable
{
	/// <summary>
	/// Ordered standard units; the hero is never stored here, and AddUnit turns duplicates away.
	/// </summary>
	private readonly List<Unit> standardUnits = new List<Unit>();

	private readonly List<Encounter> externalEncounters = new List<Encounter>();

	/// <summary>
	/// Built once in each constructor as a live wrapper over standardUnits, so StandardUnits shows
	/// later adds and removes without copying.
	/// </summary>
	private ReadOnlyCollection<Unit> readOnlyStandardUnits;

	private Unit hero;

	/// <summary>
	/// The encounter this garrison fights in as a contender; encounters it only watches are in
	/// externalEncounters.
	/// </summary>
	private Encounter encounter;

	protected Garrison(StaticString name) : base(name)
	{
		this.readOnlyStandardUnits = this.standardUnits.AsReadOnly();
	}

	protected Garrison()
	{
		this.readOnlyStandardUnits = this.standardUnits.AsReadOnly();
	}

	public event EventHandler<HeroChangeEventArgs> HeroChange;

	public event EventHandler<EventArgs> EncounterChange;

	public event CollectionChangeEventHandler StandardUnitCollectionChange;

	/// <summary>
	/// Within this class, IsAcceptingHeroAssignments yields only None or IsInEncounter.
	/// </summary>
	public enum IsAcceptingHeroAssignmentReasonsEnum
	{
		None,
		IsCatspaw,
		IsMinor,
		NoTechnologyShip,
		IsInEncounter
	}

	public abstract GameEntityGUID GUID { get; }

	public Empire Empire { get; set; }

	/// <summary>
	/// Slots used by the standard units, each unit counting its own UnitSlotCount.
	/// </summary>
	public int CurrentUnitSlot
	{
		get
		{
			int count = 0;
			for (int index = 0; index < this.standardUnits.Count; index++)
			{
				// The property value is cast to int, which drops any fraction. For example, units
				// with slot counts 1 and 2 give 3.
				count += (int)this.standardUnits[index].GetPropertyValue(SimulationProperties.UnitSlotCount);
			}
			return count;
		}
	}

	public virtual int MaximumUnitSlot
	{
		get
		{
			// Read from the garrison's own simulation object rather than summed from its units.
			return (int)this.GetPropertyValue(SimulationProperties.MaximumUnitSlotCount);
		}
	}

	public Encounter Encounter
	{
		get
		{
			return this.encounter;
		}
	}

	public List<Encounter> ExternalEncounters
	{
		get
		{
			return this.externalEncounters;
		}
	}

	public Unit Hero
	{
		get
		{
			return this.hero;
		}
	}

	public bool IsEmpty
	{
		get
		{
			return this.standardUnits.Count == 0 && this.hero == null;
		}
	}

	public bool IsInEncounter
	{
		get
		{
			return this.encounter != null;
		}
	}

	/// <summary>
	/// A garrison is a settler when one of its standard units can found a city.
	/// </summary>
	public bool IsSettler
	{
		get
		{
			for (int index = 0; index < this.standardUnits.Count; index++)
			{
				if (this.standardUnits[index].CheckUnitAbility(UnitAbility.ReadonlyColonize, -1))
				{
					return true;
				}
			}
			return false;
		}
	}

	public virtual string LocalizedName
	{
		get
		{
			return base.Name;
		}
	}

	public ReadOnlyCollection<Unit> StandardUnits
	{
		get
		{
			return this.readOnlyStandardUnits;
		}
	}

	/// <summary>
	/// A copy of the standard units, in their order.
	/// </summary>
	public Unit[] StandardUnitsAsArray
	{
		get
		{
			return this.standardUnits.ToArray();
		}
	}

	/// <summary>
	/// The hero first (if any), then the standard units.
	/// </summary>
	public IEnumerable<Unit> Units
	{
		get
		{
			if (this.hero != null)
			{
				yield return this.hero;
			}
			for (int index = 0; index < this.standardUnits.Count; index++)
			{
				yield return this.standardUnits[index];
			}
		}
	}

	public int UnitsCount
	{
		get
		{
			// For example, a hero and three standard units give 4.
			return this.standardUnits.Count + ((this.hero != null) ? 1 : 0);
		}
	}

	public virtual void AddUnit(Unit unit)
	{
		if (unit == null)
		{
			throw new ArgumentNullException("unit");
		}
		// Re-adding a unit already here does nothing and raises no event.
		if (this.standardUnits.Contains(unit))
		{
			return;
		}
		// Moving a unit first removes it from its previous garrison, which raises that garrison's
		// own change event, so the unit is not left listed in two garrisons.
		if (unit.Garrison != null && unit.Garrison != this)
		{
			unit.Garrison.RemoveUnit(unit);
		}
		this.standardUnits.Add(unit);
		unit.Garrison = this;
		base.AddChild(unit);
		// The event is raised last, so listeners see the unit already listed, parented and
		// pointing here.
		this.OnStandardUnitCollectionChange(CollectionChangeAction.Add, unit);
	}

	public virtual void ClearUnits()
	{
		// The loop goes backwards because RemoveUnit shrinks the list. The hero is left in place.
		for (int index = this.standardUnits.Count - 1; index >= 0; index--)
		{
			this.RemoveUnit(this.standardUnits[index]);
		}
	}

	public void CleanAfterEncounter(Encounter encounter)
	{
		// The contender slot is cleared only when it holds this encounter. Clearing it raises
		// EncounterChange.
		if (this.encounter == encounter)
		{
			this.JoinEncounterAsContender(null);
		}
		this.LeaveEncounterAsSpectator(encounter);
	}

	public bool ContainsUnit(Unit unit)
	{
		// A null unit gives false.
		return unit != null && (this.hero == unit || this.standardUnits.Contains(unit));
	}

	public bool ContainsUnit(GameEntityGUID unitGuid)
	{
		if (this.hero != null && this.hero.GUID == unitGuid)
		{
			return true;
		}
		for (int index = 0; index < this.standardUnits.Count; index++)
		{
			if (this.standardUnits[index].GUID == unitGuid)
			{
				return true;
			}
		}
		return false;
	}

	public virtual Color GetEmpireColor(Empire empireLooking)
	{
		return this.Empire.Color;
	}

	public virtual string GetLocalizedName(Empire empireLooking)
	{
		return this.LocalizedName;
	}

	public bool HasOnlySeafaringUnits(bool includeHero)
	{
		// Counts the units actually examined, so an empty garrison gives false. So does one
		// holding only a hero when includeHero is false, since the count stays 0.
		int count = 0;
		foreach (Unit unit in this.Units)
		{
			if (!includeHero && unit == this.hero)
			{
				continue;
			}
			if (!unit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit))
			{
				return false;
			}
			count++;
		}
		return count > 0;
	}

	public bool HasSeafaringUnits()
	{
		foreach (Unit unit in this.Units)
		{
			if (unit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit))
			{
				return true;
			}
		}
		return false;
	}

	public bool HasTag(StaticString tag)
	{
		return base.SimulationObject != null && base.SimulationObject.Tags.Contains(tag);
	}

	public virtual bool IsAcceptingHeroAssignments(out Garrison.IsAcceptingHeroAssignmentReasonsEnum reason)
	{
		if (this.IsInEncounter)
		{
			reason = Garrison.IsAcceptingHeroAssignmentReasonsEnum.IsInEncounter;
			return false;
		}
		reason = Garrison.IsAcceptingHeroAssignmentReasonsEnum.None;
		return true;
	}

	public void JoinEncounterAsContender(Encounter encounter)
	{
		// Joining the same encounter again, or passing null when there is none, raises no event.
		if (this.encounter == encounter)
		{
			return;
		}
		this.encounter = encounter;
		this.OnEncounterChange();
	}

	public void JoinEncounterAsSpectator(Encounter encounter)
	{
		// Null and already-watched encounters are ignored.
		if (encounter == null || this.externalEncounters.Contains(encounter))
		{
			return;
		}
		this.externalEncounters.Add(encounter);
		this.OnEncounterChange();
	}

	public void LeaveEncounterAsSpectator(Encounter encounter)
	{
		// Remove returns false for an encounter that isn't watched, so no event is raised then.
		if (this.externalEncounters.Remove(encounter))
		{
			this.OnEncounterChange();
		}
	}

	public virtual bool RemoveUnit(Unit unit)
	{
		if (unit == null)
		{
			return false;
		}
		// The hero goes through SetHero(null), which raises HeroChange rather than
		// StandardUnitCollectionChange.
		if (unit == this.hero)
		{
			this.SetHero(null);
			return true;
		}
		if (!this.standardUnits.Remove(unit))
		{
			return false;
		}
		base.RemoveChild(unit);
		// The back-reference is cleared only while it still points here, so a garrison reference
		// set elsewhere is left alone.
		if (unit.Garrison == this)
		{
			unit.Garrison = null;
		}
		this.OnStandardUnitCollectionChange(CollectionChangeAction.Remove, unit);
		return true;
	}

	public virtual bool RemoveUnit(GameEntityGUID guid)
	{
		// The hero is checked first, then the standard units in list order; the first match is
		// removed.
		if (this.hero != null && this.hero.GUID == guid)
		{
			return this.RemoveUnit(this.hero);
		}
		for (int index = 0; index < this.standardUnits.Count; index++)
		{
			if (this.standardUnits[index].GUID == guid)
			{
				return this.RemoveUnit(this.standardUnits[index]);
			}
		}
		return false;
	}

	/// <summary>
	/// Replaces the hero (null removes it). The former hero leaves the garrison's simulation object,
	/// the new one joins it, and HeroChange tells the listeners.
	/// </summary>
	public virtual void SetHero(Unit hero)
	{
		// Setting the current hero again does nothing, and so does SetHero(null) when there is no
		// hero.
		if (this.hero == hero)
		{
			return;
		}
		Unit lastHero = this.hero;
		if (lastHero != null)
		{
			base.RemoveChild(lastHero);
			if (lastHero.Garrison == this)
			{
				lastHero.Garrison = null;
			}
		}
		this.hero = hero;
		if (hero != null)
		{
			// The field already holds the new hero when its former garrison's RemoveUnit runs, so
			// that call clears only the other garrison.
			if (hero.Garrison != null && hero.Garrison != this)
			{
				hero.Garrison.RemoveUnit(hero);
			}
			hero.Garrison = this;
			base.AddChild(hero);
		}
		if (this.HeroChange != null)
		{
			this.HeroChange(this, new HeroChangeEventArgs(lastHero, hero));
		}
	}

	/// <summary>
	/// Health left after a battle is written back to the units by the owner's department of defense.
	/// </summary>
	public void UpdateLifeAfterEncounter(Encounter encounter)
	{
		if (this.Empire == null)
		{
			return;
		}
		// Without an empire or a department of defense, nothing is updated.
		DepartmentOfDefense agency = this.Empire.GetAgency<DepartmentOfDefense>();
		if (agency != null)
		{
			agency.UpdateLifeAfterEncounter(this);
		}
	}

	/// <summary>
	/// After the simulation object: the standard units, then the hero if any (the element's Count
	/// attribute tells which).
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// Count is an attribute of the Units start element, so it must be read before
		// ReadStartElement moves past it.
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Units");
		for (int index = 0; index < count; index++)
		{
			// Each unit is constructed with the GUID attribute of its element before its content
			// is read into it.
			Unit unit = new Unit((GameEntityGUID)reader.GetAttribute<ulong>("GUID"));
			reader.ReadElementSerializable<Unit>(ref unit);
			if (unit != null)
			{
				// AddUnit raises StandardUnitCollectionChange for each unit loaded.
				this.AddUnit(unit);
			}
		}
		reader.ReadEndElement("Units");
		// WriteXml writes 0 or 1 here, and only a positive count makes the reader expect a hero
		// element.
		int heroCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Hero");
		if (heroCount > 0)
		{
			Unit hero = new Unit((GameEntityGUID)reader.GetAttribute<ulong>("GUID"));
			reader.ReadElementSerializable<Unit>(ref hero);
			if (hero != null)
			{
				this.SetHero(hero);
			}
		}
		reader.ReadEndElement("Hero");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Units");
		// The count goes first so ReadXml knows how many unit elements follow. The Hero element is
		// written even when empty.
		writer.WriteAttributeString<int>("Count", this.standardUnits.Count);
		for (int index = 0; index < this.standardUnits.Count; index++)
		{
			IXmlSerializable unit = this.standardUnits[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref unit);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("Hero");
		writer.WriteAttributeString<int>("Count", (this.hero != null) ? 1 : 0);
		if (this.hero != null)
		{
			IXmlSerializable hero = this.hero;
			writer.WriteElementSerializable<IXmlSerializable>(ref hero);
		}
		writer.WriteEndElement();
	}

	protected override void Dispose(bool disposing)
	{
		// The lists are emptied directly, without RemoveChild or change events. Empire is cleared
		// only after base.Dispose, so the base disposal still sees it.
		this.standardUnits.Clear();
		this.externalEncounters.Clear();
		this.hero = null;
		this.encounter = null;
		base.Dispose(disposing);
		this.Empire = null;
	}

	protected virtual void OnEncounterChange()
	{
		// The null check covers the case with no subscribers.
		if (this.EncounterChange != null)
		{
			this.EncounterChange(this, EventArgs.Empty);
		}
	}

	protected void OnStandardUnitCollectionChange(CollectionChangeAction action, Unit unit)
	{
		if (this.StandardUnitCollectionChange != null)
		{
			this.StandardUnitCollectionChange(this, new CollectionChangeEventArgs(action, unit));
		}
	}
}
