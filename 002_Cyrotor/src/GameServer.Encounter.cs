using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's checks of the orders that open and close a battle: it creates the battle encounter
/// of the contenders (the attacker in group 0, the defender in group 1), keeps it while its states
/// run the battle, and drops it when the battle ends.
/// </summary>
[OrderProcessor(typeof(OrderCreateEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderEndEncounter), "EndEncounter")]
public partial class GameServer
{
	/// <summary>
	/// Every contender is a garrison of the game that fights in no other battle; the server's
	/// battle encounter is registered, its contenders waiting for the players' acknowledges, and
	/// the orders of its states go through the attacker's empire's server controller.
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
		}

		BattleEncounter battleEncounter = new BattleEncounter(order.EncounterGUID);
		battleEncounter.OrderCreateEncounter = order;
		battleEncounter.PlayerController = ((global::Empire)attacker.Empire).PlayerControllers.Server;
		for (int index = 0; index < order.ContenderGUIDs.Length; index++)
		{
			BattleContender battleContender = new BattleContender(order.ContenderGUIDs[index], (byte)((index == 0) ? 0 : 1), true);
			battleContender.ContenderJoinAcknowledges = new List<SteamID>();
			battleContender.ContenderEncounterOptionChoice = order.EncounterMode;
			battleContender.ContenderState = ContenderState.Setup;
			battleEncounter.BattleContenders.Add(battleContender);
		}

		((IBattleEncounterRepositoryService)this).Register(battleEncounter);
		return true;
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
}
