using System;
using UnityEngine;
using Cyrotor;

/// <summary>
/// Snapshot of an army at the moment it takes a hit, taken when the hit is recorded.
/// </summary>
public class ArmyHitInfo
{
	public enum HitType
	{
		Retaliate,
		Weather,
		/// <summary>
		/// The army has drowned.
		/// </summary>
		Drown
	}

	/// <summary>
	/// Name of the army
	/// </summary>
	public string ArmyName;
	/// <summary>
	/// Size of the army
	/// </summary>
	public int ArmyUnitCount;
	/// <summary>
	/// Location of the army
	/// </summary>
	public WorldPosition ArmyPosition;
	/// <summary>
	/// Attacker position
	/// </summary>
	public WorldPosition AttackerPosition;
	/// <summary>
	/// Type of hit
	/// </summary>
	public HitType Hit;

	public int ArmyUnitCountBeforeHit;

	public ArmyHitInfo(Army army, int armyUnitBefore, WorldPosition attackerPosition, HitType hit)
	{
		this.ArmyName = army.LocalizedName;
		// Taken when the object is built, so it holds the count after the hit when built after the
		// loss.
		this.ArmyUnitCount = army.UnitsCount;
		this.ArmyUnitCountBeforeHit = armyUnitBefore;
		this.ArmyPosition = army.WorldPosition;
		this.AttackerPosition = attackerPosition;
		this.Hit = hit;
	}
}
