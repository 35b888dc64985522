/*
 * Gives the commander's forced army a "MantaExploration" army mission with an empty parameter
 * list. It takes the army GUID from the commander's ForceArmyGUID and ends as Success once that
 * GUID is invalid. It has no zone parameter and no season setting. On success it releases the army
 * with SetArmyFree instead of restarting the mission.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;


public class AICommanderMission_MantaResource : AICommanderMission
{
    #region Generic methods and properties

    public AICommanderMission_MantaResource()
    {

    }

    public override void Initialize(AICommander commander)
    {
        base.Initialize(commander);

        // ALL : AI data
        this.AIDataArmyGUID = commander.ForceArmyGUID;

    }


    #endregion

    #region State management methods
    protected override void Running()
    {
        // Check AI GUIDs
        if (!this.aiDataRepository.IsGUIDValid(AIDataArmyGUID))
        {
            // A lost army counts as Success, which also runs the SetArmyFree step below.
            this.Completion = AICommanderMissionCompletion.Success;
            return;
        }

        base.Running();
    }

    protected override void Success()
    {
        base.Success();
        // Runs after the base success handling, so each completed mission hands the army back.
        SetArmyFree();
    }
    #endregion

    #region Custom methods and properties

    protected override bool TryComputeArmyMissionParameter()
    {
        this.ArmyMissionParameters.Clear();
        if (AIDataArmyGUID == GameEntityGUID.Zero)
        {
            return false;   //< Army was destroyed
        }

        var aiDataArmy = this.aiDataRepository.GetAIData<AIData_Army>(AIDataArmyGUID);
        if (aiDataArmy == null)
        {
            return false;
        }

        Diagnostics.Assert(aiDataArmy != null);
        Diagnostics.Assert(aiDataArmy.Army != null);

        // Left empty, so the army mission gets no zone or other parameter.
        List<object> missionParameters = new List<object>();

        if (this.TryCreateArmyMission("MantaExploration", missionParameters))
        {
            return true;
        }

        return false;
    }

    #endregion
}
