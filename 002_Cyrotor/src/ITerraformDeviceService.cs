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

public interface ITerraformDeviceService : IService
{
  TerraformDevice AddDevice(GameEntityGUID guid, TerraformDeviceDefinition terraformDeviceDefinition, WorldPosition position, Empire empire);

  bool CanExecuteDeviceDismantling(Army army, TerraformDevice devie);

  /// <summary>
  /// Three overloads: by device alone, by device with an army, or by position with an army.
  /// </summary>
  void DestroyDevice(TerraformDevice device);

  void DestroyDevice(TerraformDevice device, Army army);

  void DestroyDevice(WorldPosition position, Army army);

  TerraformDevice GetDeviceAtPosition(WorldPosition position);

  ICollection<WorldPosition> GetDevicesPositions();

  int GetRangeForDeviceDefinition(StaticString deviceDefinitionName);

  bool HasDeviceInPosition(WorldPosition position);

  bool IsPositionValidForDevice(Cyrotor.Unity.Game.Empire empire, WorldPosition position);

  bool IsPositionNextToDevice(WorldPosition position);
}
