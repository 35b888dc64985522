/*
 * Shared base for the quest missions of a lesser-empire quest commander. It holds the quest
 * objective and the army received through SetParameters. Initializing calls the subclass's
 * TryComputeArmyMissionParameter once the army is known, and on success keeps the mission ticking
 * in the Running completion state.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.AI.Decisions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game;


public abstract class AICommanderMissionQuest : AICommanderMission
{
    #region Fields
    /// <summary>
    /// Same object as the owning AICommander_Quest's Objective: it arrives through
    /// PopulateMission's parameters or through SetObjective in Load, so changes made here are seen
    /// by the commander.
    /// </summary>
    protected QuestArmyObjective objective;

    #endregion

    #region Methods
    public override void Initialize(AICommander commander)
    {
        base.Initialize(commander);
        this.State = TickableState.NeedTick;

        // Set to the Invalid objective rather than null until SetParameters or SetObjective
        // provides the real one.
        this.objective = QuestArmyObjective.Invalid;
    }

    public override void Release()
    {
        base.Release();
        this.objective = null;
    }
    public void SetObjective(QuestArmyObjective objective)
    {
        this.objective = objective;
    }

    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);

        // Expects exactly [objective, army], the order AICommander_Quest.PopulateMission passes
        // them; a wrong count is only logged and execution continues.
        if (parameters.Length != 2)
        {
            Diagnostics.LogError("[AICommanderMissionQuest] Wrong number of parameters {0}", parameters.Length);
        }

        // The as casts yield null when an element has another type.
        this.objective = parameters[0] as QuestArmyObjective;
        QuestSetArmy(parameters[1] as Army);
    }

    /// <summary>
    /// Three outcomes: valid army and parameters computed gives Running and NeedTick; valid army
    /// but no parameters gives State Optional with Completion untouched; invalid army gives Fail
    /// and Optional.
    /// </summary>
    protected override void Initializing()
    {
        GameEntityGUID armyGuid = this.AIDataArmyGUID;

        // If the army is valid start the mission
        if (armyGuid.IsValid)
        {
            if (TryComputeArmyMissionParameter())
            {
                this.Completion = AICommanderMissionCompletion.Running;
                this.State = TickableState.NeedTick;
                return;
            }
        }
        else
        {
            Diagnostics.Log("AICommanderMissionQuest : No Army chosen");
            this.Completion = AICommanderMissionCompletion.Fail;
        }

        // Else stop the mission 
        this.State = TickableState.Optional;
    }
    #endregion
}
