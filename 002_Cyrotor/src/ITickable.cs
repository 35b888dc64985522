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

public interface ITickable
{
  TickableState State { get; set; }

  /// <summary>
  /// Tick is driven by whoever registered the object. State is settable from outside, so the caller
  /// may change it between ticks.
  /// </summary>
  void Tick();
}
