/*
 * Builds the anomaly visuals of one world patch. OnRegenerate walks every hex of the patch and
 * reads each cell's anomaly type byte. For each cell whose type has graphic data, it picks a
 * prefab variant from a value derived from the cell's position. With instancing on, the prefab's
 * meshes and icons go into two instanced blocks shared by the whole patch; the two helpers create
 * these blocks on first use, and they are closed and registered once the walk ends. Otherwise one
 * full prefab instance is attached per cell, and the base regeneration runs last.
 */
using UnityEngine;
using System.Collections;
using Cyrotor;
using Cyrotor.Graphics;
using Cyrotor.Graphics.Rendering;
using Cyrotor.Graphics.Map;
using Cyrotor.Graphics.World;
using Cyrotor.Graphics.Technique;
using Cyrotor.Graphics.Simulation;

using Cyrotor.Graphics.Profiling;
using Cyrotor.Graphics.Diagnostics;

using Cyrotor.Utilities.Gaming;
using Cyrotor.Utilities.Maps;

public class DefaultAnomalyPatchRenderer : DefaultBatchedPrimitivePatchRenderer
{
    /// <summary>
    /// Passes a fixed dependent layer mask to the base and replaces the base's default combined
    /// mesh layer with Anomaly.
    /// </summary>
    public DefaultAnomalyPatchRenderer() :
        base(12288ul)
    {
        combinedMeshPrimitiveLayerMask = PrimitiveLayerMask.Anomaly;
    }

    protected override IEnumerator OnRegenerate()
    {
        // Each link of this chain is dereferenced below without any other null check.
        Diagnostics.Assert(WorldViewTechnique != null);
        Diagnostics.Assert(WorldViewTechnique.WorldController != null);
        Diagnostics.Assert(WorldViewTechnique.WorldController.World != null);
        Diagnostics.Assert(WorldViewTechnique.WorldController.WorldAtlas != null);

        int worldPatchCol = WorldPatch.UpperHexaColumn;
        int worldPatchRow = WorldPatch.UpperHexaRow;

        var regionsMap = WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
        var regionsTable = WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Tables.Regions) as Map<Region>;

