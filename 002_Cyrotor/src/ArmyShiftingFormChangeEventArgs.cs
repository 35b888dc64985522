/*
 * Event data for a form shift, recording whether it was forced.
 */
using System;

public class ArmyShiftingFormChangeEventArgs : EventArgs
{
	public ArmyShiftingFormChangeEventArgs(bool isForceShift)
	{
		this.IsForceShift = isForceShift;
	}

	public bool IsForceShift
	{
		get;
		set;
	}
}
