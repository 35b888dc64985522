/*
 * Filters hero-assignment events by hero and by the entity the hero is newly assigned to.
 * Initialize fills TargetHeroGUID and GarrisonGUID from named quest variables when no GUID was
 * serialized, and Execute compares each event against them. A GUID of zero turns off its own
 * check. Initialize logs and returns false if a named variable can't be read, is null or has an
 * invalid GUID, and it calls the base Initialize only after both lookups succeed.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_HeroAssignment : QuestBehaviourTreeNode_Decorator<EventHeroAssignment>
{
    [XmlAttribute]
    public string TargetHeroVarName { get; set; }

    [XmlAttribute]
    public string TargetGarrisonVarName { get; set; }

    [XmlElement]
    public ulong TargetHeroGUID { get; set; }

    [XmlElement]
    public ulong GarrisonGUID { get; set; }

    public QuestBehaviourTreeNode_Decorator_HeroAssignment()
    {
        // Zero means "any": Execute skips the matching check while a GUID stays zero.
        this.TargetHeroGUID = 0;
        this.GarrisonGUID = 0;
    }

    protected override State Execute(QuestBehaviour questBehaviour, EventHeroAssignment e, params object[] parameters)
    {
        // An event with no new assignment fails even when both GUIDs are zero.
        if (e.NewAssignment == null)
        {
            return State.Failure;
        }

        // For example, with TargetHeroGUID 0 any hero passes this check, and only the assignment
        // filter below can reject the event.
        if (this.TargetHeroGUID != 0 && e.GameEntityGUID != (GameEntityGUID)this.TargetHeroGUID)
        {
            return State.Failure;
        }

        if (this.GarrisonGUID != 0 && e.NewAssignment.GUID != (GameEntityGUID)this.GarrisonGUID)
        {
            return State.Failure;
        }

        return State.Success;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // A serialized GUID takes priority over the variable name. A resolved GUID is stored, so
        // on a later Initialize this lookup is skipped.
        if (this.TargetHeroGUID == 0 && !string.IsNullOrEmpty(this.TargetHeroVarName))
        {
            Unit hero;
            if (questBehaviour.TryGetQuestVariableValueByName<Unit>((StaticString)this.TargetHeroVarName, out hero))
            {
                if (hero == null)
                {
                    Diagnostics.LogError("Target (varname: '{0}') is null", new object[] { this.TargetHeroVarName });
                    return false;
                }

                GameEntityGUID entityGUID = hero.GUID;
                if (!entityGUID.IsValid)
                {
                    Diagnostics.LogError("Target's GUID (varname: '{0}') isn't valid", new object[] { this.TargetHeroVarName });
                    return false;
                }

                // The hero is kept only as its GUID, so Execute needs no quest-variable access.
                this.TargetHeroGUID = (ulong)hero.GUID;
            }
            else
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[] { this.TargetHeroVarName });
                return false;
            }
        }

        // This follows the same rules as the hero lookup, with the GUID compared against
        // e.NewAssignment in Execute.
        if (this.GarrisonGUID == 0 && !string.IsNullOrEmpty(this.TargetGarrisonVarName))
        {
            Garrison garrison;
            if (questBehaviour.TryGetQuestVariableValueByName<Garrison>((StaticString)this.TargetGarrisonVarName, out garrison))
            {
                if (garrison == null)
                {
                    Diagnostics.LogError("Target (varname: '{0}') is null", new object[] { this.TargetGarrisonVarName });
                    return false;
                }

                if (!garrison.GUID.IsValid)
                {
                    Diagnostics.LogError("Target's GUID (varname: '{0}') isn't valid", new object[] { this.TargetGarrisonVarName });
                    return false;
                }

                this.GarrisonGUID = (ulong)garrison.GUID;
            }
            else
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[] { this.TargetGarrisonVarName });
                return false;
            }
        }

        // The base class is reached only when every requested lookup has succeeded.
        return base.Initialize(questBehaviour);
    }
}
