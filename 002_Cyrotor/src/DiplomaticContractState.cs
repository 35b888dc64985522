/// <summary>
/// Lifecycle of a diplomatic contract from negotiation to outcome.
/// </summary>
public enum DiplomaticContractState
{
	Negotiation,
	Proposed,
	Signed,
	Refused,
	Ignored
}
