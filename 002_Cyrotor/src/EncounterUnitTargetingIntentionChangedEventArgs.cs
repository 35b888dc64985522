/*
 * Event data pairing an encounter unit with its new targeting intention and the GUIDs of its
 * available opportunity targets; the list is kept by reference, not copied.
 */
using System;
using System.Collections.Generic;

public class EncounterUnitTargetingIntentionChangedEventArgs : EventArgs
{
	public EncounterUnit EncounterUnit { get; private set; }

	public UnitTargetingIntention TargetingIntention { get; private set; }

	public List<GameEntityGUID> AvailableOpportunityTargets { get; private set; }

	public EncounterUnitTargetingIntentionChangedEventArgs(EncounterUnit encounterUnit, UnitTargetingIntention intention, List<GameEntityGUID> availableOpportunityTargets)
	{
		EncounterUnit = encounterUnit;
		TargetingIntention = intention;
		AvailableOpportunityTargets = availableOpportunityTargets;
	}
}
