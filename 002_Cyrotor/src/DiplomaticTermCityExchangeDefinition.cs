/// <summary>
/// Declares no members of its own, so it uses the base definition's settings unchanged.
/// </summary>
public class DiplomaticTermCityExchangeDefinition : DiplomaticTermDefinition
{
}
