using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Runs the server's AI: the AI helpers (shared services such as the AI data repository, found
/// through AIScheduler.Services) and one AI player per major empire, one for all the minor
/// empires and one for all the naval empires. Each turn, Start runs the helpers' step and then
/// every player's turn. A major empire's player plays only while its empire is controlled by the
/// AI; a human player's empire keeps its player, deactivated, until the human leaves.
/// </summary>
public class AIScheduler
{
	private readonly List<AIHelper> aiHelpers = new List<AIHelper>();

	private readonly Dictionary<int, AIPlayer_MajorEmpire> majorEmpirePlayers = new Dictionary<int, AIPlayer_MajorEmpire>();

	private readonly List<AIPlayer> aiPlayers = new List<AIPlayer>();

	private AIPlayer_MinorEmpire minorEmpirePlayer;

	public AIScheduler()
	{
	}

	/// <summary>
	/// The AI helpers' services; null while no game is loaded.
	/// </summary>
	public static IServiceContainer Services { get; private set; }

	public bool Initialized { get; private set; }

	/// <summary>
	/// Whether a player is still playing its turn.
	/// </summary>
	public bool IsProcessing
	{
		get
		{
			for (int index = 0; index < this.aiPlayers.Count; index++)
			{
				if (this.aiPlayers[index].IsProcessing)
				{
					return true;
				}
			}

			return false;
		}
	}

	public void ChangeMajorEmpireAIState(MajorEmpire majorEmpire, AIPlayer.PlayerState playerState)
	{
		AIPlayer_MajorEmpire aiPlayer;
		if (majorEmpire != null && this.majorEmpirePlayers.TryGetValue(majorEmpire.Index, out aiPlayer))
		{
			aiPlayer.ChangeAIState(playerState);
		}
	}

	/// <summary>
	/// A major empire is ready when its player (if any) is not playing and can end the turn.
	/// </summary>
	public bool IsMajorEmpireReady(Empire empire)
	{
		AIPlayer_MajorEmpire aiPlayer;
		if (empire == null || !this.majorEmpirePlayers.TryGetValue(empire.Index, out aiPlayer))
		{
			return true;
		}

		return !aiPlayer.IsProcessing && aiPlayer.CanEndTurn();
	}

