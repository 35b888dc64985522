/*
 * Carries a diplomatic state change to event handlers: the empire whose relation changed, the
 * other empire, and the new and previous states, all set only in the constructor.
 */
using System;
using Cyrotor.Unity.Framework;

public class DiplomaticRelationStateChangeEventArgs : EventArgs
{
	public Empire Empire
	{
		get;
		private set;
	}
	
	public Empire EmpireWithWhichTheStatusChange
	{
		get;
		private set;
	}

	public DiplomaticRelationState DiplomaticRelationState
	{
		get;
		private set;
	}

	public DiplomaticRelationState PreviousDiplomaticRelationState
	{
		get;
		private set;
	}

	public DiplomaticRelationStateChangeEventArgs(Empire empire, Empire empireWithWhichTheStatusChange, DiplomaticRelationState diplomaticRelationState, DiplomaticRelationState previousDiplomaticRelationState)
	{
		this.Empire = empire;
		this.EmpireWithWhichTheStatusChange = empireWithWhichTheStatusChange;
		this.DiplomaticRelationState = diplomaticRelationState;
		this.PreviousDiplomaticRelationState = previousDiplomaticRelationState;
	}
}
