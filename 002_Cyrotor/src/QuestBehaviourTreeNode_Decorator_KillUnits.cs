/*
 * Succeeds on a units-killed event once enough of the killed units match the listed design name
 * patterns, or once enough units died when no patterns are given. The quest-initiator filter is
 * checked first, and an event that fails it fails the node.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_KillUnits : QuestBehaviourTreeNode_Decorator<EventUnitsKilledInAction>
{
    [XmlAttribute]
    public int NumberOfUnits { get; set; }

    [XmlElement("UnitDesignName")]
    public string[] UnitDesignNames { get; set; }

    protected override State Execute(QuestBehaviour questBehaviour, EventUnitsKilledInAction e, params object[] parameters)
    {
        if (!CheckAgainstQuestInitiatorFilter(questBehaviour, e, this.QuestInitiatorFilter))
        {
            return State.Failure;
        }

        // Zero or a negative count makes any event that passes the filter succeed.
        if (this.NumberOfUnits <= 0)
        {
            return State.Success;
        }

        // Each unit is compared with every pattern, case-insensitively with wildcards, so a unit
        // matching two patterns counts twice. With NumberOfUnits 3, two kills where each matches
        // two patterns reach 3 on the second kill and succeed early.
        if (this.UnitDesignNames != null && this.UnitDesignNames.Length > 0)
        {
            if (e.UnitsKilledInAction != null && e.UnitsKilledInAction.Count > 0)
            {
                int unitCount = 0;
                for (int indexUnit = 0; indexUnit < e.UnitsKilledInAction.Count; indexUnit++)
                {
                    for (int unitDesignNames = 0; unitDesignNames < this.UnitDesignNames.Length; unitDesignNames++)
                    {
                        if (Cyrotor.String.WildcardCompare((string)e.UnitsKilledInAction[indexUnit].UnitDesign.Name, this.UnitDesignNames[unitDesignNames], true))
                        {
                            unitCount++;
                            if (unitCount >= this.NumberOfUnits)
                            {
                                return State.Success;
                            }
                        }
                    }
                }
            }
        }
        else if (e.UnitsKilledInAction.Count >= this.NumberOfUnits)
        {
            return State.Success;
        }

        return State.Failure;
    }
}
