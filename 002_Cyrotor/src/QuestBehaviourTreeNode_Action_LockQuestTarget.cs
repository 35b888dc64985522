/*
 * Resolves a set of quest targets and locks or unlocks each of them for the quest's initiating
 * empire through the quest management service. RetrieveQuestTargets reads the quest variable named
 * by TargetVarName and stores it as GUID, empire-index, region-index or world-position arrays.
 * These arrays are serialized and stay filled once set, so later calls reuse them instead of
 * reading the variable again. Initialize runs the retrieval once up front. Execute runs it again,
 * which also assigns the questManagementService field that the lock and unlock calls depend on.
 */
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

public class QuestBehaviourTreeNode_Action_LockQuestTarget : QuestBehaviourTreeNode_Action
{
	/// <summary>
	/// Lock is 0, so Option is compared by equality rather than tested as a flag bit, and every
	/// value other than Lock takes the unlock path in Execute.
	/// </summary>
	[Flags]
	public enum QuestTargetLockOption
	{

		Lock = 0, 

		Unlock = 1, 
	}

	/// <summary>
	/// Assigned inside RetrieveQuestTargets, so it is only usable after that method has passed its
	/// service checks.
	/// </summary>
	protected IQuestManagementService questManagementService;

	public QuestBehaviourTreeNode_Action_LockQuestTarget()
	{
		this.TargetVarName = string.Empty;
		this.TargetsGUID = null;
		this.TargetsEmpireIndex = null;
		this.TargetsRegionIndex = null;
		this.TargetsWorldPosition = null;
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
		// This call also refreshes questManagementService before the loops below use it.
		List<QuestTarget> questTargets = this.RetrieveQuestTargets(questBehaviour);
		// A null list means a service was missing or no target array could be filled; the node
		// still reports Success.
		if (questTargets != null)
		{
			if (this.Option == QuestBehaviourTreeNode_Action_LockQuestTarget.QuestTargetLockOption.Lock)
			{
				for (int i = 0; i < questTargets.Count; i++)
				{
					this.questManagementService.LockQuestTarget(questTargets[i], questBehaviour.Initiator);
				}
			}
			else
			{
				for (int j = 0; j < questTargets.Count; j++)
				{
					this.questManagementService.UnlockQuestTarget(questTargets[j], questBehaviour.Initiator);
				}
			}
		}
		return State.Success;
	}

