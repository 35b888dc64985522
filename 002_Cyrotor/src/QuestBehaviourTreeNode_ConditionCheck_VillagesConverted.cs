/*
 * Quest behaviour-tree condition on a set of villages that succeeds when all of them, or any one
 * of them, has been converted, as TargetOption selects. The villages come from a quest variable.
 * Their GUIDs are kept in serialized VillagesGUIDs, and RetrieveVillages resolves them through the
 * game entity repository into a cached list. Initialize clears the cache and rebuilds it, and
 * CheckCondition rebuilds it only while it is still null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_ConditionCheck_VillagesConverted : QuestBehaviourTreeNode_ConditionCheck
{
	public QuestBehaviourTreeNode_ConditionCheck_VillagesConverted()
	{
		VillagesGUIDs = null;
		this.villages = null;
	}

	[XmlAttribute("VillagesVarName")]
	public string VillagesVarName { get; set; }

	[XmlAttribute("TargetOption")]
	public VillagesDestroyedTargetOption TargetOption { get; set; }

	[XmlElement]
	public ulong[] VillagesGUIDs { get; set; }

	/// <summary>
	/// This is a runtime cache that is not serialized. It is rebuilt from VillagesGUIDs after
	/// loading.
	/// </summary>
	[XmlIgnore]
	protected List<Village> villages;

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, Cyrotor.Unity.Event.GameEvent gameEvent, params object[] parameters)
	{
		// Once the list exists this returns at once, so the repository is queried only until a
		// list has been built.
		this.RetrieveVillages(questBehaviour);

		if (this.villages != null)
		{
			// && binds tighter than ||. An empty list gives Success for All, because the loop
			// finds nothing unconverted, and Failure for Any.
			if (this.TargetOption == VillagesDestroyedTargetOption.All && this.HaveAllVillagesBeenConverted()
				|| this.TargetOption == VillagesDestroyedTargetOption.Any && this.HasOneVillageBeenConverted())
			{
				return Cyrotor.Unity.AI.BehaviourTree.State.Success;
			}
		}

		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		// Clearing the cache forces a fresh resolution even if a list was built before.
		villages = null;
		this.RetrieveVillages(questBehaviour);
		return base.Initialize(questBehaviour);
	}

	protected bool HaveAllVillagesBeenConverted()
	{
		foreach (Village village in this.villages)
		{
			if (!village.HasBeenConverted)
			{
				return false;
			}
		}

		return true;
	}

	protected bool HasOneVillageBeenConverted()
	{
		foreach (Village village in this.villages)
		{
			if (village.HasBeenConverted)
			{
				return true;
			}
		}

		return false;
	}

	protected void RetrieveVillages(QuestBehaviour questBehaviour)
	{
		if (this.villages != null)
		{
			return;
		}

		Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		if (gameService == null)
		{
			Cyrotor.Diagnostics.LogError("Failed to retrieve the game service.");
		}

		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Cyrotor.Diagnostics.LogError("Failed to retrieve the game entity repository service.");
		}

		IEnumerable<Village> questVillages;
		// GUIDs are taken from the quest variable only when none were already stored, so
		// serialized GUIDs take precedence.
		if (this.VillagesGUIDs == null && questBehaviour.TryGetQuestVariableValueByName(this.VillagesVarName, out questVillages))
		{
			int villagesCount = questVillages.Count();
			VillagesGUIDs = new ulong[villagesCount];

			int villageIndex = 0;
			foreach (var village in questVillages)
			{
				// The GUIDs keep the variable's enumeration order, one slot per village.
				VillagesGUIDs[villageIndex] = (ulong)village.GUID;
				++villageIndex;
			}
		}

		// If no GUIDs could be found, villages stays null, CheckCondition fails, and the next call
		// tries again.
		if (this.VillagesGUIDs != null)
		{
			villages = new List<Village>();
			for (int i = 0; i < this.VillagesGUIDs.Length; ++i)
			{
				IGameEntity gameEntity;
				// GUIDs missing from the repository, and entities that are not villages, are
				// skipped, so the list can be shorter than the GUID array.
				if (gameEntityRepositoryService.TryGetValue((GameEntityGUID)this.VillagesGUIDs[i], out gameEntity))
				{
					Village village = gameEntity as Village;
					if (village != null)
					{
						this.villages.Add(village);
					}
				}
			}
		}
	}

	/// <summary>
	/// Any is 0, so it is the value when the TargetOption attribute is absent.
	/// </summary>
	[System.Flags]
	public enum VillagesDestroyedTargetOption
	{
		Any = 0,
		All = 1,
	}
}
