using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The dissent of a major empire's AI, for an empire with the dissent trait
/// (DownloadableContent16.FactionTraitDissent): a village that dissents raises an army against the
/// region it stands in, so the layer asks for the dissent of the pacified villages, not dissented
/// yet, of the regions another empire's city holds. Each village has its request on the empire's
/// blackboard (DissentRequest, paid in influence from the diplomacy account: a buy evaluation of
/// the village's dissention cost) and its task (DissentTask_Village, ticked by the AI's tickable
/// repository), which posts the dissent once the request is validated. The layer validates a
/// request when the diplomacy account holds its cost, and tells the tasks of each new turn
/// (DissentTask.NewTurn).
/// </summary>
public class AILayer_Dissent : AILayer
{
	public const string RegistryPath = "AI/MajorEmpire/AIEntity_Empire/AILayer_Dissent";

	private readonly List<DissentTask> tasks = new List<DissentTask>();

	private AILayer_AccountManager accountManager;

	private IGameService gameService;

	private ITickableRepositoryAIHelper tickableRepository;

	private float globalPriority = 0.5f;

	public AILayer_Dissent()
	{
	}

	public IEnumerable<DissentTask> Tasks
	{
		get
		{
			return this.tasks;
		}
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.gameService = Services.GetService<IGameService>();
		this.tickableRepository = AIScheduler.Services.GetService<ITickableRepositoryAIHelper>();
		this.accountManager = ((AIEntity_Empire)aiEntity).GetLayer<AILayer_AccountManager>();
		this.globalPriority = AIScheduler.Services.GetService<IPersonalityAIHelper>().GetRegistryValue<float>(aiEntity.Empire, string.Format("{0}/{1}", AILayer_Dissent.RegistryPath, "GlobalPriority"), this.globalPriority);
		base.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Dissent_CreateLocalNeeds", new AIEntity.AIAction(this.CreateLocalNeeds), this, new StaticString[0]);
		base.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Dissent_ExecuteNeeds", new AIEntity.AIAction(this.ExecuteNeeds), this, new StaticString[0]);
	}

	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI && base.AIEntity.Empire.SimulationObject.Tags.Contains(DownloadableContent16.FactionTraitDissent);
	}

	public override void Release()
	{
		foreach (DissentTask task in this.tasks)
		{
			this.tickableRepository.Unregister(task);
		}

		this.tasks.Clear();
		this.tickableRepository = null;
		this.accountManager = null;
		this.gameService = null;
		base.Release();
	}

	/// <summary>
	/// The villages the empire would make dissent: pacified, not dissented yet, in a region
	/// another empire's city holds.
	/// </summary>
	public List<Village> GetVillagesToDissent()
	{
		List<Village> villages = new List<Village>();
		global::Game game = this.gameService.Game as global::Game;
		foreach (global::Empire empire in game.Empires)
		{
			BarbarianCouncil barbarianCouncil = (empire is MinorEmpire) ? empire.GetAgency<BarbarianCouncil>() : null;
			if (barbarianCouncil == null)
			{
				continue;
			}

			foreach (Village village in barbarianCouncil.Villages)
			{
				if (village.HasBeenPacified && village.PointOfInterest != null && !village.PointOfInterest.SimulationObject.Tags.Contains(Village.DissentedVillage) && village.Region != null && village.Region.City != null && village.Region.City.Empire != base.AIEntity.Empire)
				{
					villages.Add(village);
				}
			}
		}

		return villages;
	}

	/// <summary>
	/// Asks for each village to dissent: a request still waiting is refreshed, a new one gets its
	/// task. The requests of villages no longer to dissent are cancelled, and the tasks whose
	/// requests have ended leave; the others are told of the new turn.
	/// </summary>
	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
		List<Village> villages = this.GetVillagesToDissent();
		foreach (DissentTask task in this.tasks)
		{
			if (!villages.Exists((Village village) => village.GUID == task.AssociateRequest.VillageGuid))
			{
				task.AssociateRequest.Cancel();
			}
		}

		foreach (DissentTask task in this.tasks.FindAll((DissentTask match) => !match.AssociateRequest.IsValidForNewTurn()))
		{
			this.tickableRepository.Unregister(task);
			this.tasks.Remove(task);
		}

		foreach (DissentTask task in this.tasks)
		{
			task.NewTurn(this);
		}

		foreach (Village village in villages)
		{
			DissentTask task = this.tasks.Find((DissentTask match) => match.AssociateRequest.VillageGuid == village.GUID);
			if (task == null)
			{
				DissentRequest newRequest = new DissentRequest
				{
					VillageGuid = village.GUID
				};
				base.AIEntity.AIPlayer.Blackboard.AddMessage(newRequest);
				task = new DissentTask_Village(base.AIEntity.Empire, newRequest);
				this.tasks.Add(task);
				this.tickableRepository.Register(task);
			}

			DissentRequest request = task.AssociateRequest;
			request.Refresh();
			request.SetInterest(this.globalPriority, 1f);
			request.UpdateBuyEvaluation("Dissent", GameEntityGUID.Zero, this.GetDissentionCost(village), (int)BuyEvaluation.MaxTurnGain, 0f, 0UL);
		}
	}

	/// <summary>
	/// Validates the requests, first asked first, that the diplomacy account can pay.
	/// </summary>
	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		float credit;
		float ratio;
		if (!this.accountManager.TryGetAccountInfos(AILayer_AccountManager.DiplomacyAccountName, DepartmentOfTheTreasury.Resources.EmpirePoint, out credit, out ratio))
		{
			return;
		}

		foreach (DissentTask task in this.tasks)
		{
			DissentRequest request = task.AssociateRequest;
			if (request.EvaluationState != EvaluableMessage.EvaluableMessageState.Pending || request.BuyEvaluations.Count == 0 || request.BuyEvaluations[0].DustCost > credit)
			{
				continue;
			}

			request.ValidateBuyEvaluation(request.BuyEvaluations[0]);
			credit -= request.BuyEvaluations[0].DustCost;
		}
	}

	private float GetDissentionCost(Village village)
	{
		float cost = 0f;
		foreach (ConstructionCost constructionCost in DepartmentOfTheInterior.GetDissentionCost(base.AIEntity.Empire, village))
		{
			cost += constructionCost.GetValue(base.AIEntity.Empire.SimulationObject);
		}

		return cost;
	}
}
