/*
 * Quest condition node that succeeds when a fortress's occupant has the index EmpireIndex. The
 * fortress GUID is set in XML or taken from a fortress quest variable, and the entity is then
 * fetched from the repository and cached. Initialize and CheckCondition both call
 * RetrieveFortress, so a fortress that could not be found at Initialize is looked for again on
 * each check. The empire index is resolved only once, in Initialize.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class QuestBehaviourTreeNode_ConditionCheck_IsFortressOwnedByEmpire : QuestBehaviourTreeNode_ConditionCheck
{
	/// <summary>
	/// This is the cached entity; XmlIgnore keeps it out of serialized data, so only FortressGUID
	/// is stored.
	/// </summary>
	[XmlIgnore]
	protected Fortress fortress;

	public QuestBehaviourTreeNode_ConditionCheck_IsFortressOwnedByEmpire()
	{
		this.EmpireIndex = -1;
		// A zero GUID and an index of -1 mark values that are still unresolved.
		this.FortressGUID = GameEntityGUID.Zero;
	}

	[XmlAttribute("FortressVarName")]
	public string FortressVarName { get; set; }

	[XmlAttribute("EmpireVarName")]
	public string EmpireVarName { get; set; }

	[XmlElement]
	public ulong FortressGUID { get; set; }

	[XmlElement]
	public int EmpireIndex { get; set; }

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, GameEvent gameEvent, params object[] parameters)
	{
		this.RetrieveFortress(questBehaviour);
		// Ownership is tested by occupant index; an unresolved fortress gives Failure.
		if (this.fortress != null && this.fortress.Occupant.Index == this.EmpireIndex)
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Success;
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		// A fortress that is not found does not fail Initialize; only resolving the empire can.
		this.RetrieveFortress(questBehaviour);
		if (this.EmpireIndex == -1)
		{
			Empire empire;
			if (questBehaviour.TryGetQuestVariableValueByName(this.EmpireVarName, out empire))
			{
				if (empire == null)
				{
					Diagnostics.LogError("Empire is null, quest variable (varname: '{0}')", new object[]
					{
						this.EmpireVarName
					});
					return false;
				}
				this.EmpireIndex = empire.Index;
			}
			else
			{
				Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[]
				{
					this.EmpireVarName
				});
				return false;
			}
		}
		return base.Initialize(questBehaviour);
	}

	protected void RetrieveFortress(QuestBehaviour questBehaviour)
	{
		if (this.fortress != null)
		{
			return;
		}
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			Diagnostics.LogError("Failed to retrieve the game service.");
		}
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Failed to retrieve the game entity repository service.");
		}
		Fortress fortress;
		// The variable is read only while no GUID is known. Storing the GUID lets later retries
		// skip the variable and go straight to the repository.
		if (this.FortressGUID == GameEntityGUID.Zero && questBehaviour.TryGetQuestVariableValueByName(this.FortressVarName, out fortress))
		{
			this.FortressGUID = fortress.GUID;
		}
		IGameEntity gameEntity;
		if (this.FortressGUID != GameEntityGUID.Zero && gameEntityRepositoryService.TryGetValue(this.FortressGUID, out gameEntity))
		{
			// The as cast yields null for an entity that is not a Fortress, so the field stays
			// empty and the next call tries again.
			this.fortress = (gameEntity as Fortress);
		}
	}
}
