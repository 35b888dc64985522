/*
 * Changes diplomacy with another given empire. It applies ability changes, adds or removes
 * abilities and adds score modifiers by StaticString reference, and sets the relation state by
 * name.
 */
using Cyrotor;


public interface IForeignAffairsManagment
{
	// Methods
	void ApplyDiplomaticRelationAbilityChange(Empire empireWithWhichTheAbilityChange, DiplomaticAbilityChange diplomaticAbilityChange);
	void AddDiplomaticRelationAbility(Empire empireWithWhichTheAbilityChange, StaticString diplomaticAbilityReference);
	void AddDiplomaticRelationScoreModifier(Empire empireWithWhichTheAbilityChange, StaticString diplomaticRelationScoreModifierReference);
	void RemoveDiplomaticRelationAbility(Empire empireWithWhichTheAbilityChange, StaticString diplomaticAbilityReference);
	/// <summary>
	/// notify defaults to true, fixed at the call site when the method is called through this
	/// interface.
	/// </summary>
	void SetDiplomaticRelationState(Empire empireWithWhichTheStatusChange, StaticString diplomaticRelationStateName, bool notify = true);
}
