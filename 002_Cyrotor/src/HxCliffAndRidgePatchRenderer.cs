/*
 * Spawns the cliff segments and water or lava effects that the terrain data stores for one world
 * patch. RegenerateCliffs reads this patch's surface data from the technique. It passes each cliff
 * segment to the base class's SpawnCliff and each water point of interest to SpawnWaterPOI.
 * SpawnWaterPOI maps the point's type to a prefab path, instantiates the prefab under the patch
 * and registers it on its tile. CheckCliffData only asserts that segments from different cliff
 * entries do not overlap.
 */
using System;
using static Hx.Geometry.WorldData;
using UnityEngine;

public class HxCliffAndRidgePatchRenderer : AbstractCliffAndRidgePatchRenderer
{
    public HxCliffAndRidgePatchRenderer() : base(2097152UL)
    {
    }

    protected override void RegenerateCliffs(DefaultWorldViewTechnique defaultWorldViewTechnique, ref InstanciedMeshBlock meshBlock, ref InstanciedMeshBlock meshBlock2D)
    {
        // The surface data is looked up by the patch's row and column index. A patch without it
        // fails the assert.
        DefaultWorldViewTechnique.PatchData surfacePatchData = defaultWorldViewTechnique.GetSurfacePatchData(base.WorldPatch.RowIndex, base.WorldPatch.ColumnIndex);
        Cyrotor.Diagnostics.Assert(surfacePatchData != null);
        if (surfacePatchData.CliffDatas != null)
        {
            for (int i = 0; i < surfacePatchData.CliffDatas.Count; i++)
            {
                CliffData cliffData = surfacePatchData.CliffDatas[i];
                // A cliff with CliffCount segments uses CliffCount + 1 consecutive vectors
                // starting at CliffVectorIndex. Example: index 10 with count 3 gives the segments
                // (10,11), (11,12) and (12,13).
                for (int j = 0; j < cliffData.CliffCount; j++)
                {
                    Hx.Geometry.Vector3 cliffEnd = defaultWorldViewTechnique.WorldData.CliffVectors[cliffData.CliffVectorIndex + j + 1];
                    Hx.Geometry.Vector3 cliffStart = defaultWorldViewTechnique.WorldData.CliffVectors[cliffData.CliffVectorIndex + j];
                    Vector3 endPosition = new Vector3(cliffEnd.X, cliffEnd.Y, cliffEnd.Z);
                    Vector3 startPosition = new Vector3(cliffStart.X, cliffStart.Y, cliffStart.Z);
                    // The end point is passed before the start point, matching SpawnCliff's
                    // parameter order.
                    this.SpawnCliff(defaultWorldViewTechnique, ref meshBlock, ref meshBlock2D, endPosition, startPosition, cliffData.Height, cliffData.TerrainTypeId);
                }
            }
        }
        if (surfacePatchData.WaterPOIDatas != null)
        {
            for (int k = 0; k < surfacePatchData.WaterPOIDatas.Count; k++)
            {
                WaterPOIData waterPOIData = surfacePatchData.WaterPOIDatas[k];
                Vector3 position = new Vector3(waterPOIData.Position.X, waterPOIData.Position.Y, waterPOIData.Position.Z);
                Vector3 direction = new Vector3(waterPOIData.Direction.X, waterPOIData.Direction.Y, waterPOIData.Direction.Z);
                // Only the width is scaled, by dividing the stored X size by 0.1, so a size of 0.3
                // gives a scale of 3. The other axes stay at 1.
                Vector3 size = new Vector3(waterPOIData.Size.X / 0.1f, 1f, 1f);
                this.SpawnWaterPOI(defaultWorldViewTechnique, waterPOIData.Row, waterPOIData.Column, position, direction, size, waterPOIData.WaterPOIType);
            }
        }
    }

