using Cyrotor.Unity.Framework;

/// <summary>
/// Army hero need. Only General and Commander get a score, and it rises with the commander mission
/// priority, army power and unit count.
/// </summary>
public class AssignationData_Army : AssignationData
{
    private AIData_Army armyData = null;
    private DepartmentOfDefense defense = null;

    public AssignationData_Army(AIData_Army armyData)
        : base(armyData.Army)
    {
        this.armyData = armyData;
        this.defense = this.armyData.Army.Empire.GetAgency<DepartmentOfDefense>();
    }

    /// <summary>
    /// Compute specialty need for the army
    /// </summary>
    public override void ComputeSpecialtyNeed()
    {
        base.ComputeSpecialtyNeed();

        this.GarrisonSpecialtyNeed[0] = 0;
        this.GarrisonSpecialtyNeed[1] = 0;
        this.GarrisonSpecialtyNeed[4] = 0;

        // Settlers, and naval armies without ship technology, get -1, which is below any computed
        // need. Their specialty slots stay at zero.
        if (this.armyData.Army.IsSettler)
        {
            this.GarrisonHeroNeed = -1;
            return;
        }
        else if (this.armyData.Army.IsNaval)
        {
            DepartmentOfScience science = this.armyData.Army.Empire.GetAgency<DepartmentOfScience>();
            // Naval armies with ship technology skip the land scoring below, so every specialty
            // need stays zero.
            if (!science.HaveResearchedShipTechnology())
            {
                // No ship technology, navy is useless
                this.GarrisonHeroNeed = -1;
                return;
            }
        }
        else
        {
            // order to be in thos army is the most important criterion, followed by the strength of the army
            float missionScore = 0;
            if (null != this.armyData.CommanderMission &&
                null != this.armyData.CommanderMission.Commander)
            {
                missionScore = this.armyData.CommanderMission.Commander.GetPriority(this.armyData.CommanderMission);

                // Forced commanders leave every need at zero.
                if (this.armyData.CommanderMission.Commander.Category == AICommanderMissionDefinition.AICommanderCategory.Forced)
                {
                    return;     // Keep highest need = 0, score 0 for city or army with defense dude 
                }

                // Only on the first army for each
                if (this.armyData.CommanderMission.Commander.Category == AICommanderMissionDefinition.AICommanderCategory.Regroup)
                {
                    // Under a regroup, only the army of the master mission gets a need. The other
                    // regrouped armies keep zero.
                    AICommander_RegroupArmies regroup = this.armyData.CommanderMission.Commander as AICommander_RegroupArmies;
                    if (null != regroup && regroup.MasterMission != this.armyData.CommanderMission)
                        return;
                }
            }

            // A zero score, from no commander or a zero priority, becomes 0.001 so the army still
            // ranks above an empty need.
            if (missionScore == 0)
            {
                // 0.01 = 'emergency score', no mission score should be set to 0 or under 0.01
                missionScore = 0.001f;
            }

            int maxCount = 0;
            float maxPower = 0;

            // Largest unit count and military power over all of the empire's armies, used below to
            // scale this army.
            for (int i = 0; i < this.defense.Armies.Count; i++)
            {
                int count = this.defense.Armies[i].StandardUnits.Count;
                if (count > maxCount)
                    maxCount = count;

                float power = this.defense.Armies[i].GetPropertyValue(SimulationProperties.MilitaryPower);
                if (power > maxPower)
                    maxPower = power;
            }

            // now get values for this army
            int armyUnitCount = this.armyData.Army.StandardUnits.Count;
            float armyPower = this.armyData.Army.GetPropertyValue(SimulationProperties.MilitaryPower);

            // Power 50 out of a maximum of 200 boosts by 0.125. Then 3 units out of a maximum of 6
            // boosts by 0.25.
            if (armyUnitCount > 0)// avoid division per 0 if army is empty ( just spawned of to create it )
            {
                // Take into account the power several time, mission score loss prio when more power in the army
                missionScore = AILayer.Boost(missionScore, (float)armyPower / maxPower * 0.5f);

                // Take into account the army count, mission score loss prio when more unit in the army
                missionScore = AILayer.Boost(missionScore, (float)armyUnitCount / maxCount * 0.5f);
            }
            this.GarrisonSpecialtyNeed[(int)AIHeroAssignationType.General] = missionScore;
            this.GarrisonSpecialtyNeed[(int)AIHeroAssignationType.Commander] = missionScore;
            // Explorer has score of 0
        }
    }

}
