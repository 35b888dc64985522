/*
 * Starts and stops pinging for a GameClient, keeps the last PingResponse and raises
 * OnLatencyRefreshed.
 */
using Cyrotor.Unity.Framework;
using System;

public interface IPingService : IService
{
  event EventHandler<LatencyRefreshedEventArgs> OnLatencyRefreshed;

  PingResponse LastPingResponse { get; }

  void StartPingServer(GameClient gameClient, float delta);

  void StopPingServer();
}
