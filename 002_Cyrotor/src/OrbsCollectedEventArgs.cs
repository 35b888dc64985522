/*
 * Event data for OrbManager.OrbsCollected, carrying the collected tile, how many orbs it held
 * before being cleared, and the collecting army's GUID.
 */
using System;

public class OrbsCollectedEventArgs : EventArgs
{
    public OrbsCollectedEventArgs(WorldPosition worldPosition, int orbsQuantity, GameEntityGUID collectorEntityGUID)
    {
        this.WorldPosition = worldPosition;
        this.OrbsQuantity = orbsQuantity;
        this.CollectorEntityGUID = collectorEntityGUID;
    }

    public WorldPosition WorldPosition
    {
        get;
        private set;
    }

    public int OrbsQuantity
    {
        get;
        private set;
    }

    public GameEntityGUID CollectorEntityGUID
    {
        get;
        private set;
    }
}
