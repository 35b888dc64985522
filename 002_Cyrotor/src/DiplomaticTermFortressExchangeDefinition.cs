/// <summary>
/// Fortress exchange definition; declares no members beyond the base definition.
/// </summary>
public class DiplomaticTermFortressExchangeDefinition : DiplomaticTermDefinition
{
}
