/*
 * Carries the new Wind value to wind-change event handlers.
 */
using System;

public class WindChangeEventArgs : EventArgs
{
    public WindChangeEventArgs(Wind newWind)
    {
        this.NewWind = newWind;
    }

    public Wind NewWind { get; private set; }
}
