/*
 * Mutating contract for one diplomatic relation. It adds and removes abilities and score
 * modifiers, counts modifiers by type, sets the relation state and runs an end-of-turn update.
 */
using System;
using Cyrotor;


public interface IDiplomaticRelationManagment
{
	// Methods
	void AddDiplomaticAbility(DiplomaticAbilityDefinition diplomaticAbilityDefinition);
	void AddDiplomaticAbility(DiplomaticAbility diplomaticAbility);
	/// <summary>
	/// multiplier defaults to 1, and that default is fixed at the call site whenever the method is
	/// called through this interface.
	/// </summary>
	int AddScoreModifier(DiplomaticRelationScoreModifierDefinition definition, float multiplier = 1);
	void EndTurnUpdate();
	int GetNumberOfScoreModifiersOfType(StaticString modifierName);
	int RemoveModifiers(Predicate<DiplomaticRelationScoreModifier> match);
	bool RemoveDiplomaticAbility(DiplomaticAbilityDefinition diplomaticAbilityDefinition);
	bool RemoveScoreModifier(int modifierId);
	int RemoveScoreModifiersByType(StaticString modifierName);
	void SetDiplomaticRelationState(DiplomaticRelationState diplomaticRelationState);
}
