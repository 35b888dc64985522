using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The client's processing of the orders of a battle being fought: the encounter goes through its
/// deployment, its targeting phases and rounds to its report, as the server's battle reports them;
/// its contenders' states follow the players' readiness, their units the places, strategies and
/// targets the players give them, the spells their empires pay for, and what each round did to
/// them. Once the battle is over, the units keep what it left them and the survivors share the
/// experience of the enemies killed.
/// </summary>
[OrderProcessor(typeof(OrderEncounterDeploymentStart), "EncounterDeploymentStart")]
[OrderProcessor(typeof(OrderEncounterDeploymentUpdate), "EncounterDeploymentUpdate")]
[OrderProcessor(typeof(OrderSetEncounterDeployementEndTime), "SetEncounterDeployementEndTime")]
[OrderProcessor(typeof(OrderChangeDeployment), "ChangeDeployment")]
[OrderProcessor(typeof(OrderChangeUnitDeployment), "ChangeUnitDeployment")]
[OrderProcessor(typeof(OrderSwapUnitDeployment), "SwapUnitDeployment")]
[OrderProcessor(typeof(OrderReadyForBattle), "ReadyForBattle")]
[OrderProcessor(typeof(OrderPrepareForBattle), "PrepareForBattle")]
[OrderProcessor(typeof(OrderSetDeploymentFinished), "SetDeploymentFinished")]
[OrderProcessor(typeof(OrderEncounterTargetingPhaseUpdate), "EncounterTargetingPhaseUpdate")]
[OrderProcessor(typeof(OrderReadyForNextPhase), "ReadyForNextPhase")]
[OrderProcessor(typeof(OrderChangeStrategy), "ChangeStrategy")]
[OrderProcessor(typeof(OrderChangeUnitStrategy), "ChangeUnitStrategy")]
[OrderProcessor(typeof(OrderChangeUnitTargeting), "ChangeUnitTargeting")]
[OrderProcessor(typeof(OrderEncounterRoundUpdate), "EncounterRoundUpdate")]
[OrderProcessor(typeof(OrderReadyForNextRound), "ReadyForNextRound")]
[OrderProcessor(typeof(OrderEncounterRoundEnd), "EncounterRoundEnd")]
[OrderProcessor(typeof(OrderReportEncounter), "ReportEncounter")]
[OrderProcessor(typeof(OrderBuyoutSpellAndPlayBattleAction), "BuyoutSpellAndPlayBattleAction")]
public partial class GameClient
{
	/// <summary>
	/// The experience that the survivors of a side share for each enemy unit killed, read from
	/// the registry (10 by default).
	/// </summary>
	public const string ExperiencePerUnitKilledRegistryPath = "Gameplay/Battle/ExperiencePerUnitKilled";

	/// <summary>
	/// The deployment begins: the encounter follows the battle sequence the server's battle
	/// follows (the first of the database), on the zone of all its contenders' deployments.
	/// </summary>
	private IEnumerator EncounterDeploymentStartProcessor(OrderEncounterDeploymentStart order)
	{
		Encounter encounter;
		if (!this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			yield break;
		}

		IDatabase<BattleSequence> database = Databases.GetDatabase<BattleSequence>(false);
		encounter.BattleSequence = (database != null) ? database.GetValues().FirstOrDefault<BattleSequence>() : null;
		encounter.BattlePhaseIndex = 0;
		encounter.BattleRoundIndex = 0;
		encounter.BattleZone = new BattleZone_Battle(encounter, this.Game.World.WorldParameters);
		encounter.EncounterState = EncounterState.Deployment;
		encounter.SetContendersState(ContenderState.Deployment);
	}

	/// <summary>
	/// The units appear where the server's battle placed them.
	/// </summary>
	private IEnumerator EncounterDeploymentUpdateProcessor(OrderEncounterDeploymentUpdate order)
	{
		Encounter encounter;
		if (this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			GameClient.AnalyseRoundReport(encounter, order.Report);
			encounter.NotifyDeploymentUpdate(order.Report, false);
		}

		yield break;
	}

