using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's checks of the orders of a battle being fought: the players move their units while
/// they deploy, tell when they are ready for the battle, for each targeting phase and each round,
/// give their units strategies and targets that the battle's simulation follows, and cast spells.
/// </summary>
[OrderProcessor(typeof(OrderChangeDeployment), "ChangeDeployment")]
[OrderProcessor(typeof(OrderChangeUnitDeployment), "ChangeUnitDeployment")]
[OrderProcessor(typeof(OrderSwapUnitDeployment), "SwapUnitDeployment")]
[OrderProcessor(typeof(OrderReadyForBattle), "ReadyForBattle")]
[OrderProcessor(typeof(OrderSetDeploymentFinished), "SetDeploymentFinished")]
[OrderProcessor(typeof(OrderReadyForNextPhase), "ReadyForNextPhase")]
[OrderProcessor(typeof(OrderReadyForNextRound), "ReadyForNextRound")]
[OrderProcessor(typeof(OrderChangeStrategy), "ChangeStrategy")]
[OrderProcessor(typeof(OrderChangeUnitStrategy), "ChangeUnitStrategy")]
[OrderProcessor(typeof(OrderChangeUnitTargeting), "ChangeUnitTargeting")]
[OrderProcessor(typeof(OrderBuyoutSpellAndPlayBattleAction), "BuyoutSpellAndPlayBattleAction")]
public partial class GameServer
{
	/// <summary>
	/// The contender's units go back to their first places (Reset), or each steps forward or
	/// backward into a free place of its row; the order carries the deployment to the clients.
	/// </summary>
	private bool ChangeDeploymentPreprocessor(OrderChangeDeployment order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		if (battleContender == null || !battleEncounter.CanChangeDeployment(battleContender))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the contender can't change its deployment.");
			return false;
		}

		switch (order.Action)
		{
		case OrderChangeDeployment.ChangeAction.Reset:
			battleContender.Deployment = battleEncounter.ComputeDeployment(battleContender);
			break;
		case OrderChangeDeployment.ChangeAction.Forward:
			battleContender.Deployment.Forward();
			break;
		case OrderChangeDeployment.ChangeAction.Backward:
			battleContender.Deployment.Backward();
			break;
		}