        var anomaliesTypeMap = WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Anomalies) as GridMap<byte>;

        var defaultWorldViewTechnique = WorldViewTechnique as DefaultWorldViewTechnique;

        var patchAbsoluteWorldPosition2D = this.WorldPatch.AbsoluteWorldPosition2D;

        // Both blocks stay null until a prefab with instancing data needs one. They are passed by
        // ref so the helpers create each block once, and every later cell of this patch appends to
        // that same block.
        InstanciedMeshBlock meshBlock = null;
        InstanciedMeshBlock iconMeshBlock = null;

        for (int row = 0; row < WorldPatch.RowHexaCount; ++row)
        {
            int globalRow = row + worldPatchRow;

            for (int col = 0; col < WorldPatch.ColumnHexaCount; ++col)
            {
                int globalCol = col + worldPatchCol;

                // Cells are addressed globally, as local row or column plus the patch's upper hexa
                // row or column, and every map here is indexed that way.
                byte anomalyType = anomaliesTypeMap.GetValue(globalRow, globalCol);

                var anomalyTypeGraphicData = defaultWorldViewTechnique.HxTechniqueGraphicData.GetAnomalyTypeGraphicData(anomalyType);
                // Cells whose type maps to no graphic data draw nothing.
                if(anomalyTypeGraphicData == null)
                {
                    continue;
                }

                // The offset is taken relative to the patch's absolute position so objects can sit
                // under the patch root. Its y is then replaced by the terrain altitude at the
                // cell.
                Vector3 globalPosition2D = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(globalRow, globalCol);
                Vector3 offsetFromPatch2D = globalPosition2D - patchAbsoluteWorldPosition2D;

                var altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(globalPosition2D);
                Vector3 offsetFromPatch3D = new Vector3(offsetFromPatch2D.x, altitude, offsetFromPatch2D.z);

                if (regionsMap != null && regionsTable != null)
                {
                    short regionIndex = regionsMap.GetValue(globalRow, globalCol);
                    if (regionIndex > 0 && regionIndex < regionsTable.Data.Length)
                    {
                        var region = regionsTable.Data[regionIndex];
                        if (region.City != null && region.City.Districts != null)
                        {
                            for (int index = 0; index < region.City.Districts.Count; ++index)
                            {
                                WorldPosition districtPosition = region.City.Districts[index].WorldPosition;
                                if (districtPosition.Row == globalRow)
                                {
                                    WorldPosition worldPosition = region.City.Districts[index].WorldPosition;
                                    if (worldPosition.Column == globalCol)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
                

                // Example: column 4, row 3 gives 23*3 + 17*4 = 137. The value depends only on the
                // cell, so each regeneration passes the same value for it.
                int randomData = GetRandomValueFromWorldPos(globalCol, globalRow);
                var prefabData = anomalyTypeGraphicData.GetPrefabData(randomData);
                if (prefabData.NotEmpty)
                {
                    // The graphics preference chooses between feeding the shared instanced blocks
                    // and instantiating one full GameObject per cell.
                    if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
                    {
                        // Using ids for transformations as well.
                        Matrix4x4 globalTransform = GetGlobalTransformMatrix(randomData, prefabData, Matrix4x4.identity, offsetFromPatch3D, 0f);

                        // Add one instance for each submesh with the prefabMeshIndex
                        AddMeshFromMeshFilterInInstanciedMeshBlock(ref meshBlock, prefabData, globalTransform);
                        // Icons get their own block. Each helper does nothing, and leaves its
                        // block null, when the prefab has no matching instancing infos.
                        AddIconInInstanciedMeshBlock(ref iconMeshBlock, prefabData, globalTransform);

                        // Prefab parts that are not meshes are still instantiated as a GameObject,
                        // on the AnomalyFx layer rather than the Anomaly layer used by the
                        // non-instanced path.
                        AddGameObjectWithoutMeshIFN(
                            globalRow, globalCol,
                            prefabData, offsetFromPatch3D,
                            PrimitiveLayerMask.AnomalyFx);
                    }
                    else
                    {
                        GameObject gameObject = GameObject.Instantiate(prefabData.GameObject);

                        // Passing false is required, because AttachGameObjectAt asserts that mesh
                        // combining is not requested.
                        AttachGameObjectAt(globalRow, globalCol, gameObject, offsetFromPatch3D, PrimitiveLayerMask.Anomaly, false);
                    }
                }
            }
        }

        // Blocks are closed only after the whole patch has been walked, so every cell's instances
        // are in them before registration.
        if (meshBlock != null)
        {
            meshBlock.CloseAndBuildPerTypeIndice();
            AddInstanciedMeshBlock(meshBlock, true);
        }

        if (iconMeshBlock != null)
        {
            // The icon block is finalized with CloseAndSort instead of building per-type indices
            // like the mesh block.
            iconMeshBlock.CloseAndSort();
            AddInstanciedMeshBlock(iconMeshBlock, true);
        }

        yield return base.OnRegenerate();
    }

    /// <summary>
    /// Appends one instance per InstancingMeshInfos entry to the patch block, creating the block on
    /// first use through the shared InstanciedMeshHolders. Each entry's position goes through the
    /// full matrix, translation included, while direction and scale go through it as vectors, so
    /// only rotation and scale change them.
    /// </summary>
    protected void AddMeshFromMeshFilterInInstanciedMeshBlock(
        ref InstanciedMeshBlock meshBlock,
        DecorationPrefabData prefabData, Matrix4x4 globalTransform)
    {
        var technique = WorldViewTechnique as DefaultWorldViewTechnique;

        if (prefabData.InstancingMeshInfos != null && prefabData.InstancingMeshInfos.Length > 0)
        {
            if (meshBlock == null)
            {
                meshBlock = technique.HxTechniqueGraphicData.InstanciedMeshHolders
                    .GetOrCreateInstanciedMeshBlock(0, 4096ul, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
            }

            for (int index = 0; index < prefabData.InstancingMeshInfos.Length; ++index)
            {
                var info = prefabData.InstancingMeshInfos[index];

                Vector3 instanciedPosition = globalTransform.MultiplyPoint(info.Position);

                {
                    #region Vector2 rotation

                    // Only x and z of the transformed direction are kept, giving a heading in the
                    // ground plane.
                    Vector3 instanciedOrientation = globalTransform.MultiplyVector(info.Direction2D);

                    #endregion

                    #region Use scale (y)

                    // Example: for a matrix that only translates and rotates about Y, as
                    // GetGlobalTransformMatrix builds when the prefab has no start
                    // transformations, y is untouched, so an info.Scale of 1.5 gives scale3d.y of
                    // 1.5.
                    Vector3 scale3d = globalTransform.MultiplyVector(new Vector3(1f, info.Scale, 1f));

                    #endregion

                    InstanciedMeshHelpers.AddInstance(
                        technique.HxTechniqueGraphicData.InstanciedMeshHolders, meshBlock,
                        instanciedPosition, new Vector2(instanciedOrientation.x, instanciedOrientation.z), scale3d.y, info.MeshIndex);
                }
            }
        }
    }

    /// <summary>
    /// Appends one icon instance per InstancingIconInfos entry to the icon block, which is created
    /// on first use with its own capacity argument and per-instance layout. Only positions are
    /// transformed. Every icon gets the fixed orientation Vector2.right, and its texture coordinate
    /// and scales are passed unchanged.
    /// </summary>
    protected void AddIconInInstanciedMeshBlock(
        ref InstanciedMeshBlock iconMeshBlock,
        DecorationPrefabData prefabData, Matrix4x4 globalTransform)
    {
        var technique = WorldViewTechnique as DefaultWorldViewTechnique;

        if (prefabData.InstancingIconInfos != null && prefabData.InstancingIconInfos.Length > 0)
        {
            if (iconMeshBlock == null)
            {
                iconMeshBlock = technique.HxTechniqueGraphicData.InstanciedMeshHolders
                    .GetOrCreateInstanciedMeshBlock(0, 16777216ul, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
            }
            Vector2 instanciedOrientation = Vector2.right;
            for (int index = 0; index < prefabData.InstancingIconInfos.Length; ++index)
            {
                var info = prefabData.InstancingIconInfos[index];

                Vector3 instanciedPosition = globalTransform.MultiplyPoint(info.Position);

                InstanciedMeshHelpers.AddIconInstance(technique.HxTechniqueGraphicData.InstanciedMeshHolders, iconMeshBlock,
                    instanciedPosition, instanciedOrientation, info.TexCoord, info.WorldScale, info.TextureScale, info.MeshIndex, 0, 0);

            }
        }
    }
}