	private IEnumerator SetEncounterDeployementEndTimeProcessor(OrderSetEncounterDeployementEndTime order)
	{
		Encounter encounter;
		if (this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			encounter.DeployementPhaseTime = new Encounter.PhaseTime(global::Game.Time, order.EndTime);
		}

		yield break;
	}

	private IEnumerator ChangeDeploymentProcessor(OrderChangeDeployment order)
	{
		Encounter encounter;
		Contender contender;
		if (this.TryGetContender(order.EncounterGUID, order.ContenderGUID, out encounter, out contender))
		{
			contender.Deployment = order.Deployment;
			encounter.NotifyContenderDeploymentChange(contender, contender.Deployment);
		}

		yield break;
	}

	private IEnumerator ChangeUnitDeploymentProcessor(OrderChangeUnitDeployment order)
	{
		Encounter encounter;
		Contender contender;
		if (this.TryGetContender(order.EncounterGUID, order.ContenderGUID, out encounter, out contender))
		{
			GameServer.DeployUnit(contender.Deployment, order.UnitGUID, order.WorldPosition);
			encounter.NotifyContenderDeploymentChange(contender, contender.Deployment);
		}

		yield break;
	}

	private IEnumerator SwapUnitDeploymentProcessor(OrderSwapUnitDeployment order)
	{
		Encounter encounter;
		Contender contender;
		if (this.TryGetContender(order.EncounterGUID, order.ContenderGUID, out encounter, out contender))
		{
			GameServer.DeployUnit(contender.Deployment, order.Unit1GUID, order.FinalUnit1Position);
			GameServer.DeployUnit(contender.Deployment, order.Unit2GUID, order.FinalUnit2Position);
			encounter.NotifyContenderDeploymentChange(contender, contender.Deployment);
		}

		yield break;
	}

	private IEnumerator ReadyForBattleProcessor(OrderReadyForBattle order)
	{
		return this.SetContenderState(order.EncounterGUID, order.ContenderGUID, ContenderState.ReadyForBattle);
	}

	/// <summary>
	/// The battle is about to begin: each contender's units take the places of its deployment.
	/// </summary>
	private IEnumerator PrepareForBattleProcessor(OrderPrepareForBattle order)
	{
		Encounter encounter;
		if (!this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			yield break;
		}

		foreach (Contender contender in encounter.Contenders)
		{
			if (contender.Deployment != null)
			{
				contender.SetReadyForBattle();
			}
		}

		encounter.EncounterState = EncounterState.BattleIsPending;
	}

	private IEnumerator SetDeploymentFinishedProcessor(OrderSetDeploymentFinished order)
	{
		return this.SetContenderState(order.EncounterGUID, order.ContenderGUID, ContenderState.ReadyForBattle_DeploymentFinished);
	}

	/// <summary>
	/// A targeting phase begins: the contenders that fight choose their units' targets until the
	/// phase's end time (none when negative).
	/// </summary>
	private IEnumerator EncounterTargetingPhaseUpdateProcessor(OrderEncounterTargetingPhaseUpdate order)
	{
		Encounter encounter;
		if (!this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			yield break;
		}

		encounter.BattlePhaseIndex = order.Report.PhaseIndex;
		encounter.EncounterState = EncounterState.BattleIsInProgress;
		GameClient.AnalyseRoundReport(encounter, order.Report);
		encounter.NotifyTargetingPhaseUpdate(order.Report, order.EndPhaseDateTime);
		foreach (Contender contender in encounter.Contenders.Where((Contender match) => match.IsTakingPartInBattle).ToArray<Contender>())
		{
			encounter.SetContenderState(contender, ContenderState.TargetingPhaseInProgress);
		}
	}

	private IEnumerator ReadyForNextPhaseProcessor(OrderReadyForNextPhase order)
	{
		return this.SetContenderState(order.EncounterGUID, order.ContenderGUID, ContenderState.ReadyForNextPhase);
	}

	private IEnumerator ChangeStrategyProcessor(OrderChangeStrategy order)
	{
		Encounter encounter;
		Contender contender;
		if (this.TryGetContender(order.EncounterGUID, order.ContenderGUID, out encounter, out contender))
		{
			contender.ReportStrategyChange(order.Strategy);
			foreach (EncounterUnit encounterUnit in contender.EncounterUnits)
			{
				GameClient.ChangeUnitStrategy(encounterUnit, order.Strategy);
			}
		}

		yield break;
	}

