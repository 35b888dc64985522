using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

/// <summary>
/// Locks or unlocks every resolved quest target for the quest's initiator empire.
/// </summary>
public class QuestBehaviourTreeNode_Action_LockQuestTarget : QuestBehaviourTreeNode_Action
{
	[Flags]
	public enum QuestTargetLockOption
	{

		Lock = 0, 

		Unlock = 1, 
	}

	protected IQuestManagementService questManagementService;

	public QuestBehaviourTreeNode_Action_LockQuestTarget()
	{
		this.TargetVarName = string.Empty;
		this.TargetsGUID = null;
		this.TargetsEmpireIndex = null;
		this.TargetsRegionIndex = null;
		this.TargetsWorldPosition = null;
		// When the LockOption attribute is absent from the XML, this default stays, so the node
		// unlocks.
		this.Option = QuestBehaviourTreeNode_Action_LockQuestTarget.QuestTargetLockOption.Unlock;
	}

	[XmlAttribute("LockOption")]
	public QuestBehaviourTreeNode_Action_LockQuestTarget.QuestTargetLockOption Option
	{
		get;
		set;
	}

	[XmlAttribute("TargetVarName")]
	public string TargetVarName
	{
		get;
		set;
	}

	[XmlElement]
	public ulong[] TargetsGUID
	{
		get;
		set;
	}

	[XmlElement]
	public int[] TargetsEmpireIndex
	{
		get;
		set;
	}

	[XmlElement]
	public int[] TargetsRegionIndex
	{
		get;
		set;
	}

	[XmlElement]
	public WorldPosition[] TargetsWorldPosition
	{
		get;
		set;
	}

	protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		// When no target source resolves, the list is null and nothing is locked, but the node
		// still succeeds.
		List<QuestTarget> list = this.RetrieveQuestTargets(questBehaviour);
		if (list != null)
		{
			if (this.Option == QuestBehaviourTreeNode_Action_LockQuestTarget.QuestTargetLockOption.Lock)
			{
				for (int i = 0; i < list.Count; i++)
				{
					this.questManagementService.LockQuestTarget(list[i], questBehaviour.Initiator);
				}
			}
			else
			{
				for (int j = 0; j < list.Count; j++)
				{
					this.questManagementService.UnlockQuestTarget(list[j], questBehaviour.Initiator);
				}
			}
		}
		return State.Success;
	}

	/// <summary>
	/// Resolves targets from TargetVarName once and caches them as GUIDs or indexes in the arrays,
	/// so later calls reuse the stored identifiers. Only the first non-null array is used, checked
	/// in this order: GUID, empire, region, world position. Returns null if none is set.
	/// </summary>
	protected List<QuestTarget> RetrieveQuestTargets(QuestBehaviour questBehaviour)
	{
		IGameService service = Services.GetService<IGameService>();
		if (service == null)
		{
			return null;
		}
		Game refEmpires = service.Game as Game;
		if (refEmpires == null)
		{
			return null;
		}
		IGameEntityRepositoryService service2 = service.Game.Services.GetService<IGameEntityRepositoryService>();
		if (service2 == null)
		{
			Diagnostics.LogError("Unable to retrieve the game entity repository service.");
			return null;
		}
		List<QuestTarget> list = new List<QuestTarget>();
		// Execute uses this field, so this method must run first. Initialize ensures that.
		this.questManagementService = service.Game.Services.GetService<IQuestManagementService>();
		IEnumerable<IGameEntity> first;
		// The array is sized to every entity, but invalid GUIDs are skipped. For example, 3
		// entities with one invalid GUID give two stored GUIDs and a trailing 0.
		if (this.TargetsGUID == null && questBehaviour.TryGetQuestVariableValueByName<IGameEntity>(this.TargetVarName, out first))
		{
			int num = first.Count<IGameEntity>();
			this.TargetsGUID = new ulong[num];
			int num2 = 0;
			foreach (IGameEntity current in first)
			{
				if (current.GUID.IsValid)
				{
					this.TargetsGUID[num2] = (ulong)current.GUID;
					num2++;
				}
			}
		}
		// One variable is read as four empire types and the results are merged. The array is only
		// assigned when at least one empire is found, so it stays null and is retried on the next
		// call.
		if (this.TargetsEmpireIndex == null)
		{
			List<Empire> list2 = new List<Empire>();
			IEnumerable<Empire> collection;
			if (questBehaviour.TryGetQuestVariableValueByName<Empire>(this.TargetVarName, out collection))
			{
				list2.AddRange(collection);
			}
			IEnumerable<MajorEmpire> collection2;
			if (questBehaviour.TryGetQuestVariableValueByName<MajorEmpire>(this.TargetVarName, out collection2))
			{
				list2.AddRange(collection2.Cast<Empire>());
			}
			IEnumerable<MinorEmpire> collection3;
			if (questBehaviour.TryGetQuestVariableValueByName<MinorEmpire>(this.TargetVarName, out collection3))
			{
				list2.AddRange(collection3.Cast<Empire>());
			}
			IEnumerable<NavalEmpire> collection4;
			if (questBehaviour.TryGetQuestVariableValueByName<NavalEmpire>(this.TargetVarName, out collection4))
			{
				list2.AddRange(collection4.Cast<Empire>());
			}
			int count = list2.Count;
			if (count > 0)
			{
				this.TargetsEmpireIndex = new int[count];
				for (int i = 0; i < count; i++)
				{
					this.TargetsEmpireIndex[i] = list2[i].Index;
				}
			}
		}
		if (this.TargetsRegionIndex == null)
		{
			IEnumerable<Region> first2;
			if (questBehaviour.TryGetQuestVariableValueByName<Region>(this.TargetVarName, out first2))
			{
				int num3 = first2.Count<Region>();
				this.TargetsRegionIndex = new int[num3];
				int num4 = 0;
				foreach (Region current2 in first2)
				{
					this.TargetsRegionIndex[num4] = current2.Index;
					num4++;
				}
			}
		}
		if (this.TargetsWorldPosition == null)
		{
			IEnumerable<WorldPosition> first3;
			if (questBehaviour.TryGetQuestVariableValueByName<WorldPosition>(this.TargetVarName, out first3))
			{
				int num5 = first3.Count<WorldPosition>();
				this.TargetsWorldPosition = new WorldPosition[num5];
				int num6 = 0;
				foreach (WorldPosition current3 in first3)
				{
					this.TargetsWorldPosition[num6] = current3;
					num6++;
				}
			}
		}
		// GUIDs win even when the other arrays were also filled from the same variable.
		if (this.TargetsGUID != null)
		{
			for (int j = 0; j < this.TargetsGUID.Length; j++)
			{
				IGameEntity entity = null;
				// GUIDs that are no longer in the repository are dropped without logging.
				if (service2.TryGetValue((GameEntityGUID)this.TargetsGUID[j], out entity))
				{
					list.Add(new QuestTargetGameEntity(entity));
				}
			}
			return list;
		}
		if (this.TargetsEmpireIndex != null)
		{
			for (int k = 0; k < this.TargetsEmpireIndex.Length; k++)
			{
				int num7 = this.TargetsEmpireIndex[k];
				// Stored indexes go straight into Empires, so they must be valid for the current
				// game.
				list.Add(new QuestTargetEmpire(refEmpires.Empires[num7]));
			}
			return list;
		}
		if (this.TargetsRegionIndex != null)
		{
			for (int l = 0; l < this.TargetsRegionIndex.Length; l++)
			{
				int index = this.TargetsRegionIndex[l];
				list.Add(new QuestTargetRegion(refEmpires.World.Regions[index]));
			}
			return list;
		}
		if (this.TargetsWorldPosition != null)
		{
			for (int m = 0; m < this.TargetsWorldPosition.Length; m++)
			{
				list.Add(new QuestTargetWorldPosition(this.TargetsWorldPosition[m]));
			}
			return list;
		}
		return null;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// Resolving here caches the identifiers and the service before the first Execute.
		this.RetrieveQuestTargets(questBehaviour);
		return base.Initialize(questBehaviour);
	}
}
