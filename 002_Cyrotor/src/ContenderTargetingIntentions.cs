/*
 * Holds one targeting intention per unit, keyed by unit GUID. Setting an intention for a unit that
 * already has one replaces it, and asking for a unit with no entry returns null.
 */
using System.Collections.Generic;

public class ContenderTargetingIntentions
{
	public ContenderTargetingIntentions()
	{
		this.UnitTargetingIntentions = new Dictionary<GameEntityGUID, UnitTargetingIntention>();
	}

	
	public Dictionary<GameEntityGUID, UnitTargetingIntention> UnitTargetingIntentions { get; private set; }

	
	/// <summary>
	/// Writes the entry whether or not one exists, so a second call for the same unit overwrites
	/// the first instead of throwing as Add alone would.
	/// </summary>
	public void SetTargetingIntentionForUnit(GameEntityGUID unitGUID, UnitTargetingIntention intention)
	{
		if (!this.UnitTargetingIntentions.ContainsKey(unitGUID))
		{
			this.UnitTargetingIntentions.Add(unitGUID, intention);
		}
		else
		{
			this.UnitTargetingIntentions[unitGUID] = intention;
		}
	}

	
	public UnitTargetingIntention GetTargetingIntentionByUnit(GameEntityGUID unitGUID)
	{
		if (this.UnitTargetingIntentions.ContainsKey(unitGUID))
		{
			return this.UnitTargetingIntentions[unitGUID];
		}
		return null;
	}
}
