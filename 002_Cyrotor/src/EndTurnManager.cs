using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;

/// <summary>
/// Provides the end-turn service: it hears of every state the game client enters (GameClientState.Begin),
/// lets the player end the turn while the client is in its main turn state and every validator agrees,
/// and keeps the end-turn timer that the server announces.
/// </summary>
public class EndTurnManager : Manager, IService, IEndTurnService, IEndTurnControl
{
	private readonly List<Func<bool>> canExecuteValidators = new List<Func<bool>>();

	private readonly List<Func<bool, bool>> validators = new List<Func<bool, bool>>();

	public EndTurnManager()
	{
	}

	public event EventHandler EndTurnValidated;

	public event EventHandler EndTurnRequested;

	public event EventHandler<EndTurnTimeChangedEventArgs> EndTurnTimeChanged;

	public event EventHandler<GameClientStateChangeEventArgs> GameClientStateChange;

	public double EndTurnDuration { get; private set; }

	public double EndTurnTime { get; private set; }

	public GameClientState LastGameClientState { get; private set; }

	public int Turn
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			global::Game game = (gameService != null) ? gameService.Game as global::Game : null;
			return (game != null) ? game.Turn : -1;
		}
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		Services.AddService<IEndTurnService>(this);
	}

	public bool CanEndTurn()
	{
		return this.LastGameClientState is GameClientState_Turn_Main && this.canExecuteValidators.All(validator => validator());
	}

	public void ChangeEndTurnTime(double endTurnTime, double endTurnTimerDuration)
	{
		this.EndTurnTime = endTurnTime;
		this.EndTurnDuration = endTurnTimerDuration;
		if (this.EndTurnTimeChanged != null)
		{
			this.EndTurnTimeChanged(this, new EndTurnTimeChangedEventArgs(endTurnTime, endTurnTimerDuration));
		}
	}

	/// <summary>
	/// Takes the game client from its main turn state to the finished one, which tells the server that
	/// this player has ended the turn.
	/// </summary>
	public bool EndTurn()
	{
		ISessionService sessionService = Services.GetService<ISessionService>();
		global::Session session = (sessionService != null) ? sessionService.Session as global::Session : null;
		GameClient gameClient = (session != null) ? session.GameClient as GameClient : null;
		if (gameClient == null || !(this.LastGameClientState is GameClientState_Turn_Main))
		{
			return false;
		}

		gameClient.PostStateChange(typeof(GameClientState_Turn_Finished));
		if (this.EndTurnValidated != null)
		{
			this.EndTurnValidated(this, EventArgs.Empty);
		}

		return true;
	}

	public void NotifyOnGameClientStateChange(GameClientState gameClientState)
	{
		this.LastGameClientState = gameClientState;
		if (this.GameClientStateChange != null)
		{
			this.GameClientStateChange(this, new GameClientStateChangeEventArgs(gameClientState));
		}
	}

	public void RegisterCanExecuteValidator(Func<bool> canExecuteValidator)
	{
		this.canExecuteValidators.Add(canExecuteValidator);
	}

	public void RegisterValidator(Func<bool, bool> endTurnValidator)
	{
		this.validators.Add(endTurnValidator);
	}

	/// <summary>
	/// Asks every validator (not forced: each may warn the player and refuse); the turn ends only when
	/// they all agree.
	/// </summary>
	public bool TryToEndTurn()
	{
		if (!this.CanEndTurn())
		{
			return false;
		}

		if (this.EndTurnRequested != null)
		{
			this.EndTurnRequested(this, EventArgs.Empty);
		}

		bool valid = true;
		foreach (Func<bool, bool> validator in this.validators.ToArray())
		{
			valid &= validator(false);
		}

		return valid && this.EndTurn();
	}

	public void UnregisterCanExecuteValidator(Func<bool> canExecuteValidator)
	{
		this.canExecuteValidators.Remove(canExecuteValidator);
	}

	public void UnregisterValidator(Func<bool, bool> endTurnValidator)
	{
		this.validators.Remove(endTurnValidator);
	}
}
