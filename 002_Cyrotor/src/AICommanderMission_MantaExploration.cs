/*
 * Drives the commander's forced army to explore the manta zone. Initialize takes the army GUID
 * from the commander's ForceArmyGUID, and Load then reads the zone from the owning
 * AICommander_Manta. TryComputeArmyMissionParameter passes that zone as the only parameter of a
 * "MantaExploration" army mission. Running reports Success once the army GUID stops being valid.
 * Success sends a live army back to Initializing, so exploring repeats until the army is gone.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;


public class AICommanderMission_MantaExploration : AICommanderMission
{
    #region Fields
    /// <summary>
    /// Set only in Load from the owning commander's MantaZone, so Load must run before
    /// TryComputeArmyMissionParameter uses it.
    /// </summary>
    private MantaZone mantaZone;
    #endregion

    #region Generic methods and properties

    public AICommanderMission_MantaExploration()
    {

    }

    public override void Initialize(AICommander commander)
    {
        base.Initialize(commander);

        // ALL : AI data
        this.AIDataArmyGUID = commander.ForceArmyGUID;

        this.SeasonToSwitchTo = Season.ReadOnlyWinter;

    }

    public override void Load()
    {
        // The commander is cast to AICommander_Manta, and the zone is copied once here, so a later
        // zone change reaches this mission only through a new mission.
        base.Load();

        // ALL : Diffuse the Manta Zone
        mantaZone = (this.Commander as AICommander_Manta).MantaZone;
    }
    #endregion

    #region State management methods
    protected override void Running()
    {
        // Check AI GUIDs
        if (!this.aiDataRepository.IsGUIDValid(AIDataArmyGUID))
        {
            // A lost army ends the mission as Success, so the Success override runs and, seeing
            // the invalid GUID, leaves that completion in place.
            this.Completion = AICommanderMissionCompletion.Success;
            return;
        }

        base.Running();
    }

    protected override void Success()
    {
        base.Success();
        if (this.aiDataRepository.IsGUIDValid(AIDataArmyGUID))
        {
            // A live army re-enters Initializing, so a finished exploration restarts instead of
            // ending the mission.
            this.Completion = AICommanderMissionCompletion.Initializing;
        }
    }
    #endregion

    #region Custom methods and properties

    protected override bool TryComputeArmyMissionParameter()
    {
        this.ArmyMissionParameters.Clear();
        // A zero GUID means no army is assigned, so no army mission is created.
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

        List<object> missionParameters = new List<object>();
        //fill parameters
        //Parameter 1  start
        missionParameters.Add(mantaZone);

        // The result of TryCreateArmyMission is returned unchanged.
        if (this.TryCreateArmyMission("MantaExploration", missionParameters))
        {
            return true;
        }

        return false;
    }

    #endregion
}
