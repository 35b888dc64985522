/// <summary>
/// Map exchange definition; declares no members beyond the base definition.
/// </summary>
public class DiplomaticTermMapExchangeDefinition : DiplomaticTermDefinition
{
}
