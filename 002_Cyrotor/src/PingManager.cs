/*
 * Measures latency to the game server on a timer and publishes it. StartPingServer starts a
 * coroutine that sends a ping carrying the current session time every delta seconds.
 * ProcessPingResponse turns each echoed reply into a latency sample, averages the stored samples
 * into LastPingResponse and raises OnLatencyRefreshed. StopPingServer clears the samples and stops
 * pinging, after which pinging can be started again.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;

public class PingManager : GameAncillary, IPingService, IPingServiceManager
{
    /// <summary>
    /// Created with a size of 10; AverageLatency is the mean of whatever samples it holds.
    /// </summary>
    private readonly FixedSizedQueue<double> latencySamples;
    private Coroutine coroutine;
    private GameClient gameClient;
    private EventHandler<LatencyRefreshedEventArgs> onLatencyRefreshed;

    public event EventHandler<LatencyRefreshedEventArgs> OnLatencyRefreshed
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add => 
            this.onLatencyRefreshed += value;
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove => 
            this.onLatencyRefreshed -= value;
    }

    public PingManager()
    {
        this.latencySamples = new FixedSizedQueue<double>(10);
    }

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        serviceContainer.AddService<IPingService>(this);
        serviceContainer.AddService<IPingServiceManager>(this);
    }

    private IEnumerator RunAsync(float delta)
    {
        Message pingMessage;
        while (true)
        {
            // Each ping carries the client's average latency so far. Before the first reply,
            // LastPingResponse is the default struct, so it sends 0.
            pingMessage = new GameClientPingMessage(Session.Time, this.LastPingResponse.AverageLatency);
            this.gameClient.SendMessageToServer(ref pingMessage);
            yield return Coroutine.WaitForSeconds(delta);
        }
    }

    void IPingService.StartPingServer(GameClient gameClient, float delta)
    {
        if (this.coroutine != null)
        {
            throw new InvalidOperationException("Already Pinging.");
        }
        // The client is set first: the coroutine sends its first ping as it starts, then advances
        // when Update calls Run on it, once per frame.
        this.gameClient = gameClient;
        this.coroutine = Coroutine.StartCoroutine(this.RunAsync(delta), null);
    }

    /// <summary>
    /// LastPingResponse is left as it was, so a later StartPingServer begins with the old average
    /// but an empty sample queue.
    /// </summary>
    void IPingService.StopPingServer()
    {
        this.latencySamples.Clear();
        this.coroutine = null;
        this.gameClient = null;
    }

    void IPingServiceManager.ProcessPingResponse(GameServerPingMessage serverPingMessage)
    {
        // Half the larger of the fixed and frame steps, computed as a float and widened to double.
        double halvedClientDelta = UnityEngine.Mathf.Max(UnityEngine.Time.fixedDeltaTime, UnityEngine.Time.deltaTime) * 0.5f;
        // Example: received at 10.250, sent at 10.100, with a 0.02 s frame giving 0.01 and a
        // server half-delta of 0.01, leaves 0.130 s. A negative result is clamped to 0 below.
        double latency = Session.Time - serverPingMessage.SessionTime - halvedClientDelta - serverPingMessage.HalvedServerDelta;
        latency = (latency < 0.0) ? 0.0 : latency;
        this.latencySamples.Enqueue(latency);
        this.LastPingResponse = new PingResponse {
            Latency = latency,
            AverageLatency = this.latencySamples.Average(),
            SentSessionTime = serverPingMessage.SessionTime,
            ReceivedSessionTime = Session.Time,
            HalvedClientDelta = halvedClientDelta,
            HalvedServerDelta = serverPingMessage.HalvedServerDelta,
            SamplesUsedInAverage = this.latencySamples.Count
        };
        if (this.onLatencyRefreshed != null)
        {
            this.onLatencyRefreshed(this, new LatencyRefreshedEventArgs(this.LastPingResponse));
        }
    }

    public PingResponse LastPingResponse { get; private set; }

    private void Update()
    {
        if (this.coroutine != null)
        {
            this.coroutine.Run();
        }
    }
}
