/*
 * Carries one unit design database change: the empire's index, the design affected and the kind of
 * change. The constructor sets all three, and they can still be reassigned afterwards.
 */
using System;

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
