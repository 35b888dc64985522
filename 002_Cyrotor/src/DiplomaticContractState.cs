/// <summary>
/// Lifecycle of a diplomatic contract from negotiation to outcome. A contract being drafted is in
/// negotiation: Draft and Idle name that same first state.
/// </summary>
public enum DiplomaticContractState
{
	Negotiation,
	Proposed,
	Signed,
	Refused,
	Ignored,
	Draft = Negotiation,
	Idle = Negotiation
}
