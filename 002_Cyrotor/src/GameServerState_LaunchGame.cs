/*
 * Runs the game-creation step of the server's state machine. Begin settles random faction picks in
 * the lobby data, subscribes to the game service's completion and progress events, and starts
 * CreateGame. The completion handler picks the next state. When a game was produced, it moves to
 * GameServerState_GameLaunchedAndReady; otherwise the runtime goes back to RuntimeState_OutGame,
 * with a message panel shown for exceptions. End removes both handlers and, unless aborted,
 * registers the GameServer as the game's IBattleEncounterRepositoryService.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class GameServerState_LaunchGame : GameServerState
{
    private IGameService gameService;

    public GameServerState_LaunchGame(GameServer gameServer) : base(gameServer)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        Diagnostics.Log("GameServerState_LaunchGame.");
        this.gameService = Services.GetService<IGameService>();
        // Factions are randomized first, so the rewritten lobby entries are in place before
        // CreateGame is called.
        this.RandomizeFactions();
        this.gameService.CreateGameComplete += this.GameService_CreateGameComplete;
        this.gameService.CreateGameProgressChange += this.GameService_CreateGameProgressChange;
        this.gameService.CreateGame();
    }

    public override void End(bool abort)
    {
        base.End(abort);
        this.gameService.CreateGameComplete -= this.GameService_CreateGameComplete;
        this.gameService.CreateGameProgressChange -= this.GameService_CreateGameProgressChange;
        if (!abort)
        {
            // Skipped on abort, so a launch that did not complete normally does not register the
            // server as the battle-encounter repository.
            this.GameServer.Game.Services.AddService<IBattleEncounterRepositoryService>(this.GameServer);
        }
    }

    private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
    {
        // Cancellation returns the runtime to RuntimeState_OutGame without logging or showing any
        // message.
        bool cancelled = e.Cancelled;
        if (cancelled)
        {
            IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
            bool hasRuntime = runtimeService != null && runtimeService.Runtime != null;
            if (hasRuntime)
            {
                runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
            }
        }
        else
        {
            bool hasException = e.Exception != null;
            if (hasException)
            {
                bool hasInnerException = e.Exception.InnerException != null;
                if (hasInnerException)
                {
                    // Only the inner exception is logged; an exception without an inner one
                    // reaches the panel without a log line.
                    Diagnostics.LogWarning("Exception caught: (Inner) {0}\n{1}", new object[]
                    {
                        e.Exception.InnerException.Message,
                        e.Exception.InnerException.StackTrace
                    });
                }
                // An inner WorldGeneratorTmxImportException suppresses the panel, but the code
                // below still returns to the out-game state.
                bool showMessagePanel = MessagePanel.Instance != null && !(e.Exception.InnerException is WorldGeneratorTmxImportException);
                if (showMessagePanel)
                {
                    // Example: an inner WorldGeneratorException with message 'bad seed' selects
                    // the base key %WorldGeneratorException and then looks up
                    // %WorldGeneratorExceptionInnerMessage. If that text contains $Message, the
                    // panel shows it with 'bad seed' substituted; otherwise the base key is passed
                    // to the panel.
                    string message = "%GameCreationException";
                    bool isWorldGeneratorException = e.Exception.InnerException is WorldGeneratorException;
                    if (isWorldGeneratorException)
                    {
                        message = "%WorldGeneratorException";
                    }
                    bool hasInnerMessage = e.Exception.InnerException != null && !string.IsNullOrEmpty(e.Exception.InnerException.Message);
                    if (hasInnerMessage)
                    {
                        ILocalizationService localizationService = Services.GetService<ILocalizationService>();
                        bool hasLocalizationService = localizationService != null;
                        if (hasLocalizationService)
                        {
                            string innerMessageText = message + "InnerMessage";
                            // The key itself is the fallback, so an untranslated key has no
                            // $Message and leaves the base key in place.
                            innerMessageText = localizationService.Localize(innerMessageText, innerMessageText);
                            bool hasMessagePlaceholder = innerMessageText.Contains("$Message");
                            if (hasMessagePlaceholder)
                            {
                                message = innerMessageText.Replace("$Message", e.Exception.InnerException.Message);
                            }
                        }
                    }
                    MessagePanel.Instance.Show(message, string.Empty, MessagePanelButtons.Ok, null, MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
                }
                IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
                bool hasRuntime = runtimeService != null && runtimeService.Runtime != null;
                if (hasRuntime)
                {
                    runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
                }
            }
            else
            {
                bool gameCreated = e.Game != null;
                if (gameCreated)
                {
                    this.GameServer.PostStateChange(typeof(GameServerState_GameLaunchedAndReady), new object[0]);
                }
                else
                {
                    // A completion with no game, no exception and no cancellation still returns
                    // the runtime to the out-game state before the exception below is thrown.
                    IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
                    bool hasRuntime = runtimeService != null && runtimeService.Runtime != null;
                    if (hasRuntime)
                    {
                        runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
                    }
                    throw new NotImplementedException("The game creation process has failed unexpectedly.");
                }
            }
        }
    }

    private void GameService_CreateGameProgressChange(object sender, CreateGameProgressChangeEventArgs e)
    {
    }

    private void RandomizeFactions()
    {
        FactionRandomizer factionRandomizer = null;
        // Any mode other than 'Weighted', including a missing lobby entry, uses the decked
        // randomizer.
        string randomizationMode = this.GameServer.Session.GetLobbyData<string>("FactionRandomizationMode", null);
        bool isWeighted = randomizationMode == "Weighted";
        if (isWeighted)
        {
            factionRandomizer = new WeightedFactionRandomizer(this.GameServer.Session);
        }
        else
        {
            factionRandomizer = new DeckedFactionRandomizer(this.GameServer.Session);
        }
        // Lobby keys run from Faction0 to Faction{count-1}. With NumberOfMajorFactions 3, both
        // loops read Faction0, Faction1 and Faction2; with 0 or a missing entry, nothing is
        // randomized.
        int majorFactionCount = this.GameServer.Session.GetLobbyData<int>("NumberOfMajorFactions", 0);
        // The first pass registers every lobby faction with the randomizer, fixed picks and
        // placeholders alike, before any random pick is drawn.
        for (int i = 0; i < majorFactionCount; i++)
        {
            string factionKey = string.Format("Faction{0}", i);
            string factionDescriptor = this.GameServer.Session.GetLobbyData<string>(factionKey, null);
            Faction faction = Faction.Decode(factionDescriptor);
            factionRandomizer.AddRef(faction);
        }
        // The second pass replaces only the factions flagged HasToBeRandomized, in slot order,
        // each with the randomizer's next result.
        for (int j = 0; j < majorFactionCount; j++)
        {
            string factionKey = string.Format("Faction{0}", j);
            string factionDescriptor = this.GameServer.Session.GetLobbyData<string>(factionKey, null);
            Faction faction = Faction.Decode(factionDescriptor);
            bool decodeFailed = faction == null;
            if (decodeFailed)
            {
                throw new GameException(string.Format("Unable to decode faction from decsriptor (descriptor: '{0}')", factionDescriptor));
            }
            bool hasToBeRandomized = faction.HasToBeRandomized;
            if (hasToBeRandomized)
            {
                Faction randomFaction = factionRandomizer.Next();
                bool noRandomFaction = randomFaction == null;
                if (noRandomFaction)
                {
                    throw new GameException(string.Format("Unable to resolve some random faction.", new object[0]));
                }
                // IsRandom is set on a clone rather than on the object the randomizer returned;
                // the re-encoded descriptor then overwrites the same lobby key.
                faction = (Faction)randomFaction.Clone();
                faction.IsRandom = true;
                factionDescriptor = Faction.Encode(faction);
                this.GameServer.Session.SetLobbyData(factionKey, factionDescriptor, true);
            }
        }
    }
}
