/*
 * Spell definition built from XML whose entries are SpellBattleAction items. It filters those
 * entries by the empire's prerequisites, resolves their references in the BattleAction database to
 * battle action users, and gathers the world positions that area effects of those actions would
 * cover around a target.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class SpellDefinition : ConstructibleElement
{
    /// <summary>
    /// Fixed values the constructor assigns as this definition's Category and DefaultClass.
    /// </summary>
    public static readonly string ReadOnlyCategory = "Pillar";
    public static readonly string ReadOnlyDefaultClass = "ClassDistrict";

    public SpellDefinition()
    {
        this.Category = ReadOnlyCategory;
        this.DefaultClass = ReadOnlyDefaultClass;
    }

    [XmlElement("SpellBattleAction")]
    public SpellBattleAction[] SpellBattleActions { get; set; }
    /// <summary>
    /// Returns an empty list when the BattleAction database is unavailable. For each entry whose
    /// prerequisites pass, the reference is looked up; a result that is not a BattleActionUser is
    /// logged and skipped, and an unresolved reference is skipped without a log. Results follow
    /// entry order.
    /// </summary>
    public List<BattleActionUser> GetAvailableBattleActionUser(Empire empire)
    {
        List<BattleActionUser> battleActionUser = new List<BattleActionUser>();
        var database = Databases.GetDatabase<BattleAction>(false);
        if (database != null)
        {
            for (int i = 0; i < this.SpellBattleActions.Length; i++)
            {
                if (this.SpellBattleActions[i].CheckPrerequisites(empire))
                {
                    BattleAction battleActionDefinition = null;                    
                    if (database.TryGetValue(this.SpellBattleActions[i].BattleActionUserDefinitionReference, out battleActionDefinition))
                    {
                        var battleActionUserDefinition = battleActionDefinition as BattleActionUser;
                        if (battleActionUserDefinition == null)
                        {
                            Diagnostics.LogError("The spell '{0}' is trying to use the battle action '{1}' as a battle action ground.", new object[] { this.XmlSerializableName, battleActionDefinition.Name });
                        }
                        else
                            battleActionUser.Add(battleActionUserDefinition);
                    }
                }
            }
        }
        return battleActionUser;
    }
    /// <summary>
    /// Uses the same prerequisite filter as above but returns the spell entries themselves; the
    /// result is also empty when the BattleAction database is unavailable.
    /// </summary>
    public List<SpellBattleAction> GetAvailableSpellBattleActions(Empire empire)
    {
        var availableSpellBattleAction = new List<SpellBattleAction>();
        var database = Databases.GetDatabase<BattleAction>(false);
        if (database != null)
        {
            for (int i = 0; i < this.SpellBattleActions.Length; i++)
            {
                if (this.SpellBattleActions[i].CheckPrerequisites(empire))
                {
                    availableSpellBattleAction.Add(this.SpellBattleActions[i]);
                }
            }
        }
        return availableSpellBattleAction;
    }

    /// <summary>
    /// Linear search by Name returning the first match, or null when none matches.
    /// </summary>
    public SpellBattleAction GetSpellBattleAction(StaticString actionName)
    {
        for (int i = 0; i < this.SpellBattleActions.Length; ++i)
        {
            if (this.SpellBattleActions[i].Name == actionName)
                return this.SpellBattleActions[i];
        }
        return null;
    }

    /// <summary>
    /// Collects positions only from area effects of the battle action users available to the
    /// contender's empire, using its encounter's battle zone; other effect types, null areas and
    /// null position arrays are skipped. Overlapping areas are not merged: two areas of 3 tiles
    /// sharing one tile give 6 entries.
    /// </summary>
    public List<WorldPosition> GetAffectedPosition(Contender contender, WorldPosition targetPosition, WorldOrientation orientation, WorldParameters worldParameters)
    {
        List<WorldPosition> list = new List<WorldPosition>();
        List<BattleActionUser> availableBattleActionUser = this.GetAvailableBattleActionUser(contender.Empire);
        for (int i = 0; i < availableBattleActionUser.Count; i++)
        {
            BattleAction battleAction = availableBattleActionUser[i];
            for (int j = 0; j < battleAction.BattleEffects.Length; j++)
            {
                BattleEffects battleEffects = battleAction.BattleEffects[j];

                if (battleEffects is BattleEffectsArea)
                {
                    BattleEffectsArea battleEffectsArea = battleEffects as BattleEffectsArea;
                    IPathfindingArea area = battleEffectsArea.GetArea(targetPosition, orientation, null, worldParameters, contender.Encounter.BattleZone, null);
                    if (area != null)
                    {
                        WorldPosition[] worldPositions = area.GetWorldPositions(worldParameters);
                        if (worldPositions != null)
                        {
                            list.AddRange(worldPositions);
                        }
                    }
                }
            }
        }

        return list;
    }
}