	/// <summary>
	/// Creates the helpers and the players of the game, initializes and loads them.
	/// </summary>
	public IEnumerator LoadGame(Game game)
	{
		if (game == null)
		{
			throw new ArgumentNullException("game");
		}

		this.Release();
		AIScheduler.Services = new ServiceContainer();
		List<IEnumerator> initializations = new List<IEnumerator>();
		foreach (Type type in typeof(AIHelper).Assembly.GetTypes())
		{
			if (type.IsAbstract || type == typeof(AIHelper) || !typeof(AIHelper).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
			{
				continue;
			}

			initializations.Add(this.InitializeAIHelper((AIHelper)Activator.CreateInstance(type), game));
		}

		// A helper may wait for the service of another: they initialize side by side. When one fails,
		// the helpers initialized so far are released, and the failure goes on to the caller.
		Exception failure = null;
		yield return GameManager.Guard(GameManager.RunSideBySide(initializations, delegate
		{
		}), (Exception exception) => failure = exception);
		if (failure != null)
		{
			this.Release();
			ExceptionDispatchInfo.Capture(failure).Throw();
		}

		AIPlayer_NavalEmpire navalEmpirePlayer = null;
		for (int index = 0; index < game.Empires.Length; index++)
		{
			Empire empire = game.Empires[index];
			if (empire is MajorEmpire)
			{
				AIPlayer_MajorEmpire aiPlayer = new AIPlayer_MajorEmpire((MajorEmpire)empire);
				this.majorEmpirePlayers.Add(empire.Index, aiPlayer);
				this.aiPlayers.Add(aiPlayer);
			}
			else if (empire is MinorEmpire)
			{
				if (this.minorEmpirePlayer == null)
				{
					this.minorEmpirePlayer = new AIPlayer_MinorEmpire();
					this.aiPlayers.Add(this.minorEmpirePlayer);
				}

				this.minorEmpirePlayer.RegisterMinorEmpire((MinorEmpire)empire);
			}
			else if (empire is NavalEmpire)
			{
				if (navalEmpirePlayer == null)
				{
					navalEmpirePlayer = new AIPlayer_NavalEmpire();
					this.aiPlayers.Add(navalEmpirePlayer);
				}

				navalEmpirePlayer.RegisterNavalEmpire((NavalEmpire)empire);
			}
		}

		for (int index = 0; index < this.aiPlayers.Count; index++)
		{
			yield return this.aiPlayers[index].Initialize(false);
		}

		foreach (KeyValuePair<int, AIPlayer_MajorEmpire> pair in this.majorEmpirePlayers)
		{
			Empire empire = game.Empires[pair.Key];
			pair.Value.ChangeAIState(empire.IsControlledByAI ? AIPlayer.PlayerState.EmpireControlledByAI : AIPlayer.PlayerState.EmpireControlledByHuman);
		}

		if (this.minorEmpirePlayer != null)
		{
			this.minorEmpirePlayer.ChangeAIState(AIPlayer.PlayerState.EmpireControlledByAI);
		}

		if (navalEmpirePlayer != null)
		{
			navalEmpirePlayer.ChangeAIState(AIPlayer.PlayerState.EmpireControlledByAI);
		}

		for (int index = 0; index < this.aiHelpers.Count; index++)
		{
			yield return this.aiHelpers[index].Load(game);
		}

		for (int index = 0; index < this.aiPlayers.Count; index++)
		{
			yield return this.aiPlayers[index].Load();
		}

		this.Initialized = true;
	}

	/// <summary>
	/// The helper joins the scheduler's helpers (those it loads, runs and releases) once initialized.
	/// </summary>
	private IEnumerator InitializeAIHelper(AIHelper aiHelper, Game game)
	{
		yield return aiHelper.Initialize(AIScheduler.Services, game);
		this.aiHelpers.Add(aiHelper);
	}

	public void Release()
	{
		for (int index = 0; index < this.aiPlayers.Count; index++)
		{
			this.aiPlayers[index].Release();
		}

		for (int index = 0; index < this.aiHelpers.Count; index++)
		{
			this.aiHelpers[index].Release();
		}

		this.aiPlayers.Clear();
		this.aiHelpers.Clear();
		this.majorEmpirePlayers.Clear();
		this.minorEmpirePlayer = null;
		this.Initialized = false;
		AIScheduler.Services = null;
	}

	/// <summary>
	/// Plays a turn: the helpers' step, then each player's turn.
	/// </summary>
	public void Start()
	{
		if (!this.Initialized)
		{
			return;
		}

		for (int index = 0; index < this.aiHelpers.Count; index++)
		{
			this.aiHelpers[index].RunAIThread();
		}

		for (int index = 0; index < this.aiPlayers.Count; index++)
		{
			this.aiPlayers[index].Start();
		}
	}

	/// <summary>
	/// The AI player of the major empire.
	/// </summary>
	public bool TryGetMajorEmpireAIPlayer(MajorEmpire majorEmpire, out AIPlayer_MajorEmpire aiPlayer)
	{
		aiPlayer = null;
		return majorEmpire != null && this.majorEmpirePlayers.TryGetValue(majorEmpire.Index, out aiPlayer);
	}

	public bool TryGetMajorEmpireAIState(MajorEmpire majorEmpire, out AIPlayer.PlayerState playerState)
	{
		AIPlayer_MajorEmpire aiPlayer;
		if (majorEmpire != null && this.majorEmpirePlayers.TryGetValue(majorEmpire.Index, out aiPlayer))
		{
			playerState = aiPlayer.AIState;
			return true;
		}

		playerState = AIPlayer.PlayerState.undefined;
		return false;
	}

	/// <summary>
	/// The AI entity of the minor empire that lives in the region.
	/// </summary>
	public bool TryGetMinorEmpireAIEntity(Region region, out AIEntity_MinorEmpire aiEntity)
	{
		aiEntity = null;
		if (region == null || this.minorEmpirePlayer == null)
		{
			return false;
		}

		aiEntity = this.minorEmpirePlayer.GetEntity<AIEntity_MinorEmpire>((AIEntity_MinorEmpire match) => match.MinorEmpire != null && match.MinorEmpire.Region == region);
		return aiEntity != null;
	}
}