	private IEnumerator ChangeUnitStrategyProcessor(OrderChangeUnitStrategy order)
	{
		Encounter encounter;
		Contender contender;
		if (this.TryGetContender(order.EncounterGUID, order.ContenderGUID, out encounter, out contender))
		{
			EncounterUnit encounterUnit = contender.EncounterUnits.Find((EncounterUnit match) => match.Unit.GUID == order.UnitGUID);
			if (encounterUnit != null)
			{
				GameClient.ChangeUnitStrategy(encounterUnit, order.Strategy);
			}
		}

		yield break;
	}

	private IEnumerator ChangeUnitTargetingProcessor(OrderChangeUnitTargeting order)
	{
		Encounter encounter;
		Contender contender;
		if (this.TryGetContender(order.EncounterGUID, order.ContenderGUID, out encounter, out contender))
		{
			contender.SetTargetingIntentionForUnit(order.UnitGUID, order.TargetingIntention, order.AvailableOpportunityTargets);
		}

		yield break;
	}

	/// <summary>
	/// A round was played (or, for the update that ends the battle, the battle released its
	/// units): its report is replayed on the encounter's units; a played round waits for the
	/// contenders that fight to be ready for the next one.
	/// </summary>
	private IEnumerator EncounterRoundUpdateProcessor(OrderEncounterRoundUpdate order)
	{
		Encounter encounter;
		if (!this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			yield break;
		}

		GameClient.AnalyseRoundReport(encounter, order.Report);
		foreach (Contender contender in encounter.Contenders.ToArray<Contender>())
		{
			contender.OnRoundUpdate();
			if (!order.ImmediateReportParsing && contender.IsTakingPartInBattle)
			{
				encounter.SetContenderState(contender, ContenderState.RoundInProgress);
			}
		}

		encounter.NotifyRoundUpdate(order.Report, order.ImmediateReportParsing);
	}

	private IEnumerator ReadyForNextRoundProcessor(OrderReadyForNextRound order)
	{
		return this.SetContenderState(order.EncounterGUID, order.ContenderGUID, ContenderState.ReadyForNextRound);
	}

	/// <summary>
	/// The round is over: each contender takes the snapshot of its units at this round.
	/// </summary>
	private IEnumerator EncounterRoundEndProcessor(OrderEncounterRoundEnd order)
	{
		Encounter encounter;
		if (this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			foreach (Contender contender in encounter.Contenders)
			{
				contender.OnRoundEnd();
				contender.TakeSnapShot(encounter);
			}

			encounter.NotifyRoundEnd();
		}

		yield break;
	}

	/// <summary>
	/// The battle is over and reported: every unit keeps what the battle left it (its health
	/// first); the surviving units of each side share the experience of the enemy units killed
	/// (see ExperiencePerUnitKilledRegistryPath), which each contender's gains show; each contender
	/// takes its last snapshot.
	/// </summary>
	private IEnumerator ReportEncounterProcessor(OrderReportEncounter order)
	{
		Encounter encounter;
		if (!this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			yield break;
		}

		foreach (EncounterUnit encounterUnit in encounter.Contenders.SelectMany((Contender contender) => contender.EncounterUnits))
		{
			if (encounterUnit.UnitDuplicatedSimulationObject != null)
			{
				encounterUnit.ApplyBattleSimulationModification();
			}
		}

		float experiencePerUnitKilled = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GameClient.ExperiencePerUnitKilledRegistryPath, 10f);
		foreach (Contender contender in encounter.Contenders)
		{
			Unit[] side = encounter.Contenders.Where((Contender match) => match.Group == contender.Group && match.IsTakingPartInBattle).SelectMany((Contender match) => match.EncounterUnits).Select((EncounterUnit encounterUnit) => encounterUnit.Unit).ToArray<Unit>();
			int killed = encounter.Contenders.Where((Contender match) => match.Group != contender.Group && match.IsTakingPartInBattle).SelectMany((Contender match) => match.EncounterUnits).Count((EncounterUnit encounterUnit) => encounterUnit.Unit.GetPropertyValue(SimulationProperties.Health) <= 0f);
			int survivors = side.Count((Unit unit) => unit.GetPropertyValue(SimulationProperties.Health) > 0f);
			float experiencePerUnit = (contender.IsTakingPartInBattle && survivors > 0) ? (killed * experiencePerUnitKilled / survivors) : 0f;
			contender.Gains = new Contender.ContenderGains(experiencePerUnit, 0f, 0f, 0f, contender.NewUndeadUnitGUIDs.Count, 0, 0f, 0);
			foreach (EncounterUnit encounterUnit in contender.EncounterUnits)
			{
				if (experiencePerUnit > 0f && encounterUnit.Unit.GetPropertyValue(SimulationProperties.Health) > 0f)
				{
					encounterUnit.Unit.GainXp(experiencePerUnit, false, true);
				}
			}

			contender.TakeSnapShot(encounter);
		}

