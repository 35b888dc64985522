using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

[FreeCoastalDistrictImprovementWorldPlacementCursor]
public class FreeCoastalDistrictImprovementDefinition : CoastalDistrictImprovementDefinition
{
}
