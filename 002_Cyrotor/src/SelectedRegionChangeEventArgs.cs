/*
 * Cancellable event data carrying the region chosen by a selection change.
 */
using System.ComponentModel;

public class SelectedRegionChangeEventArgs : CancelEventArgs
{
    public Region SelectedRegion
    {
        get;
        private set;
    }

    public SelectedRegionChangeEventArgs(Region selectedRegion)
    {
        this.SelectedRegion = selectedRegion;
    }
}