		encounter.EncounterState = EncounterState.BattleIsReporting;
	}

	/// <summary>
	/// The contender's empire pays for the spell it casts; the spell's battle actions are in
	/// progress for the contender.
	/// </summary>
	private IEnumerator BuyoutSpellAndPlayBattleActionProcessor(OrderBuyoutSpellAndPlayBattleAction order)
	{
		Encounter encounter;
		Contender contender;
		IDatabase<SpellDefinition> database = Databases.GetDatabase<SpellDefinition>(false);
		SpellDefinition spellDefinition;
		if (!this.TryGetContender(order.EncounterGUID, order.ContenderGUID, out encounter, out contender) || database == null || !database.TryGetValue(order.SpellDefinitionName, out spellDefinition))
		{
			yield break;
		}

		DepartmentOfTheTreasury departmentOfTheTreasury = contender.Empire.GetAgency<DepartmentOfTheTreasury>();
		for (int index = 0; order.ConstructionResourceStocks != null && index < order.ConstructionResourceStocks.Length; index++)
		{
			if (order.ConstructionResourceStocks[index] != null)
			{
				departmentOfTheTreasury.TryTransferResources(contender.Empire.SimulationObject, order.ConstructionResourceStocks[index].PropertyName, -order.ConstructionResourceStocks[index].Stock);
			}
		}

		foreach (BattleActionUser battleActionUser in spellDefinition.GetAvailableBattleActionUser(contender.Empire))
		{
			contender.ReportBattleAction(battleActionUser.Name, BattleAction.State.InProgress);
		}
	}

	/// <summary>
	/// Gives each contender of the report what happened to its units.
	/// </summary>
	private static void AnalyseRoundReport(Encounter encounter, RoundReport report)
	{
		foreach (RoundContenderReport roundContenderReport in report.RoundContenderReports)
		{
			Contender contender = encounter.Contenders.Find((Contender match) => match.GUID == roundContenderReport.ContenderGUID);
			if (contender != null)
			{
				contender.AnalyseRoundReport(report.RoundIndex, roundContenderReport);
			}
		}
	}

	/// <summary>
	/// The unit follows the strategy; one that cancels the targeting intentions drops its target.
	/// </summary>
	private static void ChangeUnitStrategy(EncounterUnit encounterUnit, StaticString strategy)
	{
		encounterUnit.ReportStrategyChange(strategy);
		IDatabase<BattleTargetingStrategy> database = Databases.GetDatabase<BattleTargetingStrategy>(false);
		BattleTargetingStrategy battleTargetingStrategy;
		if (database != null && database.TryGetValue(strategy, out battleTargetingStrategy) && battleTargetingStrategy.CancelTargetingIntentionOnSelection)
		{
			encounterUnit.Contender.SetTargetingIntentionForUnit(encounterUnit.Unit.GUID, null);
		}
	}

	private IEnumerator SetContenderState(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, ContenderState contenderState)
	{
		Encounter encounter;
		Contender contender;
		if (this.TryGetContender(encounterGuid, contenderGuid, out encounter, out contender))
		{
			encounter.SetContenderState(contender, contenderState);
		}

		yield break;
	}
}
