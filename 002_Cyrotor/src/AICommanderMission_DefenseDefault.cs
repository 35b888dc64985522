/*
 * Drives an AI commander mission that keeps an army patrolling a region whose city the commander's
 * empire owns. SetParameters or ReadXml supply the region, plus an optional source region and a
 * fulfillment factor. SetExtraArmyRequestInformation forwards the source region to the army
 * request, and GetNeededArmyPower scales the region's max military power by the factor.
 * TryComputeArmyMissionParameter creates a "PatrolAt" army mission on the region index once an
 * army is assigned, and the mission is completed when the region has no city or the city belongs
 * to another empire.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;

public class AICommanderMission_DefenseDefault : AICommanderMissionWithRequestArmy, IXmlSerializable
{
    private IEndTurnService endTurnService;

        /// <summary>
        /// Region index copied into the army request; -1 after Initialize and for saves older than
        /// version 3.
        /// </summary>
        public int ForceSourceRegion { get; set; }

        public Region RegionTarget { get; set; }

        #region IXmlSerialisable
        public AICommanderMission_DefenseDefault()
            : base()
        {
            this.RegionTarget = null;
            this.SeasonToSwitchTo = Season.ReadOnlyWinter;
        }

        public override void ReadXml(XmlReader reader)
        {
            int version = reader.ReadVersionAttribute();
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

            // Saves older than version 3 lack these two attributes, so they fall back to -1 and a
            // factor of 1, which asks for the region's full max military power.
            this.ForceSourceRegion = -1;
            this.MinimumNeededArmyFulfillement = 1f;
            if (version >= 3)
            {
                this.ForceSourceRegion = reader.GetAttribute<int>("ForceSourceRegion");
                this.MinimumNeededArmyFulfillement = reader.GetAttribute<float>("MinimumNeededArmyFulfillement");
            }

            base.ReadXml(reader);
        }
        public override void WriteXml(XmlWriter writer)
        {
            // The two version-3 attributes are written only when the returned version is at least
            // 3, mirroring the check in ReadXml.
            int thisVersion = writer.WriteVersionAttribute(3);

            writer.WriteAttributeString<int>("RegionTargetIndex", this.RegionTarget != null ? this.RegionTarget.Index : -1);
            if (thisVersion >= 3)
            {
                writer.WriteAttributeString<int>("ForceSourceRegion", this.ForceSourceRegion);
                writer.WriteAttributeString<float>("MinimumNeededArmyFulfillement", this.MinimumNeededArmyFulfillement);
            }

            base.WriteXml(writer);
        }
        #endregion

        #region AICommanderMissionBase
        public override WorldPosition GetTargetPositionForTheArmy()
        {
            if ((this.RegionTarget != null))
            {
                if (this.RegionTarget.City != null)
                {
                    return this.RegionTarget.City.GetValidDistrictToTarget(null).WorldPosition;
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
                Diagnostics.LogError("Failed to retrieve the end turn service.");
            }
            this.ForceSourceRegion = -1;
        }

        public override void Release()
        {
            base.Release();
            this.RegionTarget = null;
            this.endTurnService = null;
        }

        public override void SetExtraArmyRequestInformation()
        {
            // Only applies once an army request exists; ForceSourceRegion is then copied into it.
            if (this.requestArmy != null)
            {
                this.requestArmy.ForceSourceRegion = this.ForceSourceRegion;
            }
        }

        public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
        {
            base.SetParameters(missionDefinition, parameters);
            this.RegionTarget = parameters[0] as Region;

            // The optional values are unboxed, so parameters[1] must be an int and parameters[2] a
            // float; with fewer than three parameters both keep their current values.
            if (parameters.Length >= 3)
            {
                this.ForceSourceRegion = (int)parameters[1];
                this.MinimumNeededArmyFulfillement = (float)parameters[2];
            }
        }

        protected override void GetNeededArmyPower(out float minMilitaryPower, out bool isMaxPower, out bool perUnitTest)
        {
            isMaxPower = false;
            perUnitTest = false;
            minMilitaryPower = this.intelligenceAIHelper.EvaluateMaxMilitaryPowerOfRegion(this.Commander.Empire, this.RegionTarget.Index);
            // For example, a region max of 200 with a factor of 0.5 asks for at least 100.
            minMilitaryPower = minMilitaryPower * this.MinimumNeededArmyFulfillement;
        }

        protected override int GetNeededAvailabilityTime()
        {
            return 5;
        }

        protected override bool IsMissionCompleted()
        {
            // Completed once there is no region or city to defend, or the city is no longer owned
            // by the commander's empire.
            return (this.RegionTarget == null || this.RegionTarget.City == null || this.RegionTarget.City.Empire != this.Commander.Empire);
        }

        protected override bool TryComputeArmyMissionParameter()
        {
            // A missing region fails the mission outright.
            if (this.RegionTarget == null)
            {
                this.Completion = AICommanderMissionCompletion.Fail;
                return false;
            }
            this.ArmyMissionParameters.Clear();

            // With no army assigned yet no patrol is created, but the mission is not failed.
            if (this.AIDataArmyGUID == GameEntityGUID.Zero)
            {
                return false;
            }

            List<object> parameters = new List<object>();
            parameters.Add(this.RegionTarget.Index);

            bool result = this.TryCreateArmyMission("PatrolAt", parameters);

            if (result)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
