/*
 * Wraps a unit skill and a hero for the tooltip interfaces. Category, class, level count and
 * per-level abilities, descriptors and parent descriptors come from the skill, and the hero serves
 * as the simulation context. Both are fixed at construction.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;

public class UnitSkillTooltipData : ICategoryProvider, ILevelDescriptorEffectProvider, ISimulationContextProvider
{
    public UnitSkillTooltipData(UnitSkill unitSkill, Unit hero)
    {
        this.unitSkill = unitSkill;
        this.hero = hero;
    }

    public Cyrotor.StaticString Category
    {
        get
        {
            return this.unitSkill.Category;
        }
    }

    /// <summary>
    /// With no skill held, DefaultClass returns an empty string and LevelCount returns zero.
    /// </summary>
    public Cyrotor.StaticString DefaultClass
    {
        get
        {
            if (this.unitSkill == null)
            {
                return Cyrotor.StaticString.Empty;
            }
            return this.unitSkill.DefaultClass;
        }
    }

    public int LevelCount
    {
        get
        {
            if (this.unitSkill == null)
            {
                return 0;
            }
            return this.unitSkill.LevelCount;
        }
    }

    /// <summary>
    /// The hero given at construction, passed on as is.
    /// </summary>
    public SimulationObject SimulationContext
    {
        get
        {
            return this.hero;
        }
    }

    public Cyrotor.StaticString SubCategory
    {
        get
        {
            return this.unitSkill.SubCategory;
        }
    }

    /// <summary>
    /// The skill's method only runs once enumeration starts, not when this method is called, and
    /// its items are yielded one by one in its own order.
    /// </summary>
    public IEnumerable<UnitAbilityReference> GetAbilitiesForLevel(int levelIndex)
    {
        foreach (UnitAbilityReference unitAbilityReference in this.unitSkill.GetAbilitiesForLevel(levelIndex))
        {
            yield return unitAbilityReference;
        }
        yield break;
    }

    /// <summary>
    /// Evaluated lazily in the same way as GetAbilitiesForLevel, and likewise for the parent
    /// descriptors below.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptorsForLevel(int levelIndex)
    {
        foreach (SimulationDescriptor simulationDescriptor in this.unitSkill.GetDescriptorsForLevel(levelIndex))
        {
            yield return simulationDescriptor;
        }
        yield break;
    }

    public IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptorsForLevel(int levelIndex)
    {
        foreach (ParentSimulationDescriptorReference parentSimulationDescriptorReference in this.unitSkill.GetParentDescriptorsForLevel(levelIndex))
        {
            yield return parentSimulationDescriptorReference;
        }
        yield break;
    }

    private UnitSkill unitSkill;

    private Unit hero;
}
