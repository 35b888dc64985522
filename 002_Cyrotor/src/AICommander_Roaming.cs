/*
 * Drives one minor-empire army each turn by choosing between roaming, besieging a city, attacking
 * a village, attacking an army and assaulting a city, under the rules of the deployment step its
 * layer assigns. RefreshMission runs the base refresh, then PopulateMission, EvaluateMission and
 * PromoteMission in that order. PopulateMission keeps or drops CurrentTargetGUID depending on
 * whether the target still resolves and, when the step requires it, still lies in the empire's
 * region. It then replaces the first mission to match the target, or falls back to a MinorRoaming
 * mission when no mission remains. RefreshObjective and PopulateMission share
 * turnsSinceSiegeStarted: the first starts the count at 0, and the second advances it and ends the
 * siege once CitySiegeDuration is reached. Of this class's own state, only CurrentTargetGUID
 * passes through ReadXml and WriteXml.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommander_Roaming : AICommander, IXmlSerializable
{
    /// <summary>
    /// Starts with no target and with the siege counter at -1, the value meaning no siege is being
    /// timed.
    /// </summary>
    public AICommander_Roaming()
        : base(AICommanderMissionDefinition.AICommanderCategory.Roaming)
    {
        this.CurrentTargetGUID = GameEntityGUID.Zero;
        this.turnsSinceSiegeStarted = -1;
    }

    /// <summary>
    /// Deployment step whose rules PopulateMission reads; while it is null, PopulateMission returns
    /// without creating or changing any mission.
    /// </summary>
    public AIMinorEmpireDeploymentStep CurrentStep { get; set; }

    public GameEntityGUID CurrentTargetGUID { get; set; }

    public override void ReadXml(XmlReader reader)
    {
        // The attribute is read before base.ReadXml, the same order WriteXml writes it in; the
        // GUID travels as its UInt64 value.
        this.CurrentTargetGUID = (GameEntityGUID)reader.GetAttribute<UInt64>("CurrentTargetGUID");
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<UInt64>("CurrentTargetGUID", (UInt64)this.CurrentTargetGUID);
        base.WriteXml(writer);
    }

    public override float GetPriority(AICommanderMission mission)
    {
        // Every mission of this commander gets the same priority, so no mission is ranked above
        // another here.
        return 1f;
    }

    public override bool IsMissionFinished(bool forceStep)
    {
        // Finished only when there is at least one mission and the first has no army (a zero
        // GUID); with no missions this reports unfinished, and forceStep is not consulted.
        return this.Missions.Count != 0 && (this.Missions[0].AIDataArmyGUID == GameEntityGUID.Zero);
    }

    public override float GetPillageModifier(AICommanderMission mission)
    {
        // random, between 0.5 and 1.2
        if (mission != null && mission.AIDataArmyGUID.IsValid)
        {
            // Seeding with the army GUID makes the draw repeatable: the same army always gets the
            // same value in the 0.5 to 1.2 range, while different armies usually differ.
            UnityEngine.Random.seed = (int)(UInt64)mission.AIDataArmyGUID;
            return UnityEngine.Random.Range(0.5f, 1.2f);
        }
        // Missions without a valid army fall back to the base modifier.
        return base.GetPillageModifier(mission);
    }

    public override void PopulateMission()
    {
        // The empire's Region serves both as the roaming area and as the reference for the
        // stay-in-region checks below.
        MinorEmpire minorEmpire = this.Empire as MinorEmpire;

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        IGameEntityRepositoryService gameEntityRepository = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        Diagnostics.Assert(gameEntityRepository != null);
        IPersonalityAIHelper personalityAIHelper = AIScheduler.Services.GetService<IPersonalityAIHelper>();
        Diagnostics.Assert(personalityAIHelper != null);
        IWorldPositionningService worldPositionnningService = gameService.Game.Services.GetService<IWorldPositionningService>();

        // The services are fetched before this check; with no step, existing missions are left
        // untouched.
        if (CurrentStep == null)
        {
            return;
        }

        // Each rule comes from the personality helper for this empire, with the current step's
        // value as the default.
        bool citySiegeAllowed = personalityAIHelper.GetValue<bool>(minorEmpire, "DeploymentStepDefinition/CitySiegeAllowed", this.CurrentStep.CitySiegeAllowed);
        bool villageAttackAllowed = personalityAIHelper.GetValue<bool>(this.Empire, "DeploymentStepDefinition/VillageAttackAllowed", this.CurrentStep.VillageAttackAllowed);
        int citySiegeDuration = personalityAIHelper.GetValue<int>(this.Empire, "DeploymentStepDefinition/CitySiegeDuration", this.CurrentStep.CitySiegeDuration);
        bool cityAttackAllowed = personalityAIHelper.GetValue<bool>(this.Empire, "DeploymentStepDefinition/CityAttackAllowed", this.CurrentStep.CityAttackAllowed);

        // See if current target is still valid (in region)
        IGameEntity gameEntity;
        // Set when the target breaks the stay-in-region rule, or is an unconverted village, so
        // that the target is cleared instead of attacked.
        bool passEnd = false;

        // A target GUID the repository can't resolve is reset to Zero in the final else branch.
        if (gameEntityRepository.TryGetValue(this.CurrentTargetGUID, out gameEntity))
        {
            if (this.CurrentStep.ArmyStayInRegion)
            {
                if (gameEntity is City)
                {
                    City city = gameEntity as City;
                    if (city.Region.Index != minorEmpire.Region.Index)
                    {
                        passEnd = true;
                    }
                }
                else if (gameEntity is Village)
                {
                    Village village = gameEntity as Village;
                    // Under the stay-in-region rule, only converted villages remain valid targets.
                    if (village.HasBeenConverted == false)
                    {
                        passEnd = true;
                    }
                    else if (village.Region.Index != minorEmpire.Region.Index)
                    {
                        passEnd = true;
                    }
                }
                else
                {
                    // Any entity other than a city or a village is handled as an Army, and its
                    // region is found from its world position instead of a Region property.
                    Army army = gameEntity as Army;
                    int currentRegionIndex = worldPositionnningService.GetRegionIndex(army.WorldPosition);
                    if (currentRegionIndex != minorEmpire.Region.Index)
                    {
                        passEnd = true;
                    }
                }
            }
            if (!passEnd)
            {
                StaticString missionCategory = StaticString.Empty;
                // A new attack category is chosen only while idle or roaming, so an ongoing siege
                // or attack is not replaced here; without permission for that entity type, the
                // category stays empty.
                if (this.Missions.Count == 0 || this.Missions[0].MissionDefinition.Category.Contains("MinorRoaming"))
                {
                    if (gameEntity is City)
                    {
                        if (citySiegeAllowed)
                        {
                            missionCategory = "MinorSiegeCity";
                        }
                    }
                    else if (gameEntity is Village)
                    {
                        if (villageAttackAllowed)
                        {
                            missionCategory = "MinorAttackVillage";
                        }
                    }
                    else if (gameEntity is Army)
                    {
                        missionCategory = "MinorAttackArmy";
                    }
                }
                // Example: with CitySiegeDuration 3 and the counter started at 0 by
                // RefreshObjective, three passes take it to 1, 2 and 3; at 3 it resets to -1, and
                // the army either assaults the city or gives it up.
                if (gameEntity is City && this.Missions.Count != 0)
                {
                    if (this.Missions[0].MissionDefinition.Category.Contains("MinorSiegeCity") || this.Missions[0].MissionDefinition.Category.Contains("MinorAttackCity"))
                    {
                        // At -1, RefreshObjective has not started the count yet, so no turns are
                        // counted.
                        if (this.turnsSinceSiegeStarted != -1)
                        {
                            this.turnsSinceSiegeStarted++;
                            if (this.turnsSinceSiegeStarted >= citySiegeDuration)
                            {
                                this.turnsSinceSiegeStarted = -1;
                                if (cityAttackAllowed)
                                {
                                    missionCategory = "MinorAttackCity";
                                }
                                else
                                {
                                    // Without permission to assault, all missions are cancelled
                                    // and the target is cleared. The empty category then skips the
                                    // replacement below, and the Missions.Count check leads to a
                                    // fresh MinorRoaming mission.
                                    while (this.Missions.Count > 0)
                                    {
                                        this.CancelMission(this.Missions[0]);
                                    }
                                    this.CurrentTargetGUID = GameEntityGUID.Zero;
                                    missionCategory = string.Empty;
                                }
                            }
                        }
                    }
                }

                // Existing missions are cancelled before the new one is created from the category,
                // with the target entity and the stay-in-region flag as its arguments.
                if (!StaticString.IsNullOrEmpty(missionCategory))
                {
                    while (this.Missions.Count > 0)
                    {
                        this.CancelMission(this.Missions[0]);
                    }
                    this.PopulationFirstMissionFromCategory(missionCategory, new object[] { gameEntity, this.CurrentStep.ArmyStayInRegion });
                }
            }
            else
            {
                this.CurrentTargetGUID = GameEntityGUID.Zero;
            }
        }
        else
        {
            this.CurrentTargetGUID = GameEntityGUID.Zero;
        }

        // With no target-driven mission in place, the army roams the empire's own region.
        if (this.Missions.Count > 0)  // We're doing something
        {
            return;
        }

        this.PopulationFirstMissionFromCategory("MinorRoaming", new object[] { minorEmpire.Region, this.CurrentStep.ArmyStayInRegion });
    }

    public override void RefreshMission()
    {
        // Missions must be populated before they can be evaluated and promoted.
        base.RefreshMission();
        this.PopulateMission();
        this.EvaluateMission();
        this.PromoteMission();
    }

    public override void RefreshObjective()
    {
        base.RefreshObjective();

        // Indicate turn when siege begins
        if (this.Missions.Count == 0 || this.Missions[0].MissionDefinition.Category.Contains("MinorSiegeCity"))
        {
            if (this.turnsSinceSiegeStarted == -1)
            {
                this.turnsSinceSiegeStarted = 0;
            }
        }

        // Check that target is still valid
        if (this.Missions.Count == 0)
        {
            return;
        }

        // Only army-attack missions are rechecked; when CheckTarget fails, the target is cleared
        // and the mission cancelled, so the commander stops pursuing that army.
        AICommanderMission_MinorAttackArmy missionMinorAttackArmy = this.Missions[0] as AICommanderMission_MinorAttackArmy;
        if (missionMinorAttackArmy != null && !missionMinorAttackArmy.CheckTarget())
        {
            this.CurrentTargetGUID = GameEntityGUID.Zero;
            this.CancelMission(missionMinorAttackArmy);
            return;
        }
    }

    /// <summary>
    /// -1 when no siege is being timed, otherwise the number of PopulateMission passes counted
    /// since the siege began.
    /// </summary>
    private int turnsSinceSiegeStarted;
}
