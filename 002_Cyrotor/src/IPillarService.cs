/*
 * Adds pillars and answers questions about them: which positions they occupy, and whether a
 * position suits a pillar for an empire. It also gives a pillar definition's active range and
 * world effects for an empire.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public interface IPillarService : IService
{
  void AddPillar(GameEntityGUID guid, PillarDefinition pillarDefinition, WorldPosition position, Empire empire);

  ICollection<WorldPosition> GetPositionsOccupiedByPillars();

  bool IsPositionOccupiedByAPillar(WorldPosition position);

  bool IsPositionValidForPillar(Cyrotor.Unity.Game.Empire empire, WorldPosition position);

  int GetActiveRange(StaticString pillarDefinitionName, Empire empire);

  IEnumerable<WorldEffectDefinition> GetActiveWorldEffectDefinitions(StaticString pillarDefinitionName, Empire empire);
}
