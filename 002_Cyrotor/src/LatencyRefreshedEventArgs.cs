/*
 * Carries the PingResponse that PingManager just computed to OnLatencyRefreshed subscribers.
 */
using System;

public class LatencyRefreshedEventArgs : EventArgs
{
    public LatencyRefreshedEventArgs(PingResponse pingResponse)
    {
        this.PingResponse = pingResponse;
    }

    public PingResponse PingResponse { get; private set; }
}
