/// <summary>
/// Marks a term definition as a technology exchange; it adds no members.
/// </summary>
public class DiplomaticTermTechnologyExchangeDefinition : DiplomaticTermDefinition
{
}
