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

public interface ITradeDataRepository : IService
{
  AIData_Tradable GetAIData(GameEntityGUID tradabelGuid);

  /// <summary>
  /// The generic forms are constrained to AIData_Tradable, so T must derive from it.
  /// </summary>
  T GetAIData<T>(GameEntityGUID tradabelGuid) where T : AIData_Tradable;

  bool TryGetAIData(GameEntityGUID tradabelGuid, out AIData_Tradable aiData);

  bool TryGetAIData<T>(GameEntityGUID tradabelGuid, out T aiData) where T : AIData_Tradable;
}
