/*
 * Adds and destroys terraform devices, answers where they are and whether a position holds one, is
 * next to one or is valid for an empire, and gives a definition's range.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public interface ITerraformDeviceService : IService
{
  TerraformDevice AddDevice(GameEntityGUID guid, TerraformDeviceDefinition terraformDeviceDefinition, WorldPosition position, Empire empire);

  bool CanExecuteDeviceDismantling(Army army, TerraformDevice devie);

  void DestroyDevice(TerraformDevice device);

  /// <summary>
  /// DestroyDevice can take the device alone, the device with an army, or a world position with an
  /// army.
  /// </summary>
  void DestroyDevice(TerraformDevice device, Army army);

  void DestroyDevice(WorldPosition position, Army army);

  TerraformDevice GetDeviceAtPosition(WorldPosition position);

  ICollection<WorldPosition> GetDevicesPositions();

  int GetRangeForDeviceDefinition(StaticString deviceDefinitionName);

  bool HasDeviceInPosition(WorldPosition position);

  /// <summary>
  /// The Empire here is spelled out from Cyrotor.Unity.Game, unlike the Empire taken by the other
  /// members.
  /// </summary>
  bool IsPositionValidForDevice(Cyrotor.Unity.Game.Empire empire, WorldPosition position);

  bool IsPositionNextToDevice(WorldPosition position);
}
