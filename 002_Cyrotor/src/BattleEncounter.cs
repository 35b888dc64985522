using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The server's side of a battle: its contenders (group 0 attacks), the order that created it,
/// the battle controller that simulates the rounds, and the states it goes through (setup,
/// deployment, countdown, battle, report, terminate). The server updates it each frame of the
/// turn; its player controller posts the orders that tell the clients what happened.
/// </summary>
public class BattleEncounter
{
	/// <summary>
	/// Whether the defender keeps the position it is given at deployment.
	/// </summary>
	protected bool forceDefenderPosition;

	private readonly FiniteStateMachine finiteStateMachine = new FiniteStateMachine();

	public BattleEncounter(GameEntityGUID encounterGuid)
	{
		this.EncounterGUID = encounterGuid;
		this.BattleContenders = new List<BattleContender>();
		this.ExternalArmies = new List<GameEntityGUID>();
		this.finiteStateMachine.RegisterInitialState(new BattleEncounterState_Setup_WaitForContendersAcknowledge(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Deployment(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Deployment_WaitingForContenders(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Countdown(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Battle(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Report(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Terminate(this));
	}

	public List<BattleContender> BattleContenders { get; private set; }

	public BattleController BattleController { get; private set; }

	public GameEntityGUID EncounterGUID { get; private set; }

	/// <summary>
	/// The armies around the battle that it locks while it lasts.
	/// </summary>
	public List<GameEntityGUID> ExternalArmies { get; private set; }

	public GameEntityGUID GUID
	{
		get
		{
			return this.EncounterGUID;
		}
	}

	public bool IsBattleFinished { get; set; }

	public OrderCreateEncounter OrderCreateEncounter { get; set; }

	public PlayerController PlayerController { get; set; }

	/// <summary>
	/// Whether a contender retreats (it chose to when getting ready for deployment): the battle is
	/// then not fought.
	/// </summary>
	public bool Retreat
	{
		get
		{
			return this.BattleContenders.Exists((BattleContender contender) => contender.IsRetreating);
		}
	}

	/// <summary>
	/// The name of the targeting strategy flagged as the default one; empty when there is none.
	/// </summary>
	public static StaticString GetDefaultStrategy()
	{
		IDatabase<BattleTargetingStrategy> database = Databases.GetDatabase<BattleTargetingStrategy>(false);
		if (database != null)
		{
			foreach (BattleTargetingStrategy battleTargetingStrategy in database.GetValues())
			{
				if (battleTargetingStrategy.IsDefaultStrategy)
				{
					return battleTargetingStrategy.Name;
				}
			}
		}

		return StaticString.Empty;
	}

	/// <summary>
	/// Builds the controller of the battle from the first battle sequence of the database, seeded
	/// by the encounter, so that every computer simulates the same battle.
	/// </summary>
	public void CreateBattleController()
	{
		this.ReleaseBattleController();
		IDatabase<BattleSequence> database = Databases.GetDatabase<BattleSequence>(false);
		BattleSequence[] battleSequences = (database != null) ? database.GetValues() : null;
		if (battleSequences == null || battleSequences.Length == 0)
		{
			throw new InvalidOperationException("There is no battle sequence.");
		}

		ulong guid = (ulong)this.EncounterGUID;
		this.BattleController = new BattleController(this, battleSequences[0], (int)(guid ^ (guid >> 32)));
	}

	/// <summary>
	/// The first contender of another group, alive, with a unit that has the ability.
	/// </summary>
	public BattleContender GetEnemyContenderWithAbilityFromContender(BattleContender battleContender, StaticString unitAbility)
	{
		for (int index = 0; index < this.BattleContenders.Count; index++)
		{
			BattleContender enemy = this.BattleContenders[index];
			if (enemy.Group == battleContender.Group || enemy.IsDead || enemy.Garrison == null)
			{
				continue;
			}

			foreach (Unit unit in enemy.Garrison.Units)
			{
				if (unit.CheckUnitAbility(unitAbility, -1))
				{
					return enemy;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Whether the city takes part in the battle on the side of the group.
	/// </summary>
	public bool IsCityFromGroup(City city, byte group)
	{
		if (city == null)
		{
			return false;
		}

		for (int index = 0; index < this.BattleContenders.Count; index++)
		{
			if (this.BattleContenders[index].Group == group && this.BattleContenders[index].GUID == city.GUID)
			{
				return true;
			}
		}

		return false;
	}

	public virtual bool IsGarrisonInEncounter(GameEntityGUID guid)
	{
		for (int index = 0; index < this.BattleContenders.Count; index++)
		{
			if (this.BattleContenders[index].GUID == guid)
			{
				return true;
			}
		}

		return false;
	}

	public void PostStateChange(Type type, params object[] parameters)
	{
		this.finiteStateMachine.PostStateChange(type, parameters);
	}

	public void ReleaseBattleController()
	{
		if (this.BattleController != null)
		{
			this.BattleController.Dispose();
			this.BattleController = null;
		}
	}

	public void SetContendersState(ContenderState contenderState)
	{
		for (int index = 0; index < this.BattleContenders.Count; index++)
		{
			this.BattleContenders[index].ContenderState = contenderState;
		}
	}

	public void Update()
	{
		this.finiteStateMachine.Update();
		if (this.BattleController != null)
		{
			this.BattleController.Update();
		}
	}
}