	/// <summary>
	/// Fills each target array that is still null from the quest variable, then builds targets from
	/// only the first non-null array, in the order GUIDs, empire indices, region indices, world
	/// positions. For example, if TargetsGUID was loaded from data, the variable is never read for
	/// entities, and the filled empire, region and position arrays are ignored when the list is
	/// built.
	/// </summary>
	protected List<QuestTarget> RetrieveQuestTargets(QuestBehaviour questBehaviour)
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			return null;
		}
		Game game = gameService.Game as Game;
		if (game == null)
		{
			return null;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Unable to retrieve the game entity repository service.");
			return null;
		}
		List<QuestTarget> questTargets = new List<QuestTarget>();
		this.questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
		IEnumerable<IGameEntity> entities;
		// Entities are read only when no GUIDs are stored yet; only entities with a valid GUID are
		// copied, filling the array from the front.
		if (this.TargetsGUID == null && questBehaviour.TryGetQuestVariableValueByName<IGameEntity>(this.TargetVarName, out entities))
		{
			int entityCount = entities.Count<IGameEntity>();
			this.TargetsGUID = new ulong[entityCount];
			int guidIndex = 0;
			foreach (IGameEntity gameEntity in entities)
			{
				if (gameEntity.GUID.IsValid)
				{
					this.TargetsGUID[guidIndex] = (ulong)gameEntity.GUID;
					guidIndex++;
				}
			}
		}
		// The same variable name is probed as Empire and as each of the MajorEmpire, MinorEmpire
		// and NavalEmpire types, and every match is appended in that order.
		if (this.TargetsEmpireIndex == null)
		{
			List<Empire> empires = new List<Empire>();
			IEnumerable<Empire> empireTargets;
			if (questBehaviour.TryGetQuestVariableValueByName<Empire>(this.TargetVarName, out empireTargets))
			{
				empires.AddRange(empireTargets);
			}
			IEnumerable<MajorEmpire> majorEmpires;
			if (questBehaviour.TryGetQuestVariableValueByName<MajorEmpire>(this.TargetVarName, out majorEmpires))
			{
				empires.AddRange(majorEmpires.Cast<Empire>());
			}
			IEnumerable<MinorEmpire> minorEmpires;
			if (questBehaviour.TryGetQuestVariableValueByName<MinorEmpire>(this.TargetVarName, out minorEmpires))
			{
				empires.AddRange(minorEmpires.Cast<Empire>());
			}
			IEnumerable<NavalEmpire> navalEmpires;
			if (questBehaviour.TryGetQuestVariableValueByName<NavalEmpire>(this.TargetVarName, out navalEmpires))
			{
				empires.AddRange(navalEmpires.Cast<Empire>());
			}
			int count = empires.Count;
			// The array is only created when at least one empire was found, so an empty result
			// leaves it null and the variable is probed again on the next call.
			if (count > 0)
			{
				this.TargetsEmpireIndex = new int[count];
				for (int i = 0; i < count; i++)
				{
					this.TargetsEmpireIndex[i] = empires[i].Index;
				}
			}
		}
		// Unlike the empire case, a variable that resolves to no regions still produces a
		// non-null, empty array.
		if (this.TargetsRegionIndex == null)
		{
			IEnumerable<Region> regions;
			if (questBehaviour.TryGetQuestVariableValueByName<Region>(this.TargetVarName, out regions))
			{
				int regionCount = regions.Count<Region>();
				this.TargetsRegionIndex = new int[regionCount];
				int regionIndex = 0;
				foreach (Region region in regions)
				{
					this.TargetsRegionIndex[regionIndex] = region.Index;
					regionIndex++;
				}
			}
		}
		if (this.TargetsWorldPosition == null)
		{
			IEnumerable<WorldPosition> positions;
			if (questBehaviour.TryGetQuestVariableValueByName<WorldPosition>(this.TargetVarName, out positions))
			{
				int positionCount = positions.Count<WorldPosition>();
				this.TargetsWorldPosition = new WorldPosition[positionCount];
				int positionIndex = 0;
				foreach (WorldPosition position in positions)
				{
					this.TargetsWorldPosition[positionIndex] = position;
					positionIndex++;
				}
			}
		}
		if (this.TargetsGUID != null)
		{
			for (int j = 0; j < this.TargetsGUID.Length; j++)
			{
				IGameEntity entity = null;
				// GUIDs with no entity in the repository are skipped rather than failing the whole
				// lookup.
				if (gameEntityRepositoryService.TryGetValue((GameEntityGUID)this.TargetsGUID[j], out entity))
				{
					questTargets.Add(new QuestTargetGameEntity(entity));
				}
			}
			return questTargets;
		}
		if (this.TargetsEmpireIndex != null)
		{
			for (int k = 0; k < this.TargetsEmpireIndex.Length; k++)
			{
				int empireIndex = this.TargetsEmpireIndex[k];
				// The stored index is used directly into game.Empires; region indices below are
				// used the same way with game.World.Regions.
				questTargets.Add(new QuestTargetEmpire(game.Empires[empireIndex]));
			}
			return questTargets;
		}
		if (this.TargetsRegionIndex != null)
		{
			for (int l = 0; l < this.TargetsRegionIndex.Length; l++)
			{
				int index = this.TargetsRegionIndex[l];
				questTargets.Add(new QuestTargetRegion(game.World.Regions[index]));
			}
			return questTargets;
		}
		if (this.TargetsWorldPosition != null)
		{
			for (int m = 0; m < this.TargetsWorldPosition.Length; m++)
			{
				questTargets.Add(new QuestTargetWorldPosition(this.TargetsWorldPosition[m]));
			}
			return questTargets;
		}
		return null;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// Resolving here caches the target arrays before the first Execute.
		this.RetrieveQuestTargets(questBehaviour);
		return base.Initialize(questBehaviour);
	}
}
