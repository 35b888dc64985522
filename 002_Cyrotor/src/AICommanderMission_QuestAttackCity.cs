/*
 * Quest mission that sends the quest army against one city, named by the objective's
 * TargetCityGUID, through the LesserAttackCity army mission. Running reports Success as soon as
 * the city entity is no longer in the game repository. If the city is missing when parameters are
 * computed, the shared objective is switched to Roaming, the mission is marked Success and the
 * commander is asked to repopulate its missions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.AI;
using Cyrotor.AI.Decisions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class AICommanderMission_QuestAttackCity : AICommanderMissionQuest, IXmlSerializable
{
    #region Fields
    private IGameEntityRepositoryService gameEntityRepositoryService;
    #endregion

    public AICommanderMission_QuestAttackCity() : base()
    {
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer) 
    {
        base.WriteXml(writer);
    }

    public override void Initialize(AICommander commander)
    {
        base.Initialize(commander);

        // The repository service is cached here and used by Running and
        // TryComputeArmyMissionParameter, so Initialize must run before either of them.
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);

        this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
    }
    protected override void Running()
    {
        // The mission ends as soon as the target city entity disappears from the repository,
        // before the base tick runs.
        if (!gameEntityRepositoryService.Contains(objective.TargetCityGUID))
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
            return;
        }
        base.Running();
    }

    protected override bool TryComputeArmyMissionParameter()
    {
        this.ArmyMissionParameters.Clear();

        AIData_Army aiDataArmy = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (aiDataArmy == null || aiDataArmy.Army == null)
        {
            return false;
        }

        // Attack City
        List<object> parameters = new List<object>();
        IGameEntity city;
        if (!gameEntityRepositoryService.TryGetValue(objective.TargetCityGUID, out city))
        {
            // Because the objective object is shared with the commander, this rewrite also changes
            // the behaviour type that AICommander_Quest.PopulateMission builds its mission tags
            // from.
            objective.BehaviourType = QuestArmyObjective.QuestBehaviourType.Roaming;
            objective.TargetCityGUID = GameEntityGUID.Zero;
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
            Commander.CheckObjectiveInProgress(false);
            Commander.PopulateMission();
            return false;
        }

        // Parameters are [city, siege turns]; the as cast gives null if the entity is not a City.
        parameters.Add(city as City);
        parameters.Add(objective.SiegeTurnsNumber);
        if (TryCreateArmyMission("LesserAttackCity", parameters))
        {
            return true;
        }

        // If no mission, no quest.
        return false;
    }
}
