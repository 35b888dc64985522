using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Turn state that syncs each major empire's AI or human control with lobby data, then starts the
/// AI scheduler.
/// </summary>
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
        bool flag = !this.coroutine.IsFinished;
        if (flag)
        {
            this.coroutine.Run();
        }
        else
        {
            Diagnostics.Assert(this.GameServer != null);
            // The next state waits until the coroutine has finished and the scheduler has stopped
            // processing, or there is no scheduler.
            bool flag2 = this.GameServer.AIScheduler == null || !this.GameServer.AIScheduler.IsProcessing;
            if (flag2)
            {
                this.GameServer.PostStateChange(typeof(GameServerState_Turn_Main), new object[0]);
            }
        }
    }

    private IEnumerator RunAsync()
    {
        Diagnostics.Assert(this.GameServer != null);
        bool flag = this.GameServer.AIScheduler == null;
        if (!flag)
        {
            bool flag2 = !this.GameServer.AIScheduler.Initialized;
            if (flag2)
            {
                // The scheduler must load the game before it can report or change empire states.
                yield return this.GameServer.AIScheduler.LoadGame(this.GameServer.Game);
            }
            Diagnostics.Assert(this.GameServer != null);
            Diagnostics.Assert(this.GameServer.Session != null);
            bool flag3 = this.GameServer.AIScheduler != null;
            if (flag3)
            {
                for (int i = 0; i < this.GameServer.Game.Empires.Length; i++)
                {
                    MajorEmpire majorEmpire = this.GameServer.Game.Empires[i] as MajorEmpire;
                    bool flag4 = majorEmpire == null;
                    if (flag4)
                    {
                        // Major empires come first in Empires, so the first non-major one ends the
                        // scan.
                        break;
                    }
                    AIPlayer.PlayerState playerState;
                    bool flag5 = !this.GameServer.AIScheduler.TryGetMajorEmpireAIState(majorEmpire, out playerState);
                    if (flag5)
                    {
                        Diagnostics.LogWarning("Cannot retrieve ai state for empire (index: {0}).", new object[]
                        {
                            majorEmpire.Index
                        });
                    }
                    else
                    {
                        string key = string.Format("Empire{0}", majorEmpire.Index);
                        string lobbyData = this.GameServer.Session.GetLobbyData<string>(key, null);
                        // An empire is AI-controlled when its lobby entry starts with "AI", when
                        // the preference forces AI on empire 0, or when its first player is an AI.
                        bool flag6 = (lobbyData != null && lobbyData.StartsWith("AI")) || (Application.FantasyPreferences.EnableAIOnEmpire0 && i == 0) || majorEmpire.Players[0].Type == PlayerType.AI;
                        bool flag7 = string.IsNullOrEmpty(lobbyData);
                        // With no lobby entry the empire's control is left unchanged rather than
                        // guessed.
                        if (flag7)
                        {
                            Diagnostics.LogError("Lobby data is null for 'keyLobbyDataEmpire' (keyLobbyDataEmpire: '{0}').", new object[]
                            {
                                key
                            });
                        }
                        else
                        {
                            bool flag8 = flag6;
                            if (flag8)
                            {
                                bool flag9 = playerState != AIPlayer.PlayerState.EmpireControlledByAI;
                                if (flag9)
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
                                bool flag10 = playerState != AIPlayer.PlayerState.EmpireControlledByHuman;
                                if (flag10)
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
                this.GameServer.AIScheduler.Start();
            }
        }
    }
}
