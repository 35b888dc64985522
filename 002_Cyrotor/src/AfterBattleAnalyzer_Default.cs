/*
 * Turns encounter statistics into boosts on the attack and defense equipment modifiers. DoAnalyze
 * runs the defense check first, then the attack check. Each check sums successes and attempts over
 * all stored turns through GetEncounterData and divides them to get a success rate. A rate outside
 * its band is turned into a boost that goes to SetModifierBoost. The base class then refreshes the
 * modifier values.
 */
using Cyrotor;

public class AfterBattleAnalyzer_Default : AfterBattleAnalyzer
{
    protected override void DoAnalyze(AfterBattleData afterBattleData)
    {
        AnalyseIncreaseDefenseBoost(afterBattleData);
        AnalyseIncreaseAttackBoost(afterBattleData);
    }

    private void AnalyseIncreaseAttackBoost(AfterBattleData afterBattleData)
    {
        float numberOfAttack = afterBattleData.GetEncounterData((StaticString)"NumberOfHit");
        float numberOfCriticalStrike = afterBattleData.GetEncounterData((StaticString)"AttackCritical");
        float numberOfNormalSuccess = afterBattleData.GetEncounterData((StaticString)"AttackNormal");

        // A zero attempt count becomes 1 so the division cannot be by zero; with no attempts the
        // rate is just the success total, normally 0.
        if (numberOfAttack == 0.0f)
            numberOfAttack = 1.0f;

        float rateOfSuccessAttack = (numberOfCriticalStrike + numberOfNormalSuccess) / numberOfAttack;
        float excellenctHitPercentage = 0.7f;
        float badResultPercentage = 0.4f;

        // Rates from 0.4 to 0.7 inclusive leave the attack boost untouched.
        if (rateOfSuccessAttack > excellenctHitPercentage)
        {
            // Maps the 0.7 to 1 range onto 0 to 1, for example a rate of 0.85 gives (0.85 - 0.7) /
            // 0.3 = 0.5.
            float boost = (rateOfSuccessAttack - excellenctHitPercentage) / (1 - excellenctHitPercentage);
            afterBattleData.SetModifierBoost((StaticString)"AIEquipmentAttack", boost);
        }
        else if (rateOfSuccessAttack < badResultPercentage)
        {
            // Like the high branch, this yields a positive boost, for example a rate of 0.2 gives
            // (0.4 - 0.2) / 0.4 = 0.5.
            float boost = (badResultPercentage - rateOfSuccessAttack) / badResultPercentage;
            afterBattleData.SetModifierBoost((StaticString)"AIEquipmentAttack", boost);
        }
    }

    private void AnalyseIncreaseDefenseBoost(AfterBattleData afterBattleData)
    {
        float numberOfDefense = afterBattleData.GetEncounterData((StaticString)"NumberOfParade");
        float numberOfCriticalSuccess = afterBattleData.GetEncounterData((StaticString)"DefenseCritical");
        float numberOfNormalSuccess = afterBattleData.GetEncounterData((StaticString)"DefenseNormal");

        if (numberOfDefense == 0.0f)
            numberOfDefense = 1.0f;

        float rateOfSuccessDefense = (numberOfCriticalSuccess + numberOfNormalSuccess) / numberOfDefense;
        float excellenctDefensePercentage = 0.6f;
        float badResultPercentage = 0.1f;
        // Defense rates from 0.1 to 0.6 inclusive leave the defense boost untouched.
        if (rateOfSuccessDefense > excellenctDefensePercentage)
        {
            float boost = (rateOfSuccessDefense - excellenctDefensePercentage) / (1 - excellenctDefensePercentage);
            afterBattleData.SetModifierBoost((StaticString)"AIEquipmentDefense", boost);
        }
        else if (rateOfSuccessDefense < badResultPercentage)
        {
            // Negated, so a poor defense rate lowers the boost, for example a rate of 0.05 gives
            // -((0.1 - 0.05) / 0.1) = -0.5.
            float boost = -((badResultPercentage - rateOfSuccessDefense) / badResultPercentage);
            afterBattleData.SetModifierBoost((StaticString)"AIEquipmentDefense", boost);
        }
    }
}
