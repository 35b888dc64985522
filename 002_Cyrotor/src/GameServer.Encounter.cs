using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's checks of the orders that open and close a battle: it creates the battle encounter
/// of the contenders (the attacker in group 0, the defender in group 1), gives each contender that
/// joins it its place on the battlefield, notes the players' choices while it is set up, begins it
/// in the mode they chose, keeps it while its states run the battle, and drops it when the battle
/// ends.
/// </summary>
[OrderProcessor(typeof(OrderCreateEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderCreateCityAssaultEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderJoinEncounter), "JoinEncounter")]
[OrderProcessor(typeof(OrderJoinEncounterAcknowledge), "JoinEncounterAcknowledge")]
[OrderProcessor(typeof(OrderBeginEncounter), "BeginEncounter")]
[OrderProcessor(typeof(OrderChangeContenderEncounterOption), "ChangeContenderEncounterOption")]
[OrderProcessor(typeof(OrderIncludeContenderInEncounter), "IncludeContenderInEncounter")]
[OrderProcessor(typeof(OrderSwitchContendersReinforcementRanking), "SwitchContendersReinforcementRanking")]
[OrderProcessor(typeof(OrderReadyForDeployment), "ReadyForDeployment")]
[OrderProcessor(typeof(OrderLockEncounterExternalArmies), "LockEncounterExternalArmies")]
[OrderProcessor(typeof(OrderEndEncounter), "EndEncounter")]
[OrderProcessor(typeof(OrderCityEncounterEnd), "CityEncounterEnd")]
public partial class GameServer
{
	/// <summary>
	/// Every contender is a garrison of the game that fights in no other battle; the server's
	/// battle encounter (a city assault's, for the assault of a city) is registered, its contenders
	/// waiting for the players' acknowledges, and the orders of its states go through the
	/// attacker's empire's server controller, which posts the contenders' joining.
	/// </summary>
	private bool CreateEncounterPreprocessor(OrderCreateEncounter order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = (this.Game != null) ? this.Game.GetService<IGameEntityRepositoryService>() : null;
		if (gameEntityRepositoryService == null || !order.EncounterGUID.IsValid || this.battleEncounters.ContainsKey(order.EncounterGUID) || order.ContenderGUIDs == null || order.ContenderGUIDs.Length < 2)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the encounter is not valid.");
			return false;
		}

		IGarrison attacker = null;
		List<OrderJoinEncounter.ContenderInfo> contenderInfos = new List<OrderJoinEncounter.ContenderInfo>();
		for (int index = 0; index < order.ContenderGUIDs.Length; index++)
		{
			IGameEntity gameEntity;
			IGarrison garrison = gameEntityRepositoryService.TryGetValue(order.ContenderGUIDs[index], out gameEntity) ? gameEntity as IGarrison : null;
			if (garrison == null || garrison.IsInEncounter)
			{
				Diagnostics.LogError("[Net] Order preprocessing failed because a contender is not a garrison free to fight.");
				return false;
			}

			attacker = attacker ?? garrison;
			OrderJoinEncounter.ContenderInfo contenderInfo = default(OrderJoinEncounter.ContenderInfo);
			contenderInfo.ContenderGUID = garrison.GUID;
			contenderInfo.Group = (byte)((index == 0) ? 0 : 1);
			contenderInfo.IsTakingPartInBattle = true;
			contenderInfo.IsValid = true;
			contenderInfo.IsCity = garrison is City;
			contenderInfo.Deployment = new Deployment();
			contenderInfos.Add(contenderInfo);
		}

		OrderCreateCityAssaultEncounter orderCreateCityAssaultEncounter = order as OrderCreateCityAssaultEncounter;
		BattleEncounter battleEncounter;
		if (orderCreateCityAssaultEncounter != null)
		{
			IGameEntity city;
			if (!gameEntityRepositoryService.TryGetValue(orderCreateCityAssaultEncounter.CityGUID, out city) || !(city is City))
			{
				Diagnostics.LogError("[Net] Order preprocessing failed because the assaulted city is not a city.");
				return false;
			}

			BattleCityAssaultEncounter battleCityAssaultEncounter = new BattleCityAssaultEncounter(order.EncounterGUID);
			battleCityAssaultEncounter.CityGuid = orderCreateCityAssaultEncounter.CityGUID;
			battleCityAssaultEncounter.MilitiaGuid = orderCreateCityAssaultEncounter.MilitiaGUID;
			battleCityAssaultEncounter.IsCityRipeForTheTaking = ((City)city).IsEmpty && (((City)city).Militia == null || ((City)city).Militia.IsEmpty);
			battleEncounter = battleCityAssaultEncounter;
		}
		else
		{
			battleEncounter = new BattleEncounter(order.EncounterGUID);
		}

