using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The diplomacy of a major empire's AI. It reads how much the diplomacy evaluation wants war
/// (the global war need of the strategy) and, each turn, how much prestige the relation states
/// wanted toward the rivals (the war layer's wishes on the blackboard) cost to propose: the
/// prestige the diplomacy account must save.
/// </summary>
public class AILayer_Diplomacy : AILayer
{
	public AILayer_Diplomacy()
	{
	}

	/// <summary>
	/// The prestige (empire points) the relation states wanted toward the rivals cost to propose.
	/// </summary>
	public float WantedPrestigePoint { get; private set; }

	/// <summary>
	/// How much the diplomacy evaluation wants war (0 to 1): its global war agent, or else the
	/// most the evaluation of a rival wants war with it; 0 before the evaluation runs.
	/// </summary>
	public float GetGlobalWarNeed()
	{
		AILayer_DiplomacyAmas diplomacyAmas = this.GetDiplomacyAmas();
		Amas amas = (diplomacyAmas != null) ? diplomacyAmas.Amas : null;
		if (amas == null)
		{
			return 0f;
		}
		if (amas.GetAgent(AILayer_DiplomacyAmas.AgentNames.GlobalWarTermAgent) != null)
		{
			return amas.GetAgentCriticityMaxIntensity(AILayer_DiplomacyAmas.AgentNames.GlobalWarTermAgent);
		}
		float need = 0f;
		for (int index = 0; amas.Children != null && index < amas.Children.Count; index++)
		{
			need = System.Math.Max(need, amas.Children[index].GetAgentCriticityMaxIntensity(AILayer_DiplomacyAmas.AgentNames.WarTermAgent));
		}
		return need;
	}

	/// <summary>
	/// How much the evaluation of the rival wants war with it (its war term, 0 to 1).
	/// </summary>
	public float GetWantWarScore(Empire opponent)
	{
		return this.GetAgentCriticity(opponent, AILayer_DiplomacyAmas.AgentNames.WarTermAgent);
	}

	/// <summary>
	/// How much the evaluation of the rival wants a truce with it (its truce term, 0 to 1).
	/// </summary>
	public float GetWantTruceScore(Empire opponent)
	{
		return this.GetAgentCriticity(opponent, AILayer_DiplomacyAmas.AgentNames.TruceTermAgent);
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		base.AIEntity.RegisterPass(AIEntity.Passes.EvaluateNeeds.ToString(), "AILayer_Diplomacy_EvaluateNeeds", new AIEntity.AIAction(this.EvaluateNeeds), this, new StaticString[0]);
	}

	private float GetAgentCriticity(Empire opponent, StaticString agentName)
	{
		AILayer_DiplomacyAmas diplomacyAmas = this.GetDiplomacyAmas();
		AgentGroup agentGroup = (diplomacyAmas != null && opponent != null) ? diplomacyAmas.GetAgentGroupForEmpire(opponent) : null;
		return (agentGroup != null) ? agentGroup.GetAgentCriticityMaxIntensity(agentName) : 0f;
	}

	private AILayer_DiplomacyAmas GetDiplomacyAmas()
	{
		AIEntity_Amas entityAmas = base.AIEntity.AIPlayer.GetEntity<AIEntity_Amas>();
		return (entityAmas != null) ? entityAmas.GetLayer<AILayer_DiplomacyAmas>() : null;
	}

	public override bool IsActive()
	{
		return base.IsActive() && base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	/// <summary>
	/// Sums the prestige cost of the term that brings each rival to the relation state wanted
	/// toward it, where the relation is not in that state yet.
	/// </summary>
	protected override void EvaluateNeeds(StaticString context, StaticString pass)
	{
		base.EvaluateNeeds(context, pass);
		float wantedPrestige = 0f;
		Empire empire = base.AIEntity.Empire;
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? gameService.Game as global::Game : null;
		IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
		if (departmentOfForeignAffairs != null && game != null && database != null)
		{
			foreach (WantedDiplomaticRelationStateMessage message in base.AIEntity.AIPlayer.Blackboard.GetMessages<WantedDiplomaticRelationStateMessage>(BlackboardLayerID.Empire, (WantedDiplomaticRelationStateMessage match) => match.State != BlackboardMessage.StateValue.Message_Canceled))
			{
				if (message.OpponentEmpireIndex < 0 || message.OpponentEmpireIndex >= game.Empires.Length)
				{
					continue;
				}
				Empire opponent = game.Empires[message.OpponentEmpireIndex];
				DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(opponent);
				if (diplomaticRelation == null || (diplomaticRelation.State != null && diplomaticRelation.State.Name == message.WantedDiplomaticRelationStateName))
				{
					continue;
				}
				DiplomaticTermDiplomaticRelationStateDefinition definition = database.OfType<DiplomaticTermDiplomaticRelationStateDefinition>().FirstOrDefault((DiplomaticTermDiplomaticRelationStateDefinition match) => match.DiplomaticRelationStateReference == message.WantedDiplomaticRelationStateName);
				if (definition == null)
				{
					continue;
				}
				DiplomaticTermDiplomaticRelationState term = new DiplomaticTermDiplomaticRelationState(definition, empire, empire, opponent);
				wantedPrestige += DepartmentOfForeignAffairs.GetEmpirePointCost(term, empire);
			}
		}
		this.WantedPrestigePoint = wantedPrestige;
	}
}
