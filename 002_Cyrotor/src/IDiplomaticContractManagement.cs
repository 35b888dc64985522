/// <summary>
/// Mutating side of a contract: apply a term change or set its state.
/// </summary>
public interface IDiplomaticContractManagement
{
	// Methods
	void ApplyDiplomaticTermChange(DiplomaticTermChange diplomaticTermChange);
	void SetDiplomaticState(DiplomaticContractState destinationState);
}
