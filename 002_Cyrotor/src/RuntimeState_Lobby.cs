using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;

/// <summary>
/// The lobby's state: it opens a session for what it is given — a save to load (a GameSaveDescriptor,
/// played alone), a Steam lobby to join (its SteamID), or nothing (a new game, played alone) — and
/// goes back to the main menu when the session fails to open or closes. The session of a new game gets, once
/// opened, what the new game's screen would set (SetNewGameLobbyData); the session of a save, the lobby data it kept.
/// </summary>
public class RuntimeState_Lobby : RuntimeState
{
	private ISessionService sessionService;

	private bool isNewGame;

	private GameSaveDescriptor gameSaveDescriptor;

	public global::Cyrotor.Unity.Session.Session Session { get; private set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		object parameter = (parameters != null && parameters.Length > 0) ? parameters[0] : null;
		this.sessionService = Services.GetService<ISessionService>();
		if (this.sessionService == null)
		{
			Diagnostics.LogError("[Runtime] No session service; back to the main menu.");
			this.BackToOutGame();
			return;
		}

		if (this.sessionService.Session != null)
		{
			this.sessionService.ReleaseSession();
		}

		this.Session = this.sessionService.CreateSession();
		if (this.Session == null)
		{
			Diagnostics.LogError("[Runtime] The session service made no session; back to the main menu.");
			this.BackToOutGame();
			return;
		}

		this.Session.SessionChange += this.Session_SessionChange;
		try
		{
			// The game server loads the save that the serialization service holds, and creates a new game
			// when it holds none: a new game drops the save of the last one (its autosave, or the one loaded).
			IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
			if (gameSerializationService != null)
			{
				gameSerializationService.GameSaveDescriptor = parameter as GameSaveDescriptor;
			}

			if (parameter is GameSaveDescriptor)
			{
				GameSaveDescriptor gameSaveDescriptor = (GameSaveDescriptor)parameter;
				this.gameSaveDescriptor = gameSaveDescriptor;
				Diagnostics.Log("[Runtime] Opening a session for the save '{0}'.", gameSaveDescriptor.Title);
				this.Session.Open(SessionMode.Single, 1);
			}
			else if (parameter is SteamID)
			{
				Diagnostics.Log("[Runtime] Joining the lobby {0}.", parameter);
				this.Session.Join(SessionMode.Private, (SteamID)parameter);
			}
			else
			{
				Diagnostics.Log("[Runtime] Opening a session for a new game.");
				this.isNewGame = true;
				this.Session.Open(SessionMode.Single, 1);
			}
		}
		catch (Exception exception)
		{
			Diagnostics.LogError("[Runtime] Failed to open the session: {0}", exception.Message);
			this.BackToOutGame();
		}
	}

	public override void End(bool abort)
	{
		if (this.Session != null)
		{
			this.Session.SessionChange -= this.Session_SessionChange;
			this.Session = null;
		}

		this.sessionService = null;
		this.isNewGame = false;
		this.gameSaveDescriptor = null;
		base.End(abort);
	}

	private void BackToOutGame()
	{
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		if (runtimeService != null && runtimeService.Runtime != null)
		{
			runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
		}
	}

	private void Session_SessionChange(object sender, SessionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case SessionChangeAction.Opened:
			if (this.isNewGame)
			{
				this.SetNewGameLobbyData();
			}
			else if (this.gameSaveDescriptor != null && this.gameSaveDescriptor.GameSaveSessionDescriptor != null)
			{
				// The session of a save gets back the lobby data the save kept of its own (its empires, its options).
				foreach (GameSaveSessionDescriptor.LobbyDataEntry entry in this.gameSaveDescriptor.GameSaveSessionDescriptor.LobbyData)
				{
					this.Session.SetLobbyData(entry.Key, entry.Value, true);
				}
			}

			break;
		case SessionChangeAction.OpenFailed:
			Diagnostics.LogWarning("[Runtime] The session failed to open ({0}); back to the main menu.", e.Message);
			if (MessagePanel.Instance != null)
			{
				MessagePanel.Instance.Show(e.Message, "Error", MessagePanelButtons.Ok, null, MessagePanelType.IMPORTANT);
			}

			this.BackToOutGame();
			break;
		case SessionChangeAction.Closed:
		case SessionChangeAction.Destroy:
			this.BackToOutGame();
			break;
		}
	}

	/// <summary>
	/// What the new game's screen sets for the session it opens, from the defaults: each option of the game
	/// and of the world (the world's selected anew from the options of the modules loaded, as when no
	/// scenario is chosen) at the user's last choice, kept in the registry under the option's path, or else at its
	/// default; then the major empires that NumberOfMajorFactions asks for (at least the user's): the
	/// user's of the first standard faction of the data (not a custom one), the others, of the standard
	/// factions that follow it, played by the AI.
	/// </summary>
	private void SetNewGameLobbyData()
	{
		WorldGeneratorScenarioDefinition.Select(true);
		IDatabase<OptionDefinition> optionDefinitions = Databases.GetDatabase<OptionDefinition>(false);
		if (optionDefinitions != null)
		{
			foreach (OptionDefinition optionDefinition in optionDefinitions)
			{
				string value = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(optionDefinition.RegistryPath, null);
				if (optionDefinition.ItemDefinitions != null && !optionDefinition.ItemDefinitions.Any((OptionDefinition.ItemDefinition item) => item.Name == value))
				{
					value = (optionDefinition.Default != null) ? (string)optionDefinition.Default.Name : null;
				}

				if (value != null)
				{
					this.Session.SetLobbyData(optionDefinition.Name, value, true);
				}
			}
		}

		IDatabase<Faction> factionDatabase = Databases.GetDatabase<Faction>(false);
		Faction[] factions = (factionDatabase != null) ? factionDatabase.GetValues().Where((Faction faction) => faction.IsStandard && !faction.IsHidden && !faction.IsCustom).ToArray() : new Faction[0];
		if (factions.Length == 0)
		{
			Diagnostics.LogError("[Runtime] No standard faction for the empires of the new game.");
			return;
		}

		int numberOfMajorFactions = Math.Max(1, this.Session.GetLobbyData<int>("NumberOfMajorFactions", 1));
		this.Session.SetLobbyData("NumberOfMajorFactions", numberOfMajorFactions, true);
		for (int index = 0; index < numberOfMajorFactions; index++)
		{
			this.Session.SetLobbyData(string.Format("Faction{0}", index), Faction.Encode(factions[index % factions.Length]), true);
			this.Session.SetLobbyData(string.Format("Empire{0}", index), (index == 0) ? this.Session.SteamIDUser.ToString() : "AI", true);
		}
	}
}
