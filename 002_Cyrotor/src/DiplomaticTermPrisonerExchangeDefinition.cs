/// <summary>
/// Prisoner exchange definition; declares no members beyond the base definition.
/// </summary>
public class DiplomaticTermPrisonerExchangeDefinition : DiplomaticTermDefinition
{
}
