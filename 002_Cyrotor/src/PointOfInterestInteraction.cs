/*
 * Keeps a reference-counted lock per empire and interaction name, plus an integer Bits field whose
 * setter raises a change event. Each AddInteractionLock raises a counter and each
 * RemoveInteractionLock lowers it. IsLocked is true while the counter is above zero, so two adds
 * need two removes before the interaction unlocks.
 */
using System;
using System.Collections.Generic;

public class PointOfInterestInteraction
{
	private int bits;

	/// <summary>
	/// Maps empire index to a map of interaction name to lock count; an empire entry may hold null
	/// until AddInteractionLock creates its inner map.
	/// </summary>
	public Dictionary<int, Dictionary<string, int>> InteractionLockCount = new Dictionary<int, Dictionary<string, int>>();

	public event EventHandler<PointOfInterestInteractionChangeEventArgs> PointOfInterestInteractionChange;

	public int Bits
	{
		get
		{
			return bits;
		}
		// The event fires on every assignment, even when the value is unchanged; the comparison
		// only skips the store.
		set
		{
			if (bits != value)
			{
				bits = value;
			}
			OnInteractionBitsChange(new PointOfInterestInteractionChangeEventArgs(bits));
		}
	}

	/// <summary>
	/// A missing empire, a null map or a missing name all count as unlocked, as does a count of
	/// zero or less.
	/// </summary>
	public bool IsLocked(int empireIndex, string interactionName)
	{
		if (!InteractionLockCount.ContainsKey(empireIndex))
		{
			return false;
		}
		if (InteractionLockCount[empireIndex] == null || !InteractionLockCount[empireIndex].ContainsKey(interactionName))
		{
			return false;
		}
		if (InteractionLockCount[empireIndex][interactionName] <= 0)
		{
			return false;
		}
		return true;
	}

	public void AddInteractionLock(int empireIndex, string interactionName)
	{
		if (!InteractionLockCount.ContainsKey(empireIndex))
		{
			InteractionLockCount.Add(empireIndex, null);
		}
		if (InteractionLockCount[empireIndex] == null)
		{
			InteractionLockCount[empireIndex] = new Dictionary<string, int>();
		}
		if (!InteractionLockCount[empireIndex].ContainsKey(interactionName))
		{
			InteractionLockCount[empireIndex].Add(interactionName, 0);
		}
		InteractionLockCount[empireIndex][interactionName]++;
	}

	public void RemoveInteractionLock(int empireIndex, string interactionName)
	{
		// Unmatched removals only log a warning and never push a count below zero; entries that
		// reach zero stay in the maps.
		if (!InteractionLockCount.ContainsKey(empireIndex) || InteractionLockCount[empireIndex] == null || !InteractionLockCount[empireIndex].ContainsKey(interactionName))
		{
			Cyrotor.Diagnostics.LogWarning("You are trying to remove an interaction lock, but you haven't added one yet.");
		}
		else if (InteractionLockCount[empireIndex][interactionName] <= 0)
		{
			Cyrotor.Diagnostics.LogWarning("There are more RemoveInteractionLock than AddInteractionLock, this should not happen.");
		}
		else
		{
			InteractionLockCount[empireIndex][interactionName]--;
		}
	}

	protected virtual void OnInteractionBitsChange(PointOfInterestInteractionChangeEventArgs e)
	{
		// With no subscribers the event field is null, so it is checked before invoking.
		if (this.PointOfInterestInteractionChange != null)
		{
			this.PointOfInterestInteractionChange(this, e);
		}
	}
}
