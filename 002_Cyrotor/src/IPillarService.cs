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

public interface IPillarService : IService
{
  void AddPillar(GameEntityGUID guid, PillarDefinition pillarDefinition, WorldPosition position, Empire empire);

  ICollection<WorldPosition> GetPositionsOccupiedByPillars();

  bool IsPositionOccupiedByAPillar(WorldPosition position);

  bool IsPositionValidForPillar(Cyrotor.Unity.Game.Empire empire, WorldPosition position);

  int GetActiveRange(StaticString pillarDefinitionName, Empire empire);

  IEnumerable<WorldEffectDefinition> GetActiveWorldEffectDefinitions(StaticString pillarDefinitionName, Empire empire);
}
