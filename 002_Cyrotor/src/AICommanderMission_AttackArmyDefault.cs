/*
 * Drives an AI commander mission that sends one army against the armies of the minor empire owning
 * a target region, until that minor empire has no armies left. SetParameters or ReadXml supply the
 * Region, and Load fails the mission when the region has no minor empire.
 * TryComputeArmyMissionParameter picks the minor's first army as SelectedArmy and creates an
 * "AttackArmy" army mission against it. Running, ArmyLost and GetCompletionWhenSuccess each
 * re-check IsMissionCompleted, which counts the minor's remaining armies, and Running and ArmyLost
 * set Success once none remain; Success then frees the army.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;

public class AICommanderMission_AttackArmyDefault : AICommanderMissionWithRequestArmy, IXmlSerializable
{
        /// <summary>
        /// Fetched in Initialize and cleared in Release; a missing service is only logged.
        /// </summary>
        private IEndTurnService endTurnService;

        #region IXmlSerialisable
        public AICommanderMission_AttackArmyDefault()
            : base()
        {
            this.RegionTarget = null;
            this.SeasonToSwitchTo = Season.ReadOnlyWinter;
        }
        public override void ReadXml(XmlReader reader)
        {
            // An index of -1 stands for no target, matching what WriteXml writes when RegionTarget
            // is null; the region is looked up in the current game's world, so the world must
            // already exist when this runs.
            int regionIndex = reader.GetAttribute<int>("RegionTargetIndex");

            this.RegionTarget = null;
            if (regionIndex > -1)
            {
                var gameService = Services.GetService<IGameService>();
                Diagnostics.Assert(gameService != null);
                Game game = gameService.Game as Game;
                var world = game.World;
                this.RegionTarget = world.Regions[regionIndex];
                Diagnostics.Assert(this.RegionTarget != null);
            }

            base.ReadXml(reader);
        }
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString<int>("RegionTargetIndex", this.RegionTarget != null ? this.RegionTarget.Index : -1);
            base.WriteXml(writer);
        }
        #endregion

        public Region RegionTarget { get; set; }

        public Army SelectedArmy { get; set; }

        #region AICommanderMissionBase

        /// <summary>
        /// Aims at the first Exploitation district of the region's city, or at the region's
        /// barycenter when the region has no city. If the city has no Exploitation district the
        /// assert fires and the method falls through to WorldPosition.Invalid, as it does with no
        /// region.
        /// </summary>
        public override WorldPosition GetTargetPositionForTheArmy()
        {
            if ((this.RegionTarget != null))
            {
                if (this.RegionTarget.City != null)
                {
                    foreach(District district in RegionTarget.City.Districts)
                    {
                        if (district.Type == DistrictType.Exploitation)
                        {
                            return district.WorldPosition;
                        }
                    }

                    Diagnostics.Assert(false);
                }
                else
                {
                    return this.RegionTarget.Barycenter;
                }
            }

            return WorldPosition.Invalid;
        }

        public override void Initialize(AICommander commander)
        {
            base.Initialize(commander);
            this.endTurnService = Services.GetService<IEndTurnService>();
            if (this.endTurnService == null)
            {
                Diagnostics.Log("Failed to retrieve the end turn service.");
            }
        }

        public override void Load()
        {
            base.Load();
            // IsMissionCompleted and TryComputeArmyMissionParameter dereference
            // RegionTarget.MinorEmpire, so a mission loaded without a target region or its minor
            // empire is failed here.
            if (this.RegionTarget == null || this.RegionTarget.MinorEmpire == null)
            {
                this.Completion = AICommanderMissionCompletion.Fail;
                return;
            }
        }

        public override void Release()
        {
            base.Release();
            this.RegionTarget = null;
            this.endTurnService = null;
        }

        public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
        {
            base.SetParameters(missionDefinition, parameters);
            // The first parameter must be the target Region; any other type leaves RegionTarget
            // null. SelectedArmy is cleared because it is chosen later, in
            // TryComputeArmyMissionParameter.
            this.RegionTarget = parameters[0] as Region;
            this.SelectedArmy = null;
        }

        protected override void ArmyLost()
        {
            base.ArmyLost();
            // Losing our army still counts as Success when the minor empire has no armies left.
            if (this.IsMissionCompleted())
            {
                this.Completion = AICommanderMissionCompletion.Success;
                return;
            }
        }

        protected override AICommanderMissionCompletion GetCompletionFor(AIArmyMission.AIArmyMissionErrorCode errorCode, out TickableState tickableState)
        {
            // A locked target counts as success only if some encounter holds both our army and
            // SelectedArmy as contenders; otherwise the mission keeps running in its current
            // tickable state.
            if (errorCode == AIArmyMission.AIArmyMissionErrorCode.TargetLocked)
            {
                tickableState = this.State;
                var gameService = Services.GetService<IGameService>();
                IEncounterRepositoryService encounterRepositoryService = gameService.Game.Services.GetService<IEncounterRepositoryService>();
                bool foundEncounterWithSelectedArmy = false;
                foreach (Encounter encounter in encounterRepositoryService)
                {
                    if ((encounter.Contenders.Find(match => match.Garrison.GUID == this.AIDataArmyGUID) != null) && (encounter.Contenders.Find(match => match.Garrison.GUID == this.SelectedArmy.GUID) != null))
                    {
                        foundEncounterWithSelectedArmy = true;
                        break;
                    }
                }
                if (foundEncounterWithSelectedArmy)
                {
                    return AICommanderMissionCompletion.Success;
                }
                else
                {
                    return AICommanderMissionCompletion.Running;
                }
            }
            return base.GetCompletionFor(errorCode, out tickableState);
        }

        protected override AICommanderMissionCompletion GetCompletionWhenSuccess(AIData_Army armyData, out TickableState tickableState)
        {
            // While any minor army remains, a finished army mission sends this mission back to
            // Initializing rather than Success.
            tickableState = TickableState.Optional;
            if (this.IsMissionCompleted())
            {
                return AICommanderMissionCompletion.Success;
            }
            return AICommanderMissionCompletion.Initializing;
        }

        protected override void GetNeededArmyPower(out float minMilitaryPower, out bool isMaxPower, out bool perUnitTest)
        {
            isMaxPower = false;
            perUnitTest = false;
            // The army must be at least as strong as the strongest minor-faction army the helper
            // finds in the target region; this is a floor, not a maximum, and is not checked per
            // unit.
            minMilitaryPower = this.intelligenceAIHelper.EvaluateMinorFactionMaxArmyPowerInArea(this.Commander.Empire, this.RegionTarget);
        }

        protected override int GetNeededAvailabilityTime()
        {
            return 5;
        }

        protected override bool IsMissionCompleted()
        {
            DepartmentOfDefense defenseMinor = this.RegionTarget.MinorEmpire.GetAgency<DepartmentOfDefense>();
            // A minor empire without a DepartmentOfDefense counts as having no armies.
            return defenseMinor == null || defenseMinor.Armies.Count == 0;
        }

        protected override void Running()
        {
            // Checked before base.Running so no further work is done once the minor has no armies.
            if (this.IsMissionCompleted())
            {
                this.Completion = AICommanderMissionCompletion.Success;
                return;
            }
            base.Running();
        }

        protected override void Success()
        {
            base.Success();
            this.SetArmyFree();
        }

        protected override bool TryComputeArmyMissionParameter()
        {
            this.ArmyMissionParameters.Clear();
            AIData_Army armyData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
            // Missing army data or a lost army fails the whole mission.
            if (armyData == null || armyData.Army == null)
            {
                this.Completion = AICommanderMissionCompletion.Fail;
                return false;
            }
            // With no minor army left there is nothing to attack, so the mission ends here with
            // Fail.
            if (this.IsMissionCompleted())
            {
                this.Completion = AICommanderMissionCompletion.Fail;
                return false;
            }

            // Armies is non-empty here because IsMissionCompleted just returned false, so taking
            // its first entry as SelectedArmy stays in range.
            DepartmentOfDefense defenseOfMinor = this.RegionTarget.MinorEmpire.GetAgency<DepartmentOfDefense>();

            // Select an army to attack
            this.SelectedArmy = defenseOfMinor.Armies[0];

            // The "AttackArmy" army mission receives SelectedArmy and then -1, in that order.
            List<object> parameters = new List<object>();
            parameters.Add(this.SelectedArmy);
            parameters.Add(-1);

            bool result = this.TryCreateArmyMission("AttackArmy", parameters);

            if (result)
            {
                return true;
            }
            return false;            
        }
        #endregion
    }
