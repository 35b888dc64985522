/*
 * Quest mission that either roams a region or hunts an empire, depending on whether the objective
 * names a target empire. SetParameters resolves the objective's TargetEmpireIndex into an Empire,
 * and XML keeps it as an index. TryComputeArmyMissionParameter then creates one of three
 * region-roaming missions, chosen by behaviour type, or LesserFactionSearchEmpire.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.AI;
using Cyrotor.AI.Decisions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game;

public class AICommanderMission_QuestRoaming : AICommanderMissionQuest, IXmlSerializable
{
    #region Constructor & Destructor
    public AICommanderMission_QuestRoaming() : base()
    {
        this.TargetEmpire = null;
    }
    #endregion

    #region XML
    public override void ReadXml(XmlReader reader)
    {
        // -1 marks no target; other values index game.Empires.
        int empireIndex = reader.GetAttribute<int>("TargetEmpireIndex");
        this.TargetEmpire = null;
        if (empireIndex > -1)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Diagnostics.Assert(gameService != null);
            Game game = gameService.Game as Game;
            this.TargetEmpire = game.Empires[empireIndex];
            Diagnostics.Assert(this.TargetEmpire != null);
        }
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<int>("TargetEmpireIndex", this.TargetEmpire != null ? this.TargetEmpire.Index : -1);
        base.WriteXml(writer);
    }
    #endregion

    #region Accessors
    public Empire TargetEmpire
    {
        get;
        set;
    }
    #endregion

    #region Methods

    public override void Initialize(AICommander commander)
    {
        base.Initialize(commander);
    }

    public override void Release()
    {
        base.Release();
        this.TargetEmpire = null;
    }

    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        Game game = gameService.Game as Game;

        // objective is the one base.SetParameters just took from parameters[0].
        int empireIndex = objective.TargetEmpireIndex;
        
        // With -1, TargetEmpire keeps its current value, which is null after construction or
        // Release.
        if(empireIndex != -1)
        {
            this.TargetEmpire = game.Empires[empireIndex];
        }
    }

    protected override bool TryComputeArmyMissionParameter()
    {
        this.ArmyMissionParameters.Clear();

        AIData_Army aiDataArmy = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (aiDataArmy == null || aiDataArmy.Army == null)
        {
            return false;
        }

        // Roaming
        if (this.TargetEmpire == null)
        {
            List<object> parameters = new List<object>();
            // Roams the commander's DefaultRegionIndex; the cast assumes the owner is an
            // AICommander_Quest.
            parameters.Add((this.Commander as AICommander_Quest).DefaultRegionIndex);
            string missionToTry = "LesserFactionRegionRoaming"; 
            // Example: PacifistRoaming selects LesserFactionRegionRoamingPacifist, FleeRoaming
            // selects LesserFactionRegionRoamingFlee, and any other behaviour keeps
            // LesserFactionRegionRoaming.
            if (objective.BehaviourType == QuestArmyObjective.QuestBehaviourType.PacifistRoaming)
                missionToTry = "LesserFactionRegionRoamingPacifist";
            else if(objective.BehaviourType == QuestArmyObjective.QuestBehaviourType.FleeRoaming)
                missionToTry = "LesserFactionRegionRoamingFlee";
            if (TryCreateArmyMission(missionToTry, parameters))
            {
                return true;
            }
        }
        else
        {
            // Search parameters are [empire, siege turns], the same shape as the city attack
            // mission's [city, siege turns].
            List<object> parameters = new List<object>();
            parameters.Add(this.TargetEmpire);
            parameters.Add(objective.SiegeTurnsNumber);
            if(TryCreateArmyMission("LesserFactionSearchEmpire", parameters))
            {
                return true;
            }
        }

        // If no mission, no quest.
        return false;
    }
    #endregion
}
