/*
 * Singleton behaviour that gathers the AI entities of major-empire AI players that implement
 * IAIDrawDebugger and asks each of them to draw every Update. Initialize fills the list and
 * Release empties it.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public class AIDrawDebugger : Behaviour
{
    public static AIDrawDebugger Instance { get; private set; }
    public bool Activated { get; set; }

    List<IAIDrawDebugger> aiDrawDebuggerList;

    #region Behaviour Methods

    protected override void Awake()
    {
        // A second instance logs an error but still replaces Instance.
        if (Instance != null)
        {
            Diagnostics.LogError("Singleton");
        }
        Instance = this;
        this.aiDrawDebuggerList = new List<IAIDrawDebugger>();
    }

    #endregion Behaviour Methods

    #region Instance Methods

    public void DrawDebug(bool activate)
    {
        // Only forwards when activate is true; debuggers are never told to stop.
        if (!activate)
        {
            return;
        }

        for (int i = 0; i < this.aiDrawDebuggerList.Count; i++)
        {
            this.aiDrawDebuggerList[i].DrawDebug(activate);
        }
    }

    /// <summary>
    /// Appends without clearing, so a second call without Release registers the same entities
    /// twice.
    /// </summary>
    public void Initialize(Game game, List<AIPlayer_MajorEmpire> aiPlayerMajorEmpires)
    {
        for (int empireIndex = 0; empireIndex < aiPlayerMajorEmpires.Count; empireIndex++)
        {
            for (int entityIndex = 0; entityIndex < aiPlayerMajorEmpires[empireIndex].AIEntities.Count; entityIndex++)
            {
                IAIDrawDebugger aiDrawDebugger = aiPlayerMajorEmpires[empireIndex].AIEntities[entityIndex] as IAIDrawDebugger;
                if (aiDrawDebugger != null)
                {
                    this.aiDrawDebuggerList.Add(aiDrawDebugger);
                }
            }
        }
    }

    public void Release()
    {
        this.aiDrawDebuggerList.Clear();
    }

    public void Update()
    {
        // Passes true every frame; Activated is not consulted here.
        this.DrawDebug(true);
    }

    #endregion Instance Methods
}
