/*
 * Sends the commander's forced army to defend a city by requesting a "ColossusDefensiveRoaming"
 * army mission over that city's region. Initialize caches the empire's interior department, the
 * data helper, the forced army GUID and the commander as a colossus commander.
 * TryComputeArmyMissionParameter then needs that army's data and a current colossus mission before
 * it picks the city. While running, an army GUID that is no longer valid counts as success, and
 * success frees the army.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.AI.Scheduler;
using UnityEngine;

public class AICommanderMission_ColossusDefensive : AICommanderMission {
    private IAIDataRepositoryAIHelper aiDataRepositoryHelper;
    private AICommander_Colossus colossusCommander;
    private DepartmentOfTheInterior departmentOfTheInterior;

    public AICommanderMission_ColossusDefensive() : base() {
    }

    public bool IsWarBased { get; set; }

    public override void Initialize(AICommander commander) {
        base.Initialize(commander);
        this.departmentOfTheInterior = this.Commander.Empire.GetAgency<DepartmentOfTheInterior>();
        this.aiDataRepositoryHelper = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
        this.AIDataArmyGUID = commander.ForceArmyGUID;
        // TryComputeArmyMissionParameter reads CurrentColossusMission through this field, so the
        // commander is expected to be an AICommander_Colossus.
        this.colossusCommander = commander as AICommander_Colossus;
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
        if (this.colossusCommander.CurrentColossusMission == null) {
            return false;
        }
        Diagnostics.Assert(!object.ReferenceEquals(aIDataArmy, null));
        Diagnostics.Assert(!object.ReferenceEquals(aIDataArmy.Army, null));
        City city = this.ChooseTheBetterCityToDefend();
        if (city == null) {
            return false;
        }
        // The parameter list is the defended city's region index followed by a false flag.
        List<object> objs = new List<object>();
        objs.Add(city.Region.Index);
        objs.Add(false);
        if (this.TryCreateArmyMission("ColossusDefensiveRoaming", objs)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Prefers the city the current colossus mission targets. Otherwise it returns the empire's
    /// city with the highest DefenseScore. Because best starts at 0 and the test is strict, cities
    /// scoring 0 or less are never picked, and ties keep the earlier city. For example, scores 0,
    /// 3, 3 pick the second city, and all zeros give null.
    /// </summary>
    private City ChooseTheBetterCityToDefend() {
        AIData_City cityData;
        if (this.aiDataRepository.TryGetAIData<AIData_City>(this.colossusCommander.CurrentColossusMission.TargetGuid, out cityData)) {
            return cityData.City;
        }

        float best = 0f;
        City result = null ;
        for (int i = 0; i < departmentOfTheInterior.Cities.Count; ++i) {
            cityData = aiDataRepositoryHelper.GetAIData<AIData_City>(departmentOfTheInterior.Cities[i].GUID);
            if (cityData != null) {
                if (best < cityData.DefenseScore) {
                    best = cityData.DefenseScore;
                    result = departmentOfTheInterior.Cities[i];
                }
            }
        }
        return result;
    }
}
