/*
 * Presents a city and its militia together as a single IGarrison for encounters. Slot counts, unit
 * counts, emptiness, unit lookup and the unit list combine both sources, with the city first and
 * the militia second. Name, position, empire, hero, tags and seafaring checks come from the city
 * alone. Joining and leaving an encounter go only through the city, while cleanup and life updates
 * after an encounter run on the city and then the militia. Standard units from both are copied at
 * construction; mutation methods throw NotSupportedException and hero assignment is always
 * refused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EncounterCityGarrison : SimulationObjectWrapper, IGarrison, IGameEntity, IWorldPositionable
{
    private City city;
    /// <summary>
    /// Snapshot taken in the constructor, holding the city's standard units followed by the
    /// militia's; nothing else in this class changes it.
    /// </summary>
    private List<Unit> standardUnits = new List<Unit>();

    /// <summary>
    /// Needs a non-null city with a non-null Militia, since both are read here and in most members
    /// below.
    /// </summary>
    public EncounterCityGarrison(City city) : base(city.SimulationObject)
    {
        this.city = city;
        standardUnits.AddRange(this.city.StandardUnits);
        standardUnits.AddRange(this.city.Militia.StandardUnits);
    }

    public event EventHandler<HeroChangeEventArgs> HeroChange;
    public event EventHandler<EventArgs> EncounterChange;
    public event CollectionChangeEventHandler StandardUnitCollectionChange;

    public int CurrentUnitSlot
    {
        get
        {
            // Adds the two counts, e.g. 4 city slots plus 2 militia slots gives 6.
            int unitSlotCount = this.city.CurrentUnitSlot;
            unitSlotCount += city.Militia.CurrentUnitSlot;
            return unitSlotCount;
        }
    }
    public City City
    {
        get
        {
            return this.city;
        }
    }
    public Encounter Encounter
    {
        get
        {
            return this.city.Encounter;
        }
    }
    public List<Encounter> ExternalEncounters
    {
        get
        {
            return this.city.ExternalEncounters;
        }
    }
    public Empire Empire
    {
        get
        {
            return this.city.Empire;
        }
    }
    public GameEntityGUID GUID
    {
        get
        {
            return this.city.GUID;
        }
    }
    public bool IsEmpty
    {
        get
        {
            // Empty only when both parts are empty, e.g. an empty city whose militia has one unit
            // is not empty.
            return this.city.IsEmpty && this.city.Militia.IsEmpty;
        }
    }
    public bool IsInEncounter
    {
        get
        {
            return this.city.IsInEncounter;
        }
    }
    public bool IsSettler
    {
        get
        {
            return this.city.IsSettler;
        }
    }
    public Unit Hero
    {
        get
        {
            return this.city.Hero;
        }
    }
    public int MaximumUnitSlot
    {
        get
        {
            // Capacity is also a sum, so it can be compared with CurrentUnitSlot for the combined
            // garrison.
            return this.city.MaximumUnitSlot + this.city.Militia.MaximumUnitSlot;
        }
    }
    public ReadOnlyCollection<Unit> StandardUnits
    {
        get
        {
            return this.standardUnits.AsReadOnly();
        }
    }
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
            // Adds the two counts, e.g. 3 city units and 2 militia units give 5.
            return this.city.UnitsCount + this.city.Militia.UnitsCount;
        }
    }
    public string LocalizedName
    {
        get
        {
            return this.city.LocalizedName;
        }
    }
    public WorldPosition WorldPosition
    {
        get
        {
            return this.city.WorldPosition;
        }
    }

    // Public Methods
    public void AddUnit(Unit unit)
    {
        throw new NotSupportedException();
    }

    public void CleanAfterEncounter(Encounter encounter)
    {
        // The city is cleaned first and the militia second, and both receive the same encounter.
        this.city.CleanAfterEncounter(encounter);
        this.city.Militia.CleanAfterEncounter(encounter);
    }

    public void ClearUnits()
    {
        throw new NotSupportedException();
    }

    public bool ContainsUnit(Unit unit)
    {
        // Short-circuits, so the militia is checked only when the city does not hold the unit; the
        // GUID overload below works the same way.
        return this.city.ContainsUnit(unit) || this.city.Militia.ContainsUnit(unit);
    }

    public bool ContainsUnit(GameEntityGUID unitGuid)
    {
        return this.city.ContainsUnit(unitGuid) || this.city.Militia.ContainsUnit(unitGuid);
    }

    public Color GetEmpireColor(Empire empireLooking)
    {
        return this.city.GetEmpireColor(empireLooking);
    }

    public string GetLocalizedName(Empire empireLooking)
    {
        return this.city.GetLocalizedName(empireLooking);
    }

    public bool IsAcceptingHeroAssignments(out Garrison.IsAcceptingHeroAssignmentReasonsEnum reason)
    {
        reason = Garrison.IsAcceptingHeroAssignmentReasonsEnum.IsMinor;
        return false;
    }

    /// <summary>
    /// Only the city joins here; the militia is never passed to the encounter by this method or by
    /// the spectator methods below.
    /// </summary>
    public void JoinEncounterAsContender(Encounter encounter)
    {
        ((IGarrison)city).JoinEncounterAsContender(encounter);
    }

    public void JoinEncounterAsSpectator(Encounter encounter)
    {
        ((IGarrison)city).JoinEncounterAsSpectator(encounter);
    }

    public void LeaveEncounterAsSpectator(Encounter encounter)
    {
        ((IGarrison)city).LeaveEncounterAsSpectator(encounter);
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
        // Same order as cleanup: the city is updated first, then the militia.
        this.city.UpdateLifeAfterEncounter(encounter);
        this.city.Militia.UpdateLifeAfterEncounter(encounter);
    }

    public bool HasOnlySeafaringUnits(bool includeHero)
    {
        // Checks only the city, so militia units have no effect on the result; HasSeafaringUnits
        // and HasTag also read only the city.
        return city.HasOnlySeafaringUnits(includeHero);
    }

    public bool HasSeafaringUnits()
    {
        return city.HasSeafaringUnits();
    }

    public bool HasTag(StaticString tag)
    {
        return city.HasTag(tag);
    }

    // Private Methods
    private IEnumerable<Unit> UnitEnumerator()
    {
        // Lazily yields the city's units first and then the militia's, reading both collections
        // again on each enumeration.
        foreach (Unit unit in city.Units)
        {
            yield return unit;
        }

        foreach (Unit unit in city.Militia.Units)
        {
            yield return unit;
        }
    }
}
