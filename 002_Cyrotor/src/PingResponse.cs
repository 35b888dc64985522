/// <summary>
/// Holds one ping measurement in seconds; ToString shows AverageLatency in whole milliseconds, e.g.
/// 0.1304 gives 130.
/// </summary>
public struct PingResponse
{
    public double Latency;
    public double AverageLatency;
    public double SentSessionTime;
    public double ReceivedSessionTime;
    public double HalvedClientDelta;
    public double HalvedServerDelta;
    public int SamplesUsedInAverage;
    public override string ToString()
    {
        return (this.AverageLatency * 1000.0).ToString("0.");
    }
}
