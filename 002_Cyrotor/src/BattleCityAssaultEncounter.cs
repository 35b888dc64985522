/*
 * Battle encounter for a city assault that records the city and militia identifiers and a
 * ripe-for-the-taking flag. The Terminate state copies that flag into the end order. The
 * constructor forces the defender position and starts with the flag cleared.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;

public class BattleCityAssaultEncounter : BattleEncounter
{
    public BattleCityAssaultEncounter(GameEntityGUID encounterGuid) : base(encounterGuid)
    {
        forceDefenderPosition = true;
        IsCityRipeForTheTaking = false;
    }

    public GameEntityGUID CityGuid { get; set; }

    public GameEntityGUID MilitiaGuid { get; set; }

    public bool IsCityRipeForTheTaking { get; set; }

    /// <summary>
    /// The base check comes first. After that, and only while the battle is unfinished, the city
    /// named by the creating order also counts as a garrison in this encounter.
    /// </summary>
    public override bool IsGarrisonInEncounter(GameEntityGUID guid)
    {
        if (base.IsGarrisonInEncounter(guid))
        {
            return true;
        }

        if (this.IsBattleFinished)
        {
            return false;
        }

        OrderCreateCityAssaultEncounter orderCreateCityAssaultEncounter = this.OrderCreateEncounter as OrderCreateCityAssaultEncounter;
        if (orderCreateCityAssaultEncounter != null && orderCreateCityAssaultEncounter.CityGUID == guid)
        {
            return true;
        }

        return false;
    }
}
