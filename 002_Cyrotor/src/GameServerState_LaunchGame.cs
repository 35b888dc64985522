using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using UnityEngine;

/// <summary>
/// Resolves random faction slots in the lobby data, then asks the game service to create the game
/// and routes the result.
/// </summary>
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
        // Random factions are resolved first because game creation reads the final faction
        // descriptors from the lobby.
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
        // The server registers itself as the battle encounter repository only when the state ended
        // normally, meaning game creation went ahead.
        if (!abort)
        {
            this.GameServer.Game.Services.AddService<IBattleEncounterRepositoryService>((IBattleEncounterRepositoryService)this.GameServer);
        }
    }

    private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
    {
        // Every failure path here falls back to the out-of-game runtime state; only a created game
        // moves the server on.
        bool cancelled = e.Cancelled;
        if (cancelled)
        {
            IRuntimeService service = Services.GetService<IRuntimeService>();
            bool flag = service != null && service.Runtime != null;
            if (flag)
            {
                service.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
            }
        }
        else
        {
            bool flag2 = e.Exception != null;
            if (flag2)
            {
                bool flag3 = e.Exception.InnerException != null;
                if (flag3)
                {
                    Diagnostics.LogWarning("Exception caught: (Inner) {0}\n{1}", new object[]
                    {
                        e.Exception.InnerException.Message,
                        e.Exception.InnerException.StackTrace
                    });
                }
                // A tmx import failure skips the message panel but still returns to the
                // out-of-game state.
                bool flag4 = MessagePanel.Instance != null && !(e.Exception.InnerException is WorldGeneratorTmxImportException);
                if (flag4)
                {
                    string text = "%GameCreationException";
                    bool flag5 = e.Exception.InnerException is WorldGeneratorException;
                    if (flag5)
                    {
                        text = "%WorldGeneratorException";
                    }
                    bool flag6 = e.Exception.InnerException != null && !string.IsNullOrEmpty(e.Exception.InnerException.Message);
                    if (flag6)
                    {
                        ILocalizationService service = Services.GetService<ILocalizationService>();
                        bool flag7 = service != null;
                        if (flag7)
                        {
                            // Looks up a localized variant with a "$Message" placeholder, for
                            // example "%WorldGeneratorExceptionInnerMessage", and fills in the
                            // inner exception text. Without the placeholder the plain key is
                            // shown.
                            string arg = text + "InnerMessage";
                            arg = (string)service.Localize(arg, arg);
                            bool flag8 = arg.Contains("$Message");
                            if (flag8)
                            {
                                text = arg.Replace("$Message", e.Exception.InnerException.Message);
                            }
                        }
                    }
                    MessagePanel.Instance.Show(text, string.Empty, MessagePanelButtons.Ok, null, MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
                }
                IRuntimeService service2 = Services.GetService<IRuntimeService>();
                bool flag9 = service2 != null && service2.Runtime != null;
                if (flag9)
                {
                    service2.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
                }
            }
            else
            {
                bool flag10 = e.Game != null;
                if (flag10)
                {
                    this.GameServer.PostStateChange(typeof(GameServerState_GameLaunchedAndReady), new object[0]);
                }
                else
                {
                    IRuntimeService service3 = Services.GetService<IRuntimeService>();
                    bool flag11 = service3 != null && service3.Runtime != null;
                    if (flag11)
                    {
                        service3.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
                    }
                    // This is thrown after the runtime switch was posted, so the caller of the
                    // completion event sees it.
                    throw new NotImplementedException("The game creation process has failed unexpectedly.");
                }
            }
        }
    }

    private void GameService_CreateGameProgressChange(object sender, CreateGameProgressChangeEventArgs e)
    {
    }

    /// <summary>
    /// Every listed faction is added to the randomizer first, so it can weigh or deck them against
    /// the fixed choices, before any random slot is drawn.
    /// </summary>
    private void RandomizeFactions()
    {
        FactionRandomizer graph = null;
        string lobbyData = this.GameServer.Session.GetLobbyData<string>("FactionRandomizationMode", null);
        // Any value other than "Weighted", including a missing key, selects the decked randomizer.
        bool flag = lobbyData == "Weighted";
        if (flag)
        {
            graph = new WeightedFactionRandomizer(this.GameServer.Session);
        }
        else
        {
            graph = new DeckedFactionRandomizer(this.GameServer.Session);
        }
        // A missing count reads as zero, and then no factions are added or resolved.
        int num = this.GameServer.Session.GetLobbyData<int>("NumberOfMajorFactions", 0);
        for (int i = 0; i < num; i++)
        {
            string key = string.Format("Faction{0}", i);
            string lobbyData2 = this.GameServer.Session.GetLobbyData<string>(key, null);
            Faction faction = Faction.Decode(lobbyData2);
            graph.AddRef(faction);
        }
        for (int j = 0; j < num; j++)
        {
            string text = string.Format("Faction{0}", j);
            string text2 = this.GameServer.Session.GetLobbyData<string>(text, null);
            Faction faction2 = Faction.Decode(text2);
            bool flag2 = faction2 == null;
            if (flag2)
            {
                throw new GameException(string.Format("Unable to decode faction from decsriptor (descriptor: '{0}')", text2));
            }
            bool hasToBeRandomized = faction2.HasToBeRandomized;
            if (hasToBeRandomized)
            {
                Faction faction3 = graph.Next();
                bool flag3 = faction3 == null;
                if (flag3)
                {
                    throw new GameException(string.Format("Unable to resolve some random faction.", new object[0]));
                }
                // A clone is stored so the randomizer's own Faction stays unmodified. IsRandom
                // records that the slot was rolled.
                faction2 = (Faction)faction3.Clone();
                faction2.IsRandom = true;
                text2 = Faction.Encode(faction2);
                // The slot's lobby entry is overwritten with the drawn faction, so later readers
                // see a concrete faction.
                this.GameServer.Session.SetLobbyData(text, text2, true);
            }
        }
    }
}
