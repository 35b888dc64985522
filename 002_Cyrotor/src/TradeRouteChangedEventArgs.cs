using System;

/// <summary>
/// <para>This class defines the event arguments for events related to changes in trade routes.</para>
/// </summary>
public class TradeRouteChangedEventArgs : EventArgs
{
    #region Constructors
    /// <summary>
    /// <para>Constructor.</para>
    /// </summary>
    /// <param name="changedTradeRoute">Populated with the impacted trade route, or null for a general change.</param>
    public TradeRouteChangedEventArgs(TradeRoute changedTradeRoute = null)
    {
        // A null route means the change is general and not tied to one route.
        this.TradeRoute = changedTradeRoute;
    }
    #endregion

    #region Properties (public)
    /// <summary>
    /// <para>This property lets you see which trade route (entry) was impacted by the change.</para>
    /// </summary>
    public TradeRoute TradeRoute { get; private set; }
    #endregion
}
