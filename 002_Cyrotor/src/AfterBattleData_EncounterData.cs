/// <summary>
/// Plain set of integer counters for an encounter's attacks, critical strikes, damage, fumbles,
/// rounds and strike-backs.
/// </summary>
public class AfterBattleData_EncounterData
{
    public int NumberOfAttack { get; set; }

    public int NumberOfCriticalStrike { get; set; }

    public int NumberOfDamageGiven { get; set; }

    public int NumberOfDamageTaken { get; set; }

    public int NumberOfFumble { get; set; }

    public int NumberOfRound { get; set; }

    public int NumberOfStrikeBack { get; set; }
}
