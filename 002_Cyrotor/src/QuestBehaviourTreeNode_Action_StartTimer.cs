/*
 * Starts a turn-based timer for a quest by writing the turn it began into a named quest variable,
 * and creates that variable when the behaviour lacks it. Initialize republishes a preset or
 * previously stored start turn and caches the game. Execute then records the current turn. Execute
 * reads that cached game, so Initialize must succeed before Execute runs.
 */
using Cyrotor;
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class QuestBehaviourTreeNode_Action_StartTimer : QuestBehaviourTreeNode_Action
{
    [XmlAttribute("Output_TimerVarName")]
    public string TimerVarName { get; set; }

    [XmlElement]
    public int TurnAtTimerStart { get; set; }

    public QuestBehaviourTreeNode_Action_StartTimer()
    {
        // -1 marks that no start turn is set yet; Initialize writes the variable only when this
        // differs from -1.
        TurnAtTimerStart = -1;
    }

    public override void Release()
    {
        base.Release();

        // After Release the cached game is null, so Execute cannot run again until Initialize has
        // cached it anew.
        this.game = null;
    }

    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        // This overwrites any preset turn with the game's current turn; at turn 12, for example,
        // both the quest variable and TurnAtTimerStart become 12.
        this.SetStartTime(questBehaviour, this.game.Turn); // start now
        return State.Success;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // set turn if specified
        if (TurnAtTimerStart != -1)
        {
            SetStartTime(questBehaviour, TurnAtTimerStart);
        }

        // retrieve the game service
        IGameService gameService = Services.GetService<IGameService>();
        if (gameService == null || gameService.Game == null)
        {
            Diagnostics.LogError("Failed to retrieve the game service.");
            return false;
        }

        // retrieve the game
        this.game = gameService.Game as Game;
        if (this.game == null)
        {
            Diagnostics.LogError("Failed to cast gameService.Game to Game.");
            return false;
        }

        // done.
        return base.Initialize(questBehaviour);
    }

    [XmlIgnore]
    protected Game game;

    protected void SetStartTime(QuestBehaviour questBehaviour, int turnAtTimerStart)
    {
        QuestVariable questVariableByName = questBehaviour.GetQuestVariableByName(TimerVarName);
        if (questVariableByName == null)
        {
            questVariableByName = new QuestVariable(TimerVarName);
            questBehaviour.QuestVariables.Add(questVariableByName);
        }

        // Keeping the turn in this serialized element lets a reloaded node restore it: after the
        // example above, Initialize sees 12 rather than -1 and writes 12 back into the variable.
        TurnAtTimerStart = turnAtTimerStart;

        questVariableByName.Object = turnAtTimerStart;
    }
}
