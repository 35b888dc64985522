/*
 * Filters booster-activated events. It fails when there is no booster or when the booster's
 * instigator is not the event's empire. If BoosterName is set, it then succeeds only when the
 * definition name equals it (Full) or contains it (Partial).
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor;

public class QuestBehaviourTreeNode_Decorator_BoosterActivated : QuestBehaviourTreeNode_Decorator<EventBoosterActivated>
{
    public enum BoosterNameSearchType
    {
        Full,
        Partial
    }
    public QuestBehaviourTreeNode_Decorator_BoosterActivated()
	{
        this.BoosterName = string.Empty;
        this.SearchType = BoosterNameSearchType.Full;
    }

    [XmlAttribute]
    public string BoosterName { get; set; }

    [XmlAttribute]
    public BoosterNameSearchType SearchType { get; set; }

    protected override State Execute(QuestBehaviour questBehaviour, EventBoosterActivated e, params object[] parameters)
    {
        if (e.Booster == null)
        {
            return State.Failure;
        }

        // A booster that another empire triggered for this empire is rejected.
        if (e.Booster.InstigatorEmpireIndex != e.Empire.Index)
        {
            return State.Failure;
        }

        // A null or empty BoosterName accepts any booster from the event's own empire.
        if (!string.IsNullOrEmpty(this.BoosterName))
        {
            switch (this.SearchType)
            {
                case BoosterNameSearchType.Full:
                    if (e.Booster.BoosterDefinition.Name == this.BoosterName)
                    {
                        return State.Success;
                    }

                    break;

                case BoosterNameSearchType.Partial:
                    // Contains is a case-sensitive ordinal substring test, e.g. "Food" matches
                    // "BoosterFoodLarge" but not "BoosterfoodLarge".
                    if (e.Booster.BoosterDefinition.Name.ToString().Contains(this.BoosterName))
                    {
                        return State.Success;
                    }

                    break;
            }

            // A SearchType outside the two cases also ends here as Failure.
            return State.Failure;
        }

        return State.Success;
    }
}