    /// <summary>
    /// Chooses a prefab path from the type, instantiates a copy held by the graphic data, and
    /// parents it to the patch. The instance is placed, scaled and oriented, then activated and
    /// registered under its tile on the WaterPOIFx layer.
    /// </summary>
    private void SpawnWaterPOI(DefaultWorldViewTechnique defaultWorldViewTechnique, int row, int column, Vector3 position, Vector3 direction, Vector3 size, int waterPOIType)
    {
        Vector3 localPosition = default(Vector3);
        // Positions are moved by the patch's OffsetX and OffsetZ into patch-local space.
        localPosition.x = position.x - base.OffsetX;
        localPosition.y = position.y;
        localPosition.z = position.z - base.OffsetZ;
        string prefabName = string.Empty;
        if (waterPOIType == WaterPOIData.WaterPOIWaterFallTop)
        {
            prefabName = HxCliffAndRidgePatchRenderer.waterFallTopName;
        }
        else if (waterPOIType == WaterPOIData.WaterPOIWaterFallBottom)
        {
            prefabName = HxCliffAndRidgePatchRenderer.waterFallBottomName;
        }
        else if (waterPOIType == WaterPOIData.WaterPOIWaterFallBottomInWaterTile)
        {
            prefabName = HxCliffAndRidgePatchRenderer.waterFallBottomInWaterTileName;
        }
        else if (waterPOIType == WaterPOIData.WaterPOIWaterRiverEndInWaterTile)
        {
            prefabName = HxCliffAndRidgePatchRenderer.waterRiverEndInWaterTileName;
        }
        else if (waterPOIType == 6)
        {
            prefabName = HxCliffAndRidgePatchRenderer.lavaFallBottomInWaterTileName;
        }
        else if (waterPOIType == 7)
        {
            prefabName = HxCliffAndRidgePatchRenderer.lavaFallTopName;
        }
        else if (waterPOIType == 8)
        {
            prefabName = HxCliffAndRidgePatchRenderer.lavaRiverEndInWaterTileName;
        }
        else if (waterPOIType != 5)
        {
            Cyrotor.Diagnostics.LogWarning("Unknown WaterPOIType {0}", new object[]
            {
                waterPOIType
            });
            return;
        }
        GameObject prefabCopy = defaultWorldViewTechnique.HxTechniqueGraphicData.GetOrCreatePrefabCopy(prefabName, false);
        // A missing prefab is logged and skipped, so one bad entry does not stop the remaining
        // points from spawning.
        if (prefabCopy == null)
        {
            Cyrotor.Diagnostics.LogWarning("Unable to find {0} to spwawn WaterPOI", new object[]
            {
                prefabName
            });
            return;
        }
        GameObject waterPOIObject = UnityEngine.Object.Instantiate<GameObject>(prefabCopy);
        waterPOIObject.transform.parent = base.WorldPatch.RootedTransform;
        // The world position is reset before the local position is set, so the final placement is
        // relative to the patch root.
        waterPOIObject.transform.position = Vector3.zero;
        waterPOIObject.transform.localPosition = localPosition;
        waterPOIObject.transform.localScale = size;
        waterPOIObject.transform.forward = direction;
        waterPOIObject.SetActive(true);
        base.AddGameObject(row, column, waterPOIObject, true, PrimitiveLayerMask.WaterPOIFx);
    }

    /// <summary>
    /// Compares every segment with every segment of each later cliff entry in the same patch. It
    /// asserts that the end points or the start points are more than 0.2 apart. Segments within one
    /// entry are not compared, and the method always returns true.
    /// </summary>
    private bool CheckCliffData(DefaultWorldViewTechnique.PatchData patchData, DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        if (patchData.CliffDatas != null)
        {
            for (int i = 0; i < patchData.CliffDatas.Count; i++)
            {
                CliffData cliffData = patchData.CliffDatas[i];
                for (int j = 0; j < cliffData.CliffCount; j++)
                {
                    Hx.Geometry.Vector3 segmentEnd = defaultWorldViewTechnique.WorldData.CliffVectors[cliffData.CliffVectorIndex + j + 1];
                    Hx.Geometry.Vector3 segmentStart = defaultWorldViewTechnique.WorldData.CliffVectors[cliffData.CliffVectorIndex + j];
                    for (int k = i + 1; k < patchData.CliffDatas.Count; k++)
                    {
                        CliffData otherCliffData = patchData.CliffDatas[k];
                        for (int l = 0; l < otherCliffData.CliffCount; l++)
                        {
                            Hx.Geometry.Vector3 otherSegmentEnd = defaultWorldViewTechnique.WorldData.CliffVectors[otherCliffData.CliffVectorIndex + l + 1];
                            Hx.Geometry.Vector3 otherSegmentStart = defaultWorldViewTechnique.WorldData.CliffVectors[otherCliffData.CliffVectorIndex + l];
                            Cyrotor.Diagnostics.Assert(Math.Max((segmentEnd - otherSegmentEnd).Magnitude(), (segmentStart - otherSegmentStart).Magnitude()) > 0.2f);
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Prefab resource paths that SpawnWaterPOI selects by point-of-interest type.
    /// </summary>
    private static string lavaFallTopName = "Prefabs/Effects/Terrain/Fx_LavaFall_01";

    private static string lavaFallBottomInWaterTileName = "Prefabs/Effects/Terrain/Fx_LavaFall_02";

    private static string lavaRiverEndInWaterTileName = "Prefabs/Effects/Terrain/Fx_LavaFall_03";

    private static string waterFallTopName = "Prefabs/Effects/Terrain/Fx_WaterFall_01";

    private static string waterFallBottomName = "Prefabs/Effects/Terrain/Fx_WaterFall_02";

    private static string waterFallBottomInWaterTileName = "Prefabs/Effects/Terrain/Fx_WaterFall_03";

    private static string waterRiverEndInWaterTileName = "Prefabs/Effects/Terrain/Fx_WaterRiverEnd_01";
}
