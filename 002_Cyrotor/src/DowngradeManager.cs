using System;

/// <summary>
/// Carries the attacking army, the besieged city and the new siege state, so handlers can tell the
/// start from the end.
/// </summary>
public class SiegeStateChangedEventArgs : EventArgs
{
	public SiegeStateChangedEventArgs(Army attacker, City city, bool newState)
	{
		this.Attacker = attacker;
		this.City = city;
		this.NewState = newState;
	}
	public Army Attacker
	{
		get;
		private set;
	}
	public City City
	{
		get;
		private set;
	}
	public bool NewState
	{
		get;
		private set;
	}
}

/// <summary>
/// Reports which empire's unit design moved, and to which database state.
/// </summary>
public class UnitDesignDatabaseChangeEventArgs : EventArgs
{
	public UnitDesignDatabaseChangeEventArgs(int empireIndex, UnitDesign unitDesign, UnitDesignDatabaseChangeEventArgs.UnitDesignDatabaseChangeAction action)
	{
		this.EmpireIndex = empireIndex;
		this.UnitDesign = unitDesign;
		this.Action = action;
	}
	public UnitDesignDatabaseChangeEventArgs.UnitDesignDatabaseChangeAction Action
	{
		get;
		set;
	}
	public int EmpireIndex
	{
		get;
		set;
	}
	public UnitDesign UnitDesign
	{
		get;
		set;
	}
	public enum UnitDesignDatabaseChangeAction
	{
		MoveToAvailable,
		MoveToHidden,
		MoveToObsolet,
		Destroyed
	}
}
