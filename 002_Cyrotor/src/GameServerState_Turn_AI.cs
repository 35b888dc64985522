/*
 * Runs the AI step of a turn. Begin starts RunAsync as a coroutine, and Run advances it one step
 * per call. RunAsync loads the game into the AI scheduler if needed, aligns each major empire's AI
 * state with its lobby entry and starts the scheduler. After the coroutine finishes, Run waits
 * until the scheduler is no longer processing and then posts GameServerState_Turn_Main.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GameServerState_Turn_AI : GameServerState
{
    private Coroutine coroutine;

    public GameServerState_Turn_AI(GameServer gameServer) : base(gameServer)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        Diagnostics.Log("GameServerState_Turn_AI.");
        this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
    }

    public override void Run()
    {
        base.Run();
        // Each Run call executes at most one coroutine step; the state-change check happens on a
        // later call, once IsFinished is true.
        bool isCoroutineRunning = !this.coroutine.IsFinished;
        if (isCoroutineRunning)
        {
            this.coroutine.Run();
        }
        else
        {
            Diagnostics.Assert(this.GameServer != null);
            // With no scheduler, the state moves on as soon as the coroutine ends, and RunAsync
            // then does no work.
            bool canLeaveState = this.GameServer.AIScheduler == null || !this.GameServer.AIScheduler.IsProcessing;
            if (canLeaveState)
            {
                this.GameServer.PostStateChange(typeof(GameServerState_Turn_Main), new object[0]);
            }
        }
    }

    private IEnumerator RunAsync()
    {
        Diagnostics.Assert(this.GameServer != null);
        bool hasNoScheduler = this.GameServer.AIScheduler == null;
        if (!hasNoScheduler)
        {
            bool isNotInitialized = !this.GameServer.AIScheduler.Initialized;
            if (isNotInitialized)
            {
                // LoadGame's result is yielded to the coroutine before any empire's AI state is
                // read.
                yield return this.GameServer.AIScheduler.LoadGame(this.GameServer.Game);
            }
            Diagnostics.Assert(this.GameServer != null);
            Diagnostics.Assert(this.GameServer.Session != null);
            bool hasScheduler = this.GameServer.AIScheduler != null;
            if (hasScheduler)
            {
                // The loop stops at the first entry that is not a MajorEmpire, so later empires
                // are not visited.
                for (int i = 0; i < this.GameServer.Game.Empires.Length; i++)
                {
                    MajorEmpire majorEmpire = this.GameServer.Game.Empires[i] as MajorEmpire;
                    bool isNotMajorEmpire = majorEmpire == null;
                    if (isNotMajorEmpire)
                    {
                        break;
                    }
                    AIPlayer.PlayerState playerState;
                    // An empire that the scheduler does not track is logged as a warning and left
                    // unchanged.
                    bool hasNoAIState = !this.GameServer.AIScheduler.TryGetMajorEmpireAIState(majorEmpire, out playerState);
                    if (hasNoAIState)
                    {
                        Diagnostics.LogWarning("Cannot retrieve ai state for empire (index: {0}).", new object[]
                        {
                            majorEmpire.Index
                        });
                    }
                    else
                    {
                        string lobbyDataKey = string.Format("Empire{0}", majorEmpire.Index);
                        string lobbyData = this.GameServer.Session.GetLobbyData<string>(lobbyDataKey, null);
                        // An empire counts as AI-controlled if its lobby entry starts with 'AI',
                        // if EnableAIOnEmpire0 is on and this is index 0, or if its first player
                        // has type AI. Example: with Empire2 set to 'AI...' and the scheduler at
                        // EmpireControlledByHuman, that empire is switched to EmpireControlledByAI
                        // below.
                        bool isAIControlled = (lobbyData != null && lobbyData.StartsWith("AI")) || (Application.FantasyPreferences.EnableAIOnEmpire0 && i == 0) || majorEmpire.Players[0].Type == PlayerType.AI;
                        // A null or empty lobby entry is logged as an error, and the state is left
                        // unchanged even when the other two AI conditions hold.
                        bool hasNoLobbyData = string.IsNullOrEmpty(lobbyData);
                        if (hasNoLobbyData)
                        {
                            Diagnostics.LogError("Lobby data is null for 'keyLobbyDataEmpire' (keyLobbyDataEmpire: '{0}').", new object[]
                            {
                                lobbyDataKey
                            });
                        }
                        else
                        {
                            if (isAIControlled)
                            {
                                bool isNotAIControlled = playerState != AIPlayer.PlayerState.EmpireControlledByAI;
                                if (isNotAIControlled)
                                {
                                    Diagnostics.Log("Changing ai state of empire (index: {0}, from: '{1}', to: '{2}').", new object[]
                                    {
                                        majorEmpire.Index,
                                        playerState,
                                        AIPlayer.PlayerState.EmpireControlledByAI
                                    });
                                    this.GameServer.AIScheduler.ChangeMajorEmpireAIState(majorEmpire, AIPlayer.PlayerState.EmpireControlledByAI);
                                }
                            }
                            else
                            {
                                bool isNotHumanControlled = playerState != AIPlayer.PlayerState.EmpireControlledByHuman;
                                if (isNotHumanControlled)
                                {
                                    Diagnostics.Log("Changing ai state of empire (index: {0}, from: '{1}', to: '{2}').", new object[]
                                    {
                                        majorEmpire.Index,
                                        playerState,
                                        AIPlayer.PlayerState.EmpireControlledByHuman
                                    });
                                    this.GameServer.AIScheduler.ChangeMajorEmpireAIState(majorEmpire, AIPlayer.PlayerState.EmpireControlledByHuman);
                                }
                            }
                        }
                    }
                }
                // The scheduler is started only after every visited empire's state has been set.
                this.GameServer.AIScheduler.Start();
            }
        }
    }
}
