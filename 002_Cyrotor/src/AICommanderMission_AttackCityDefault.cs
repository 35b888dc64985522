/*
 * Drives an AI commander mission that requests as much army power as possible and sends it to take
 * a target City. The city comes from SetParameters or, on load, from the GUID saved by WriteXml.
 * TryComputeArmyMissionParameter turns it into an "AttackCity" army mission unless another empire
 * is already besieging it. The mission counts as completed once the city is gone, belongs to the
 * commander's empire, or no longer has AI city data, and Success then frees the army.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Collections.Generic;

public class AICommanderMission_AttackCityDefault : AICommanderMissionWithRequestArmy, IXmlSerializable
{

    public City TargetCity { get; set; }

        #region IXmlSerialisable
        public AICommanderMission_AttackCityDefault()
            : base()
        {
            this.TargetCity = null;
            this.SeasonToSwitchTo = Season.ReadOnlyWinter;
        }

        public override void ReadXml(XmlReader reader)
        {
            // WriteXml stores GameEntityGUID.Zero when no city is set; only a GUID reporting
            // IsValid is looked up, and the entity found must be a City.
            GameEntityGUID targetGUID = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");
            if (targetGUID.IsValid)
            {
                var gameService = Services.GetService<IGameService>();
                Diagnostics.Assert(gameService != null);
                var gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
                Diagnostics.Assert(gameEntityRepositoryService != null);
                IGameEntity targetEntity = null;
                gameEntityRepositoryService.TryGetValue(targetGUID, out targetEntity);
                this.TargetCity = targetEntity as City;
                Diagnostics.Assert(this.TargetCity != null);
            }

            // Target must be set before calling base.ReadXml(reader);
            base.ReadXml(reader);
        }
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString<ulong>("TargetGUID", (ulong)(this.TargetCity != null ? this.TargetCity.GUID : GameEntityGUID.Zero));
            base.WriteXml(writer);
        }
        #endregion



        #region AICommanderMissionBase
        public override WorldPosition GetTargetPositionForTheArmy()
        {
            if ((this.TargetCity != null))
            {
                // Aims at the district that GetValidDistrictToTarget returns for a null argument.
                return this.TargetCity.GetValidDistrictToTarget(null).WorldPosition;
            }
            return WorldPosition.Invalid;
        }

        public override void Release()
        {
            base.Release();
            this.TargetCity = null;
        }

        public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
        {
            base.SetParameters(missionDefinition, parameters);
            // The first parameter must be the target City; anything else leaves TargetCity null.
            this.TargetCity = parameters[0] as City;
        }

        protected override void GetNeededArmyPower(out float minMilitaryPower, out bool isMaxPower, out bool perUnitTest)
        {
            isMaxPower = true;
            perUnitTest = false;
            // Want as many armies as possible
            minMilitaryPower = float.MaxValue;
        }

        protected override int GetNeededAvailabilityTime()
        {
            return 5;
        }

        protected override bool IsMissionCompleted()
        {
            if (this.TargetCity == null || this.TargetCity.Empire == this.Commander.Empire)
            {
                return true;
            }

            // Losing the AIData_City entry for the target also ends the mission.
            AIData_City cityData = this.aiDataRepository.GetAIData<AIData_City>(this.TargetCity.GUID);
            return cityData == null;
        }

        protected override void Pending()
        {
            // Skips the base pending step: the mission goes straight to Running and stops ticking.
            this.Completion = AICommanderMissionCompletion.Running;
            this.State = TickableState.NoTick;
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
            if (armyData == null || armyData.Army == null)
            {
                // Returns false but leaves Completion unchanged.
                return false;
            }

            City target = this.TargetCity;

            // A siege held by another empire blocks the attack; a siege by the commander's own
            // empire does not.
            if (target.BesiegingEmpire != null && target.BesiegingEmpire != this.Commander.Empire)
            {
                return false;
            }

            List<object> parameters = new List<object>();
            parameters.Add(target);
            
            bool result = this.TryCreateArmyMission("AttackCity", parameters);

            if (result)
            {
                return true;
            }
            return false;            
        }
        #endregion
    }
