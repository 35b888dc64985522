using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

[FreeDistrictImprovementWorldPlacementCursor]
public class FreeDistrictImprovementDefinition : DistrictImprovementDefinition
{
}
