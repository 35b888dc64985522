/*
 * Decides whether an army-destroyed event meets this quest node, using an army GUID and an empire
 * index. Initialize resolves the named quest variables into EnemyArmyGUID and FocusedEmpireIndex,
 * and Execute compares each event against them. With no variable names set, every event succeeds.
 * With only an army resolved, the event's army GUID must match. Otherwise the event's empire must
 * match FocusedEmpireIndex, and if an army variable is named its GUID must match too.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor;

public class QuestBehaviourTreeNode_Decorator_ArmyDestroyed : QuestBehaviourTreeNode_Decorator<EventArmyDestroyed>
{
    public QuestBehaviourTreeNode_Decorator_ArmyDestroyed()
	{
        this.EnemyArmyGUIDVarName = string.Empty;
		this.FocusedEmpireVarName = string.Empty;
	}

    [XmlElement("EnemyArmyGUIDVarName")]
	public string EnemyArmyGUIDVarName { get; set; }

    [XmlAttribute("FocusedEmpireVarName")]
	public string FocusedEmpireVarName { get; set; }

    [XmlElement]
    public ulong EnemyArmyGUID { get; set; }

    [XmlElement]
	public int FocusedEmpireIndex { get; set; }

	/// <summary>
	/// Must run before Execute; a failed lookup leaves the previous value (zero or the XML value)
	/// in place.
	/// </summary>
	protected override bool Initialize(QuestBehaviour questBehaviour)
    {
		if (this.EnemyArmyGUIDVarName != string.Empty)
		{
            ulong targetEnemyArmyGUID = (ulong)GameEntityGUID.Zero;
            if (questBehaviour.TryGetQuestVariableValueByName<ulong>(this.EnemyArmyGUIDVarName, out targetEnemyArmyGUID))
			{
				this.EnemyArmyGUID = targetEnemyArmyGUID;
			}
		}

		MajorEmpire focusedEmpire;
		if (this.FocusedEmpireVarName != string.Empty
			&& questBehaviour.TryGetQuestVariableValueByName<MajorEmpire>(this.FocusedEmpireVarName, out focusedEmpire)
			)
		{
			this.FocusedEmpireIndex = focusedEmpire.Index;
		}
		
		return base.Initialize(questBehaviour);
	}

    protected override State Execute(QuestBehaviour questBehaviour, EventArmyDestroyed e, params object[] parameters)
	{
		if (this.EnemyArmyGUIDVarName == string.Empty && this.FocusedEmpireVarName == string.Empty)
		{
			return State.Success;
		}

        ulong checkArmyGUID = this.EnemyArmyGUID;
		bool back = false;

        //単一ユニット指定判定
        if (this.EnemyArmyGUID != (ulong)GameEntityGUID.Zero && this.FocusedEmpireVarName == string.Empty)
        {
            // Reached only when an army GUID was resolved and no empire variable is named, so the
            // empire is ignored.
            if(checkArmyGUID == e.ArmyGUID) return State.Success;
            else return State.Failure;
        }

		// Also reached when the army variable is named but did not resolve; the check below then
		// fails, because checkArmyGUID is zero.
		back = this.BelongsToTargetedEmpire(questBehaviour, e);

		if (back)
		{
			if (this.EnemyArmyGUIDVarName == string.Empty || ((ulong)GameEntityGUID.Zero != checkArmyGUID && checkArmyGUID == e.ArmyGUID))
			{
				return State.Success;
			}
		}

		return State.Failure;
	}

	private bool BelongsToTargetedEmpire(QuestBehaviour questBehaviour, EventArmyDestroyed e)
	{
		// Events with the zero GUID never match. FocusedEmpireIndex stays 0 unless Initialize or
		// XML set it, so an event with ArmyEmpireIndex 0 matches in that case.
		if ((ulong)GameEntityGUID.Zero != e.ArmyGUID
			&& this.FocusedEmpireIndex == e.ArmyEmpireIndex
			)
		{
			return true;
		}
		return false;
	}
}
