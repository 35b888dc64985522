/*
 * Succeeds on a faction assimilated event whose faction name equals the resolved FactionName.
 * Initialize fills that name from the FactionName attribute. If the attribute is empty, it reads a
 * quest variable whose text must name a faction in the faction database. If any lookup fails, it
 * logs an error and returns false.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_FactionAssimilated : QuestBehaviourTreeNode_Decorator<EventFactionAssimilated>
{
    public QuestBehaviourTreeNode_Decorator_FactionAssimilated()
    {
        FactionName = string.Empty;
    }

    [XmlAttribute("FactionNameVarName")]
    public string FactionNameVarName { get; set; }

    [XmlAttribute("FactionName")]
    public string FactionNameValue { get; set; }

    /// <summary>
    /// This holds the resolved name. Once it is non-empty, Initialize skips all resolution, so a
    /// reloaded node keeps the name it chose earlier.
    /// </summary>
    [XmlElement]
    public string FactionName { get; set; }


    protected override State Execute(QuestBehaviour questBehaviour, EventFactionAssimilated e, params object[] parameters)
    {
        // A null faction fails here instead of throwing.
        if (e.Faction != null && e.Faction.Name == (StaticString)FactionName)
            return State.Success;
        return State.Failure;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // The literal attribute takes precedence: with FactionName="X" and a variable name also
        // set, X is used and the variable is never read.
        if (FactionName == string.Empty && !string.IsNullOrEmpty(FactionNameValue))
        {
            FactionName = FactionNameValue;
        }

        if (FactionName == string.Empty)
        {
            string text;
            if (!questBehaviour.TryGetQuestVariableValueByName((StaticString)this.FactionNameVarName, out text))
            {
                Diagnostics.LogError("Decorator_FactionAssimilated: Wasn't able to find '{0}' in quest variables.", new object[]
                {
                    this.FactionNameVarName
                });
                return false;
            }
            IDatabase<Faction> database = Databases.GetDatabase<Faction>(false);
            if (database == null)
            {
                Diagnostics.LogError("Decorator_FactionAssimilated: Cannot retrieve faction database.");
                return false;
            }
            Faction faction;
            if (!database.TryGetValue((StaticString)text, out faction))
            {
                Diagnostics.LogError("Decorator_FactionAssimilated: Faction does not exist (name: '{0}') ", new object[]
                {
                    text
                });
                return false;
            }
            FactionName = text;
        }
        return true;
    }
}
