/*
 * Wraps a Camp as an IGarrison for encounters and forwards most queries and encounter calls to
 * that camp. The base constructor receives the camp's simulation object. The camp's standard units
 * are copied into a private list on construction, so StandardUnits shows that moment, while Units
 * reads the camp's live units on each enumeration. Unit and hero mutation methods throw
 * NotSupportedException, and hero assignment is always refused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EncounterCampGarrison : SimulationObjectWrapper, IGarrison, IGameEntity, IWorldPositionable
{
    /// <summary>
    /// Backing camp for nearly every member; it is set once in the constructor and not reassigned
    /// anywhere in this class.
    /// </summary>
    private Camp camp;
    /// <summary>
    /// Filled only in the constructor, so units later added to or removed from the camp's standard
    /// units do not show up here.
    /// </summary>
    private List<Unit> standardUnits = new List<Unit>();

    /// <summary>
    /// The camp must be non-null, because its SimulationObject is read for the base constructor
    /// before this body runs.
    /// </summary>
    public EncounterCampGarrison(Camp camp) : base(camp.SimulationObject)
    {
        this.camp = camp;
        this.standardUnits.AddRange(this.camp.StandardUnits);
    }

    public event EventHandler<HeroChangeEventArgs> HeroChange;
    public event EventHandler<EventArgs> EncounterChange;
    public event CollectionChangeEventHandler StandardUnitCollectionChange;

    public int CurrentUnitSlot
    {
        get
        {
            return this.camp.CurrentUnitSlot;
        }
    }
    public Camp Camp
    {
        get
        {
            return this.camp;
        }
    }
    public Encounter Encounter
    {
        get
        {
            return this.camp.Encounter;
        }
    }
    public List<Encounter> ExternalEncounters
    {
        get
        {
            return this.camp.ExternalEncounters;
        }
    }
    public Empire Empire
    {
        get
        {
            return this.camp.Empire;
        }
    }
    public GameEntityGUID GUID
    {
        get
        {
            return this.camp.GUID;
        }
    }
    public bool IsEmpty
    {
        get
        {
            return this.camp.IsEmpty;
        }
    }
    public bool IsInEncounter
    {
        get
        {
            return this.camp.IsInEncounter;
        }
    }
    public bool IsSettler
    {
        get
        {
            return this.camp.IsSettler;
        }
    }
    public Unit Hero
    {
        get
        {
            return this.camp.Hero;
        }
    }
    public int MaximumUnitSlot
    {
        get
        {
            return this.camp.MaximumUnitSlot;
        }
    }
    /// <summary>
    /// Returns a read-only view of the constructor-time snapshot, so callers cannot add or remove
    /// entries through it.
    /// </summary>
    public ReadOnlyCollection<Unit> StandardUnits
    {
        get
        {
            return this.standardUnits.AsReadOnly();
        }
    }
    /// <summary>
    /// Lazy: each enumeration walks camp.Units at that moment, unlike StandardUnits, which stays
    /// fixed.
    /// </summary>
    public IEnumerable<Unit> Units
    {
        get
        {
            return this.UnitEnumerator();
        }
    }
    public int UnitsCount
    {
        get
        {
            return this.camp.UnitsCount;
        }
    }
    public string LocalizedName
    {
        get
        {
            return this.camp.LocalizedName;
        }
    }
    public WorldPosition WorldPosition
    {
        get
        {
            return this.camp.WorldPosition;
        }
    }
    /// <summary>
    /// This wrapper rejects every unit change, including this one, ClearUnits, both RemoveUnit
    /// overloads and SetHero.
    /// </summary>
    public void AddUnit(Unit unit)
    {
        throw new NotSupportedException();
    }

    public void CleanAfterEncounter(Encounter encounter)
    {
        this.camp.CleanAfterEncounter(encounter);
    }

    public void ClearUnits()
    {
        throw new NotSupportedException();
    }

    public bool ContainsUnit(Unit unit)
    {
        return this.camp.ContainsUnit(unit);
    }

    public bool ContainsUnit(GameEntityGUID unitGuid)
    {
        return this.camp.ContainsUnit(unitGuid);
    }

    public Color GetEmpireColor(Empire empireLooking)
    {
        return this.camp.GetEmpireColor(empireLooking);
    }

    public string GetLocalizedName(Empire empireLooking)
    {
        return this.camp.GetLocalizedName(empireLooking);
    }

    /// <summary>
    /// Returns false with reason IsMinor no matter what state the camp is in.
    /// </summary>
    public bool IsAcceptingHeroAssignments(out Garrison.IsAcceptingHeroAssignmentReasonsEnum reason)
    {
        reason = Garrison.IsAcceptingHeroAssignmentReasonsEnum.IsMinor;
        return false;
    }
    

    /// <summary>
    /// The cast makes the call go through the camp's IGarrison implementation of this method; the
    /// two spectator methods below do the same.
    /// </summary>
    public void JoinEncounterAsContender(Encounter encounter)
    {
        ((IGarrison)camp).JoinEncounterAsContender(encounter);
    }

    public void JoinEncounterAsSpectator(Encounter encounter)
    {
        ((IGarrison)camp).JoinEncounterAsSpectator(encounter);
    }

    public void LeaveEncounterAsSpectator(Encounter encounter)
    {
        ((IGarrison)camp).LeaveEncounterAsSpectator(encounter);
    }

    public bool RemoveUnit(Unit unit)
    {
        throw new NotSupportedException();
    }

    public bool RemoveUnit(GameEntityGUID guid)
    {
        throw new NotSupportedException();
    }

    public void SetHero(Unit hero)
    {
        throw new NotSupportedException();
    }


    public void UpdateLifeAfterEncounter(Encounter encounter)
    {
        this.camp.UpdateLifeAfterEncounter(encounter);
    }

    public bool HasOnlySeafaringUnits(bool includeHero)
    {
        return camp.HasOnlySeafaringUnits(includeHero);
    }

    public bool HasSeafaringUnits()
    {
        return camp.HasSeafaringUnits();
    }

    public bool HasTag(StaticString tag)
    {
        return camp.HasTag(tag);
    }

    // Private Methods
    private IEnumerable<Unit> UnitEnumerator()
    {
        // Iterator block: no code runs until enumeration starts. Because it yields each unit one
        // by one, callers get an iterator rather than the camp's own collection and cannot cast
        // back to it.
        foreach (Unit unit in camp.Units)
        {
            yield return unit;
        }
    }
}