		battleEncounter.OrderCreateEncounter = order;
		battleEncounter.PlayerController = attacker.Empire.PlayerControllers.Server;
		for (int index = 0; index < order.ContenderGUIDs.Length; index++)
		{
			battleEncounter.BattleContenders.Add(this.CreateBattleContender(battleEncounter, contenderInfos[index], true));
		}

		((IBattleEncounterRepositoryService)this).Register(battleEncounter);
		if (battleEncounter.PlayerController != null)
		{
			battleEncounter.PlayerController.PostOrder(new OrderJoinEncounter(order.EncounterGUID, contenderInfos));
		}

		return true;
	}

	/// <summary>
	/// The contenders take their place in the battle: those not yet in it (garrisons free to
	/// fight) are added to their group; each is given its deployment, which the order carries to
	/// the clients.
	/// </summary>
	private bool JoinEncounterPreprocessor(OrderJoinEncounter order)
	{
		BattleEncounter battleEncounter;
		if (!this.battleEncounters.TryGetValue(order.EncounterGUID, out battleEncounter) || order.ContenderInfos == null || battleEncounter.IsBattleFinished)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the encounter is unknown.");
			return false;
		}

		IGameEntityRepositoryService gameEntityRepositoryService = this.Game.GetService<IGameEntityRepositoryService>();
		for (int index = 0; index < order.ContenderInfos.Count; index++)
		{
			OrderJoinEncounter.ContenderInfo contenderInfo = order.ContenderInfos[index];
			BattleContender battleContender = battleEncounter.GetBattleContender(contenderInfo.ContenderGUID);
			if (battleContender == null && contenderInfo.IsValid)
			{
				IGameEntity gameEntity;
				IGarrison garrison = gameEntityRepositoryService.TryGetValue(contenderInfo.ContenderGUID, out gameEntity) ? gameEntity as IGarrison : null;
				contenderInfo.IsValid = garrison != null && !garrison.IsInEncounter;
				if (contenderInfo.IsValid)
				{
					battleContender = this.CreateBattleContender(battleEncounter, contenderInfo, !contenderInfo.IsReinforcement);
					battleEncounter.BattleContenders.Add(battleContender);
				}
			}

			if (battleContender != null)
			{
				battleContender.IsTakingPartInBattle = contenderInfo.IsTakingPartInBattle;
				battleContender.ReinforcementRanking = contenderInfo.ReinforcementRanking;
			}

			order.ContenderInfos[index] = contenderInfo;
		}

		for (int index = 0; index < order.ContenderInfos.Count; index++)
		{
			OrderJoinEncounter.ContenderInfo contenderInfo = order.ContenderInfos[index];
			if (contenderInfo.IsValid)
			{
				BattleContender battleContender = battleEncounter.GetBattleContender(contenderInfo.ContenderGUID);
				battleContender.Deployment = battleEncounter.ComputeDeployment(battleContender);
				contenderInfo.Deployment = battleContender.Deployment;
				order.ContenderInfos[index] = contenderInfo;
			}
		}

		return true;
	}

	/// <summary>
	/// A player's client has the contender ready for its deployment: the battle's setup waits until
	/// every human player has acknowledged every contender.
	/// </summary>
	private bool JoinEncounterAcknowledgePreprocessor(OrderJoinEncounterAcknowledge order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		if (battleContender == null)
		{
			return false;
		}

		if (battleContender.ContenderJoinAcknowledges == null)
		{
			battleContender.ContenderJoinAcknowledges = new List<SteamID>();
		}

		if (!battleContender.ContenderJoinAcknowledges.Contains(order.SteamIDUser))
		{
			battleContender.ContenderJoinAcknowledges.Add(order.SteamIDUser);
		}

		return true;
	}

	/// <summary>
	/// The encounter, set up, begins in the mode its contenders chose.
	/// </summary>
	private bool BeginEncounterPreprocessor(OrderBeginEncounter order)
	{
		if (!this.battleEncounters.ContainsKey(order.EncounterGUID))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the encounter is unknown.");
			return false;
		}

		return true;
	}

	/// <summary>
	/// How the contender takes part (manual, spectator, simulated) may change until it is ready
	/// for its deployment.
	/// </summary>
	private bool ChangeContenderEncounterOptionPreprocessor(OrderChangeContenderEncounterOption order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		if (battleContender == null || battleContender.ContenderState != ContenderState.Setup)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the contender is no longer set up.");
			return false;
		}

		battleContender.ContenderEncounterOptionChoice = order.ContenderEncounterOptionChoice;
		return true;
	}

	/// <summary>
	/// A contender that joined the battle beside a main contender takes part in it or not, while
	/// the battle is set up.
	/// </summary>
	private bool IncludeContenderInEncounterPreprocessor(OrderIncludeContenderInEncounter order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		if (battleContender == null || battleContender.IsMainContender || battleEncounter.BattleController != null)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the contender can't leave or join the fight.");
			return false;
		}

		battleContender.IsTakingPartInBattle = order.Include;
		return true;
	}

	/// <summary>
	/// Two contenders of the same side swap their places in the order their reinforcements come.
	/// </summary>
	private bool SwitchContendersReinforcementRankingPreprocessor(OrderSwitchContendersReinforcementRanking order)
	{
		BattleEncounter battleEncounter;
		BattleContender first = this.GetBattleContender(order.EncounterGUID, order.FirstContenderGUID, out battleEncounter);
		BattleContender second = this.GetBattleContender(order.EncounterGUID, order.SecondContenderGUID, out battleEncounter);
		if (first == null || second == null || first.Group != second.Group)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the contenders are not of the same side.");
			return false;
		}

		int ranking = first.ReinforcementRanking;
		first.ReinforcementRanking = second.ReinforcementRanking;
		second.ReinforcementRanking = ranking;
		return true;
	}

	/// <summary>
	/// The contender has chosen how it takes part (and whether it retreats): it is ready for its
	/// deployment, which the order carries to the clients.
	/// </summary>
	private bool ReadyForDeploymentPreprocessor(OrderReadyForDeployment order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetBattleContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		if (battleContender == null || battleEncounter.BattleController != null)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the contender's deployment has begun.");
			return false;
		}

		battleContender.ContenderEncounterOptionChoice = order.ContenderEncounterOptionChoice;
		battleContender.IsRetreating = order.IsRetreating;
		battleContender.ContenderState = ContenderState.ReadyForDeployment;
		if (battleContender.Deployment != null)
		{
			order.Deployment = battleContender.Deployment;
		}

		return true;
	}

	private bool LockEncounterExternalArmiesPreprocessor(OrderLockEncounterExternalArmies order)
	{
		return order.ArmyGuids != null && this.battleEncounters.ContainsKey(order.EncounterGUID);
	}

	/// <summary>
	/// The battle is over: its encounter leaves the server.
	/// </summary>
	private bool EndEncounterPreprocessor(OrderEndEncounter order)
	{
		BattleEncounter battleEncounter;
		if (!this.battleEncounters.TryGetValue(order.EncounterGUID, out battleEncounter))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the encounter is unknown.");
			return false;
		}

		battleEncounter.IsBattleFinished = true;
		battleEncounter.ReleaseBattleController();
		((IBattleEncounterRepositoryService)this).Unregister(battleEncounter);
		return true;
	}

	/// <summary>
	/// The assault of a city is over: a city no longer defended goes to the attacker's empire.
	/// </summary>
	private bool CityEncounterEndPreprocessor(OrderCityEncounterEnd order)
	{
		IGameEntity gameEntity;
		City city = (this.Game.GetService<IGameEntityRepositoryService>().TryGetValue(order.CityGUID, out gameEntity)) ? gameEntity as City : null;
		if (city == null || order.AttackerEmpireIndex < 0 || order.AttackerEmpireIndex >= this.Game.Empires.Length)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the city or the attacker is unknown.");
			return false;
		}

		if (!order.CityIsStillDefended && city.Empire.Index != order.AttackerEmpireIndex)
		{
			this.Game.Empires[order.AttackerEmpireIndex].PlayerControllers.Server.PostOrder(new OrderSwapCityOwner(city.Empire.Index, city.GUID, order.AttackerEmpireIndex));
		}

		return true;
	}

	/// <summary>
	/// A contender of the kind of its garrison (a city's holds the city and its militia), waiting
	/// in its setup for the players' acknowledges.
	/// </summary>
	private BattleContender CreateBattleContender(BattleEncounter battleEncounter, OrderJoinEncounter.ContenderInfo contenderInfo, bool isMainContender)
	{
		BattleContender battleContender;
		if (contenderInfo.IsCity)
		{
			battleContender = new BattleContender_City(contenderInfo.ContenderGUID, contenderInfo.Group, isMainContender);
		}
		else if (contenderInfo.IsCamp)
		{
			battleContender = new BattleContender_Camp(contenderInfo.ContenderGUID, contenderInfo.Group, isMainContender);
		}
		else if (contenderInfo.IsVillage)
		{
			battleContender = new BattleContender_Village(contenderInfo.ContenderGUID, contenderInfo.Group, isMainContender);
		}
		else
		{
			battleContender = new BattleContender(contenderInfo.ContenderGUID, contenderInfo.Group, isMainContender);
		}

		battleContender.ContenderJoinAcknowledges = new List<SteamID>();
		battleContender.ContenderEncounterOptionChoice = battleEncounter.OrderCreateEncounter.EncounterMode;
		battleContender.ContenderState = ContenderState.Setup;
		return battleContender;
	}

	private BattleContender GetBattleContender(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, out BattleEncounter battleEncounter)
	{
		if (!this.battleEncounters.TryGetValue(encounterGuid, out battleEncounter))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the encounter is unknown.");
			return null;
		}

		BattleContender battleContender = battleEncounter.GetBattleContender(contenderGuid);
		if (battleContender == null)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the contender is not in the encounter.");
		}

		return battleContender;
	}
}
