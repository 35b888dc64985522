using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using UnityEngine;

public interface IPingService : IService
{
  event EventHandler<LatencyRefreshedEventArgs> OnLatencyRefreshed;

  PingResponse LastPingResponse { get; }

  /// <summary>
  /// The client to ping and a float delta are passed in. Stop with StopPingServer, and read results
  /// through LastPingResponse or OnLatencyRefreshed.
  /// </summary>
  void StartPingServer(GameClient gameClient, float delta);

  void StopPingServer();
}