		order.Deployment = battleContender.Deployment;
		return true;
	}

	/// <summary>
	/// A unit of the contender moves to a free tile of its deployment area.
	/// </summary>
	private bool ChangeUnitDeploymentPreprocessor(OrderChangeUnitDeployment order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		if (battleContender == null || !battleEncounter.CanChangeDeployment(battleContender) || !battleContender.Garrison.ContainsUnit(order.UnitGUID) || !battleContender.Deployment.DeploymentArea.Contains(order.WorldPosition))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the unit can't be deployed there.");
			return false;
		}

		if (battleContender.Deployment.UnitDeployment.Any((UnitDeployment unitDeployment) => unitDeployment.WorldPosition == order.WorldPosition && unitDeployment.UnitGUID != order.UnitGUID))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because another unit stands there.");
			return false;
		}

		GameServer.DeployUnit(battleContender.Deployment, order.UnitGUID, order.WorldPosition);
		return true;
	}

	/// <summary>
	/// Two deployed units of the contender swap their places; the order carries where each ends.
	/// </summary>
	private bool SwapUnitDeploymentPreprocessor(OrderSwapUnitDeployment order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		UnitDeployment first = (battleContender != null && battleContender.Deployment != null) ? battleContender.Deployment.UnitDeployment.FirstOrDefault((UnitDeployment unitDeployment) => unitDeployment.UnitGUID == order.Unit1GUID) : null;
		UnitDeployment second = (battleContender != null && battleContender.Deployment != null) ? battleContender.Deployment.UnitDeployment.FirstOrDefault((UnitDeployment unitDeployment) => unitDeployment.UnitGUID == order.Unit2GUID) : null;
		if (first == null || second == null || !battleEncounter.CanChangeDeployment(battleContender))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the units can't swap their places.");
			return false;
		}

		WorldPosition worldPosition = first.WorldPosition;
		first.WorldPosition = second.WorldPosition;
		second.WorldPosition = worldPosition;
		order.FinalUnit1Position = first.WorldPosition;
		order.FinalUnit2Position = second.WorldPosition;
		return true;
	}

	private bool ReadyForBattlePreprocessor(OrderReadyForBattle order)
	{
		return this.SetBattleContenderState(order.EncounterGUID, order.ContenderGUID, ContenderState.ReadyForBattle);
	}

	private bool SetDeploymentFinishedPreprocessor(OrderSetDeploymentFinished order)
	{
		return this.SetBattleContenderState(order.EncounterGUID, order.ContenderGUID, ContenderState.ReadyForBattle_DeploymentFinished);
	}

	private bool ReadyForNextPhasePreprocessor(OrderReadyForNextPhase order)
	{
		return this.SetBattleContenderState(order.EncounterGUID, order.ContenderGUID, ContenderState.ReadyForNextPhase);
	}

	private bool ReadyForNextRoundPreprocessor(OrderReadyForNextRound order)
	{
		return this.SetBattleContenderState(order.EncounterGUID, order.ContenderGUID, ContenderState.ReadyForNextRound);
	}

	/// <summary>
	/// The contender's units follow a targeting strategy of the database from the next round on;
	/// a strategy that cancels the targeting intentions drops the targets given to them.
	/// </summary>
	private bool ChangeStrategyPreprocessor(OrderChangeStrategy order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		BattleTargetingStrategy battleTargetingStrategy = GameServer.GetBattleTargetingStrategy(order.Strategy);
		if (battleContender == null || battleTargetingStrategy == null)
		{
			return false;
		}

		battleContender.DefaultTargetingStrategy = order.Strategy;
		if (battleTargetingStrategy.CancelTargetingIntentionOnSelection)
		{
			battleContender.TargetingIntentions.UnitTargetingIntentions.Clear();
		}

		if (battleEncounter.BattleController != null)
		{
			foreach (BattleSimulationUnit battleSimulationUnit in battleEncounter.BattleController.BattleSimulation.BattleSimulationArmies.Find((BattleSimulationArmy army) => army.Contender == battleContender).Units)
			{
				battleSimulationUnit.TargetingStrategyWanted = order.Strategy;
			}
		}

		return true;
	}

	/// <summary>
	/// One unit of the contender follows a targeting strategy of the database from the next round
	/// on.
	/// </summary>
	private bool ChangeUnitStrategyPreprocessor(OrderChangeUnitStrategy order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		BattleTargetingStrategy battleTargetingStrategy = GameServer.GetBattleTargetingStrategy(order.Strategy);
		if (battleContender == null || battleTargetingStrategy == null || !battleContender.Garrison.ContainsUnit(order.UnitGUID))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the unit or the strategy is unknown.");
			return false;
		}

		if (battleTargetingStrategy.CancelTargetingIntentionOnSelection)
		{
			battleContender.SetTargetingIntentionForUnit(order.UnitGUID, null);
		}

		BattleSimulationUnit battleSimulationUnit = (battleEncounter.BattleController != null) ? battleEncounter.BattleController.BattleSimulation.GetUnit(order.UnitGUID) : null;
		if (battleSimulationUnit != null)
		{
			battleSimulationUnit.TargetingStrategyWanted = order.Strategy;
		}

		return true;
	}

	/// <summary>
	/// A unit of the contender is given what to aim at in the next rounds (a unit or a tile; none
	/// lets it choose); the order carries to the clients the targets the unit could take instead.
	/// </summary>
	private bool ChangeUnitTargetingPreprocessor(OrderChangeUnitTargeting order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		BattleSimulationUnit battleSimulationUnit = (battleContender != null && battleEncounter.BattleController != null) ? battleEncounter.BattleController.BattleSimulation.GetUnit(order.UnitGUID) : null;
		if (battleSimulationUnit == null || battleSimulationUnit.Contender != battleContender || battleSimulationUnit.IsDead)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the unit doesn't fight for the contender.");
			return false;
		}

		battleContender.SetTargetingIntentionForUnit(order.UnitGUID, order.TargetingIntention);
		order.AvailableOpportunityTargets = battleSimulationUnit.AvailableTargets.ConvertAll((UnitAvailableTarget availableTarget) => availableTarget.TargetGUID);
		return true;
	}

	/// <summary>
	/// While its units' targets are chosen, the contender's empire buys a spell out and casts it on
	/// a tile of the battle: the spell's battle actions that the empire has unlocked are played at
	/// the start of the next round; the order carries what the spell costs.
	/// </summary>
	private bool BuyoutSpellAndPlayBattleActionPreprocessor(OrderBuyoutSpellAndPlayBattleAction order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		IDatabase<SpellDefinition> database = Databases.GetDatabase<SpellDefinition>(false);
		SpellDefinition spellDefinition = null;
		if (battleContender == null || battleEncounter.BattleController == null || battleContender.ContenderState != ContenderState.TargetingPhaseInProgress || database == null || !database.TryGetValue(order.SpellDefinitionName, out spellDefinition))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the spell can't be cast now.");
			return false;
		}

		global::Empire empire = battleContender.Garrison.Empire;
		List<BattleAction> battleActions = spellDefinition.GetAvailableBattleActionUser(empire).ConvertAll((BattleActionUser battleActionUser) => (BattleAction)battleActionUser);
		ConstructionResourceStock[] constructionResourceStocks;
		if (battleActions.Count == 0 || !empire.GetAgency<DepartmentOfTheTreasury>().GetInstantConstructionResourceCostForBuyout(empire, spellDefinition, out constructionResourceStocks))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the empire can't cast the spell '{0}'.", order.SpellDefinitionName);
			return false;
		}

		order.ConstructionResourceStocks = constructionResourceStocks;
		battleEncounter.BattleController.BattleSimulation.AddArmyAction(battleContender, new BattleArmyAction_Spell(spellDefinition.Name, battleActions[0].Name, battleActions, order.TargetPosition));
		return true;
	}

	internal static void DeployUnit(Deployment deployment, GameEntityGUID unitGuid, WorldPosition worldPosition)
	{
		UnitDeployment unitDeployment = deployment.UnitDeployment.FirstOrDefault((UnitDeployment match) => match.UnitGUID == unitGuid);
		if (unitDeployment != null)
		{
			unitDeployment.WorldPosition = worldPosition;
		}
		else
		{
			deployment.UnitDeployment = deployment.UnitDeployment.Concat(new UnitDeployment[] { new UnitDeployment(unitGuid, worldPosition) }).ToArray();
		}
	}

	private static BattleTargetingStrategy GetBattleTargetingStrategy(StaticString name)
	{
		IDatabase<BattleTargetingStrategy> database = Databases.GetDatabase<BattleTargetingStrategy>(false);
		BattleTargetingStrategy battleTargetingStrategy;
		if (database == null || StaticString.IsNullOrEmpty(name) || !database.TryGetValue(name, out battleTargetingStrategy))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the targeting strategy '{0}' is unknown.", name);
			return null;
		}

		return battleTargetingStrategy;
	}

	private bool SetBattleContenderState(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, ContenderState contenderState)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(encounterGuid, contenderGuid, out battleEncounter);
		if (battleContender == null)
		{
			return false;
		}

		battleContender.ContenderState = contenderState;
		return true;
	}
}
