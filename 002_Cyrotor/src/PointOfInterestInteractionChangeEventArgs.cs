/*
 * Carries the new Bits value to PointOfInterestInteractionChange handlers.
 */
using System;

public class PointOfInterestInteractionChangeEventArgs : EventArgs
{
    public int Bits { get; private set; }

    public PointOfInterestInteractionChangeEventArgs(int bits)
	{
		this.Bits = bits;
	}
}
