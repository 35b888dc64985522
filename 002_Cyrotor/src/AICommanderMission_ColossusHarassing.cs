/*
 * Sends the commander's forced army on a "ColossusHarass" mission into the region of the city
 * targeted by the current colossus mission. Promote registers the mission for ticking itself.
 * Running and Success behave as in the defensive mission: an invalid army GUID ends the mission as
 * a success, and success frees the army. When the target is not a known city, the mission is
 * marked failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.AI.Scheduler;
using UnityEngine;

public class AICommanderMission_ColossusHarassing : AICommanderMission {
    private AICommander_Colossus colossusCommander;

    public AICommanderMission_ColossusHarassing() : base() {
    }

    public Region Region { get; set; }

    public override void Initialize(AICommander commander) {
        base.Initialize(commander);
        this.colossusCommander = commander as AICommander_Colossus;
        this.AIDataArmyGUID = commander.ForceArmyGUID;
    }

    /// <summary>
    /// Registers itself with the tickable repository instead of calling base.Promote, then marks
    /// itself active and in the NeedTick state.
    /// </summary>
    public override void Promote() {
        ITickableRepositoryAIHelper iTickableRepositoryAIHelper = AIScheduler.Services.GetService<ITickableRepositoryAIHelper>();
        iTickableRepositoryAIHelper.Register(this);
        this.IsActive = true;
        this.State = TickableState.NeedTick;
    }

    public override void Release() {
        base.Release();
    }

    protected override void Running() {
        if (!this.aiDataRepository.IsGUIDValid(this.AIDataArmyGUID)) {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
            return ;
        }
        base.Running();
    }

    protected override void Success() {
        base.Success();
        this.SetArmyFree();
    }

    protected override bool TryComputeArmyMissionParameter() {
        this.ArmyMissionParameters.Clear();
        if (this.AIDataArmyGUID == GameEntityGUID.Zero) {
            return false;
        }
        AIData_Army aIDataArmy = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (aIDataArmy == null) {
            return false;
        }
        Diagnostics.Assert(!object.ReferenceEquals(aIDataArmy, null));
        Diagnostics.Assert(!object.ReferenceEquals(aIDataArmy.Army, null));

        if (this.colossusCommander.CurrentColossusMission == null) {
            return false;
        }

        List<object> objs = new List<object>();

        // A missing region sets Completion to Fail rather than only returning false, unlike the
        // earlier early exits.
        Region bestRegionToHarass = this.GetBestRegionToHarass();
        if (bestRegionToHarass == null) {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
            return false;
        }
        objs.Add(bestRegionToHarass.Index);

        if (base.TryCreateArmyMission("ColossusHarass", objs)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only a target GUID that resolves to city data yields a region; any other target gives null.
    /// </summary>
    private Region GetBestRegionToHarass() {
        AIData_City targetCityData;

        if (this.aiDataRepository.TryGetAIData<AIData_City>(this.colossusCommander.CurrentColossusMission.TargetGuid, out targetCityData)) {
            return targetCityData.City.Region;
        }
        return null;
    }
}
