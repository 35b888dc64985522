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

public interface IRuntimeModulePublicationTask : IRuntimeModuleTask
{
  /// <summary>
  /// BytesProcessed and BytesTotal together give upload progress. With BytesTotal at zero, a ratio
  /// cannot be formed, so check for it before dividing.
  /// </summary>
  ulong BytesProcessed { get; }

  ulong BytesTotal { get; }

  string ChangeNotes { get; }

  Cyrotor.Interop.Steamworks.SteamUGC.EItemUpdateStatus ItemUpdateStatus { get; }

  RuntimeModuleEx RuntimeModule { get; }
}
