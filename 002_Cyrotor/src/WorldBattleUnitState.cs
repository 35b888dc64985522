/*
 * Base class for a battle unit's finite states; it holds the unit the state drives, asserts that
 * unit is non-null, and drops the reference on Dispose.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;

public class WorldBattleUnitState : FiniteState, IDisposable
{
	public WorldBattleUnitState(WorldBattleUnit battleUnit)
	{
		Diagnostics.Assert(battleUnit != null);
		this.BattleUnit = battleUnit;
	}

	protected WorldBattleUnit BattleUnit { get; private set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
		}
		this.BattleUnit = null;
	}
}
