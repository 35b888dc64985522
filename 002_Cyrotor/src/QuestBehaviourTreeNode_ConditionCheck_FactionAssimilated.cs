/*
 * Condition that succeeds when an empire's interior department lists a faction with a given name
 * among its assimilated factions. The name comes from the XML or, when empty, from the quest
 * variable named by FactionNameVarName, which Initialize checks against the faction database
 * before storing it. The empire checked is the one carried by the event, or the quest initiator
 * when there is no event.
 */
#region Namespaces

using System.Linq;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

/// <summary>
/// Condition check for checking if a certain faction has been assimimilated by a certain Endless Faction.
/// </summary>
public class QuestBehaviourTreeNode_ConditionCheck_FactionAssimilated : QuestBehaviourTreeNode_ConditionCheck
{
    #region Constructors

    public QuestBehaviourTreeNode_ConditionCheck_FactionAssimilated()
    {
        // Empty marks the name as unset, which makes Initialize look it up.
        this.FactionName = string.Empty;
    }

    #endregion

    #region Properties

    [XmlAttribute("FactionNameVarName")]
    public string FactionNameVarName { get; set; }

    [XmlElement]
    public string FactionName { get; set; }

    #endregion

    #region Methods

    public override State CheckCondition(QuestBehaviour questBehaviour, GameEvent gameEvent, params object[] parameters)
    {
        DepartmentOfTheInterior departmentOfTheInterior = null;

        // if we have an event, use the event's empire
        if (gameEvent != null)
            departmentOfTheInterior = gameEvent.Empire.GetAgency<DepartmentOfTheInterior>();

        else
            departmentOfTheInterior = questBehaviour.Initiator.GetAgency<DepartmentOfTheInterior>();

        // Factions are compared by exact Name, and an empty FactionName always gives Failure.
        if (!string.IsNullOrEmpty(this.FactionName) && departmentOfTheInterior.AssimilatedFactions.Any(match => match.Name == this.FactionName))
            return State.Success;

        return State.Failure;
    }

    public override bool Initialize(QuestBehaviour questBehaviour)
    {

        // The comparison is equality with string.Empty, so only an empty name triggers the quest
        // variable lookup.
        if (this.FactionName == string.Empty)
        {
            string factionNameVarName;
            if (questBehaviour.TryGetQuestVariableValueByName(this.FactionNameVarName, out factionNameVarName) == false)
            {
                Diagnostics.LogError("Decorator_FactionAssimilated: Wasn't able to find '{0}' in quest variables.", this.FactionNameVarName);
                return false;
            }

            IDatabase<Faction> factionDatabase = Databases.GetDatabase<Faction>(false);
            if (factionDatabase == null)
            {
                Diagnostics.LogError("Decorator_FactionAssimilated: Cannot retrieve faction database.");
                return false;
            }

            Faction faction = null;
            // The database lookup only confirms the faction exists; just the name string is kept.
            if (factionDatabase.TryGetValue(factionNameVarName, out faction) == false)
            {
                Diagnostics.LogError("Decorator_FactionAssimilated: Faction does not exist (name: '{0}') ", factionNameVarName);
                return false;
            }

            this.FactionName = factionNameVarName;
        }

        return true;
    }

    #endregion
}
