/*
 * Removes a hero unit for the quest's initiating empire by posting a remove-hero order to the
 * server player controller. Initialize resolves the unit from the quest variable named by
 * TargetUnitVarName and stores its GUID, and Execute then posts the order using that GUID.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using UnityEngine;

public class QuestBehaviourTreeNode_Action_RemoveHero : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_RemoveHero()
	{
		// Zero marks the GUID as not yet resolved; both Initialize and Execute test for it.
		this.TargetUnitGUID = 0uL;
	}

	[XmlAttribute("TargetUnitVarName")]
	public string TargetUnitVarName
	{
		get;
		set;
	}

	[XmlElement]
	public ulong TargetUnitGUID
	{
		get;
		set;
	}

	protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		// If no GUID was ever resolved, nothing is posted, yet the node still succeeds.
		if (this.TargetUnitGUID != 0uL)
		{
			OrderRemoveHero order = new OrderRemoveHero(questBehaviour.Initiator.Index, (GameEntityGUID)this.TargetUnitGUID);
			questBehaviour.Initiator.PlayerControllers.Server.PostOrder(order);
		}
		return State.Success;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// A GUID already set, for example from data, skips the variable lookup; every failure
		// below logs an error and returns false.
		if (this.TargetUnitGUID == 0uL)
		{
			Unit unit;
			if (questBehaviour.TryGetQuestVariableValueByName<Unit>(this.TargetUnitVarName, out unit))
			{
				if (unit == null)
				{
					Diagnostics.LogError("Target (varname: '{0}') is null", new object[]
					{
						this.TargetUnitVarName
					});
					return false;
				}
				if (!unit.GUID.IsValid)
				{
					Diagnostics.LogError("Target's GUID (varname: '{0}') isn't valid", new object[]
					{
						this.TargetUnitVarName
					});
					return false;
				}
				this.TargetUnitGUID = (ulong)unit.GUID;
			}
			else
			{
				Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[]
				{
					this.TargetUnitVarName
				});
				return false;
			}
		}
		return base.Initialize(questBehaviour);
	}
}
