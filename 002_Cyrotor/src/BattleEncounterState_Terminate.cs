/*
 * Terminate state, which closes the encounter when a player controller exists. It posts the
 * external-armies lock order with false. It then adds each contender's dead parasites to an enemy
 * contender that has the parasite ability, as undead units to create, and posts those creations
 * before the end order. For a city assault it also decides whether the city returns and posts the
 * city encounter end order for the first contender.
 */
using System;
using Cyrotor;
using Cyrotor.Fantasy;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class BattleEncounterState_Terminate : BattleEncounterState
{
    public BattleEncounterState_Terminate(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        // An optional first parameter of type bool gives the initiative to the defender. If it is
        // absent or of another type, the initiative stays false.
        bool initiativeToDefender = false;
        if (parameters.Length >= 1 && parameters[0] is bool)
        {
            initiativeToDefender = (bool)parameters[0];
        }

        PlayerController playerController = this.BattleEncounter.PlayerController;
        if (playerController != null)
        {
            OrderLockEncounterExternalArmies orderLockExtArmies = new OrderLockEncounterExternalArmies(this.BattleEncounter.EncounterGUID, this.BattleEncounter.ExternalArmies, false);
            this.BattleEncounter.PlayerController.PostOrder(orderLockExtArmies);
            for (int battleContenderIndex = 0; battleContenderIndex < this.BattleEncounter.BattleContenders.Count; battleContenderIndex++)
            {
                BattleContender battleContender = this.BattleEncounter.BattleContenders[battleContenderIndex];
                // Example: a contender with 3 dead parasites adds 3 to the undead count of the
                // enemy contender with the ability, and several contributors add up. This loop
                // finishes before the next one, so every total is complete before orders are
                // posted.
                if (battleContender.DeadParasitesCount > 0)
                {
                    BattleContender enemyContenderWithAbility = this.BattleEncounter.GetEnemyContenderWithAbilityFromContender(battleContender, UnitAbility.ReadonlyParasite);
                    if (enemyContenderWithAbility != null)
                    {
                        enemyContenderWithAbility.UndeadUnitsToCreateCount += battleContender.DeadParasitesCount;
                    }
                }
            }
            for (int battleContenderIndex = 0; battleContenderIndex < this.BattleEncounter.BattleContenders.Count; battleContenderIndex++)
            {
                BattleContender battleContender = this.BattleEncounter.BattleContenders[battleContenderIndex];
                // Contenders without a garrison are skipped.
                if (battleContender.Garrison != null && battleContender.UndeadUnitsToCreateCount > 0)
                {

                    OrderCreateUndeadUnits orderCreateUndeadUnits = new OrderCreateUndeadUnits(battleContender.Garrison.Empire.Index, battleContender.UndeadUnitsToCreateCount, battleContender.Garrison.GUID, this.BattleEncounter.EncounterGUID);
                    this.BattleEncounter.PlayerController.PostOrder(orderCreateUndeadUnits);
                }
            }
            OrderEndEncounter order = new OrderEndEncounter(this.BattleEncounter.EncounterGUID, initiativeToDefender);
            // For a city assault, the end order skips the action point subtraction when the city
            // is ripe for the taking.
            if (this.BattleEncounter is BattleCityAssaultEncounter)
                order.DoNotSubtractActionPoints = (this.BattleEncounter as BattleCityAssaultEncounter).IsCityRipeForTheTaking;

            this.BattleEncounter.PlayerController.PostOrder(order);
            if (this.BattleEncounter is BattleCityAssaultEncounter && this.BattleEncounter.BattleContenders.Count >= 1)
            {
                BattleCityAssaultEncounter encounter = (this.BattleEncounter as BattleCityAssaultEncounter);
                IGameService gameService = Services.GetService<IGameService>();
                Diagnostics.Assert(gameService != null);
                IGameEntityRepositoryService repository = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
                Diagnostics.Assert(repository != null);
                IGameEntity entity = null;
                City city = null;
                if (repository.TryGetValue(encounter.CityGuid, out entity))
                {
                    if (entity is City)
                        city = entity as City;
                }

                // A living participant from the city's empire marks the city as returning, and any
                // other living participant marks a capturer. A non-participant whose garrison is
                // the city itself also marks it as returning.
                bool isCityReturning = false;
                bool isCapturerPresent = false;
                for (int battleContenderIndex = 0; battleContenderIndex < this.BattleEncounter.BattleContenders.Count; battleContenderIndex++)
                {
                    BattleContender battleContender = this.BattleEncounter.BattleContenders[battleContenderIndex];

                    if (battleContender.IsTakingPartInBattle && !battleContender.IsDead)
                    {
                        if (battleContender.Garrison.Empire == city.Empire)
                            isCityReturning = true;
                        else
                            isCapturerPresent = true;
                    }
                    else if (battleContender.IsTakingPartInBattle == false && battleContender.Garrison.GUID == city.GUID)
                    {
                        isCityReturning = true;
                    }
                }

                // If no capturer is present, the city is considered as returning.
                isCityReturning = isCityReturning || !isCapturerPresent;

                // Uses the empire and garrison of contender 0, which the enclosing check requires
                // to exist.
                OrderCityEncounterEnd orderCityEncounterEnd = new OrderCityEncounterEnd(this.BattleEncounter.BattleContenders[0].Garrison.Empire.Index, this.BattleEncounter.BattleContenders[0].Garrison.GUID, encounter.CityGuid, isCityReturning);
                this.BattleEncounter.PlayerController.PostOrder(orderCityEncounterEnd);
            }
        }
    }
}
