/*
 * Draws resource-income markers over each tile of a world patch, plus a marker on the active
 * player's own city districts. Initialize builds a list of the patch's tile positions sorted by
 * region and finds the evaluator service. OnRegenerate records the evaluator's timestamps, then
 * evaluates and spawns markers in time-budgeted batches, yielding between batches.
 * OverrideDirtyFlag later compares those timestamps to decide when to regenerate again. Markers go
 * into two instanced mesh blocks when instancing is enabled, and into plain GameObjects otherwise.
 * Two static scratch buffers are shared by every instance of the renderer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Utilities.Maps;
using UnityEngine;

public class FidsPatchRenderer : DefaultBatchedPrimitivePatchRenderer
{
    /// <summary>
    /// The layer mask set here matches the mask that OnRegenerate passes when it requests its
    /// instanced mesh blocks.
    /// </summary>
    public FidsPatchRenderer() : base(33554432UL)
    {
        this.combinedMeshPrimitiveLayerMask = PrimitiveLayerMask.Fids;
    }

    public override void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        base.Initialize(parent, technique);
        IGameService service = Services.GetService<IGameService>();
        Cyrotor.Diagnostics.Assert(service != null);
        this.worldPositionSimulationEvaluatorService = service.Game.Services.GetService<IWorldPositionSimulationEvaluatorService>();
        Cyrotor.Diagnostics.Assert(this.worldPositionSimulationEvaluatorService != null);
        // The static caches are created by the first instance to initialize and reused by all
        // later ones. The value buffer holds 500 floats, which caps how many tile-by-resource
        // values one batch can return.
        if (FidsPatchRenderer.cacheForCoveredRegionIndex == null)
        {
            FidsPatchRenderer.cacheForCoveredRegionIndex = new List<short>();
            FidsPatchRenderer.cacheForEvaluationValues = new float[500];
        }
        // Tiles are listed in row-major order, starting from the patch's upper row and column,
        // before they are sorted.
        int tileCount = base.WorldPatch.ColumnHexaCount * base.WorldPatch.RowHexaCount;
        List<WorldPosition> list = new List<WorldPosition>(tileCount);
        for (int i = 0; i < base.WorldPatch.RowHexaCount; i++)
        {
            for (int j = 0; j < base.WorldPatch.ColumnHexaCount; j++)
            {
                list.Add(new WorldPosition(i + base.WorldPatch.UpperHexaRow, j + base.WorldPatch.UpperHexaColumn));
            }
        }
        // Sorting by region index groups the tiles of each region together. Batches in
        // OnRegenerate take consecutive slices of this array. The sort is not stable, so the order
        // of tiles within one region is not fixed.
        FidsPatchRenderer.CompareWorldPositionbyRegionIndex comparer = new FidsPatchRenderer.CompareWorldPositionbyRegionIndex(service.Game as Game);
        list.Sort(comparer);
        this.cacheForEvaluationPosition = list.ToArray();
    }

    public override void Unload()
    {
        // Clearing the covered regions makes the next OnRegenerate rebuild them, and makes
        // OverrideDirtyFlag skip its region checks until then.
        this.worldPositionSimulationEvaluatorService = null;
        this.coveredRegionIndex = null;
        this.coveredRegionEvaluationTime = null;
        base.Unload();
    }

    public override bool OverrideDirtyFlag(bool parPatchExplored, bool patchExplorationChanged, bool patchVisibilityChanged, bool patchTerrainTypeChanged)
    {
        bool result = false;
        // Region checks run only when the patch is explored and the covered regions have been
        // extracted. Otherwise only the base class decides.
        if (parPatchExplored && this.coveredRegionIndex != null)
        {
            // When the overall update time has not changed since the last regeneration, the
            // per-region and empire checks are skipped. Only a terrain-type change can then mark
            // the patch dirty here.
            if (!this.lastOverallEvaluationTime.Equals(this.worldPositionSimulationEvaluatorService.GetOverallUpdateTime()))
            {
                // The evaluator compares the covered regions against the per-region times that
                // OnRegenerate stored in coveredRegionEvaluationTime.
                bool ifSomethingChangedOnRegion = this.worldPositionSimulationEvaluatorService.GetIfSomethingChangedOnRegion(this.coveredRegionIndex, this.coveredRegionEvaluationTime);
                bool empireEvaluationChanged = !this.lastEmpireEvaluationTime.Equals(this.worldPositionSimulationEvaluatorService.GetLastEmpireUpdateTime());
                result |= (ifSomethingChangedOnRegion || empireEvaluationChanged);
            }
            result |= patchTerrainTypeChanged;
        }
        // The base flag is OR-ed in last, so this override can only add reasons to regenerate and
        // never suppresses the base class.
        result |= base.OverrideDirtyFlag(parPatchExplored, patchExplorationChanged, patchVisibilityChanged, patchTerrainTypeChanged);
        return result;
    }

    protected override IEnumerator OnRegenerate()
    {
        if (this.coveredRegionIndex == null)
        {
            this.ExtractCoveredRegionIndex();
        }
        Cyrotor.Diagnostics.Assert(this.coveredRegionIndex != null);
        Cyrotor.Diagnostics.Assert(this.coveredRegionEvaluationTime != null);
        // The timestamps are captured before spawning starts, so an evaluator update during the
        // yielding batches leaves the stored times older. The next OverrideDirtyFlag then sees a
        // change.
        this.worldPositionSimulationEvaluatorService.GetLastRegionUpdateTime(this.coveredRegionIndex, this.coveredRegionEvaluationTime);
        this.lastEmpireEvaluationTime = this.worldPositionSimulationEvaluatorService.GetLastEmpireUpdateTime();
        this.lastOverallEvaluationTime = this.worldPositionSimulationEvaluatorService.GetOverallUpdateTime();
        DefaultWorldViewTechnique worldViewTechnique = base.WorldViewTechnique as DefaultWorldViewTechnique;
        int upperHexaColumn = base.WorldPatch.UpperHexaColumn;
        int upperHexaRow = base.WorldPatch.UpperHexaRow;
        int columnHexaCount = base.WorldPatch.ColumnHexaCount;
        int rowHexaCount = base.WorldPatch.RowHexaCount;
        Vector3 absoluteWorldPosition2D = base.WorldPatch.AbsoluteWorldPosition2D;
        // Both blocks stay null when instancing is disabled. SpawnOnePrefab then instantiates
        // GameObjects instead.
        InstanciedMeshBlock meshBlock = null;
        InstanciedMeshBlock iconMeshBlock = null;
        if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
        {
            meshBlock = worldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, 33554432UL, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
            iconMeshBlock = worldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, 33554432UL, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
        }
        // The first batch covers one patch row (columnHexaCount tiles). Later batch sizes adapt to
        // the time measured per batch.
        int start = 0;
        int increment = columnHexaCount;
        int minimum = 2;
        // The maximum batch size keeps count times resource-name count within the 500-entry value
        // cache. With 5 resource names, a batch holds at most 100 tiles. Math.Max guards against
        // zero names.
        int maximum = FidsPatchRenderer.cacheForEvaluationValues.Length / Math.Max(1, this.worldPositionSimulationEvaluatorService.GetWorldPositionResourceNames().Length);
        // DateTime ticks are 100 ns, so 40000 ticks is a 4 ms budget per batch.
        const double ticksPerFrame = 40000d;
        double iterations = 1d;
        double accumulator = increment;
        while (true)
        {
            long pre = DateTime.Now.Ticks;
            // The last batch is trimmed to the tiles that remain.
            int count = Math.Min(increment, this.cacheForEvaluationPosition.Length - start);
            this.SpawnDecorationFromTerrainFidsBatched(start, count, meshBlock, iconMeshBlock, worldViewTechnique);
            start += increment;
            if (start >= this.cacheForEvaluationPosition.Length)
            {
                break;
            }
            long post = DateTime.Now.Ticks;
            // The rate estimate is how many tiles would fit in the budget at this batch's speed.
            // The next size is the running mean of the first row count and all estimates so far.
            // Example: a 10-tile first row gives accumulator 10. A 10-tile batch taking 20000
            // ticks adds 20, so the accumulator is 30 over 2 iterations and the next increment is
            // 15.
            accumulator += (count * ticksPerFrame / (post - pre));
            ++iterations;
            increment = (int)(accumulator / iterations);
            // The increment is clamped to the range from 2 up to the cache-derived maximum.
            if (increment > maximum)
            {
                increment = maximum;
            }
            if (increment < minimum)
            {
                increment = minimum;
            }
            // Yielding spreads the work over frames. The timing above measures only the batch just
            // spawned.
            yield return null;
        }
        IGameService service = Services.GetService<IGameService>();
        Cyrotor.Diagnostics.Assert(service != null);
        Game game = service.Game as Game;
        Cyrotor.Diagnostics.Assert(game != null);
        IPlayerControllerRepositoryService playerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
        Cyrotor.Diagnostics.Assert(playerControllerRepositoryService != null);
        Empire empire = null;
        // With no active player controller, empire stays null and the test below matches cities
        // whose Empire is null.
        if (playerControllerRepositoryService.ActivePlayerController != null)
        {
            empire = (playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
        }
        Map<Region> map = base.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Tables.Regions) as Map<Region>;
        // Each covered region is visited once, and only cities of the active empire are
        // considered. A district is drawn only if its position lies inside this patch's row and
        // column range, because a region can extend past the patch.
        for (int i = 0; i < this.coveredRegionIndex.Length; i++)
        {
            int index = this.coveredRegionIndex[i];
            Region region = map.Data[index];
            if (region.City != null && region.City.Empire == empire && region.City.Districts != null)
            {
                for (int j = 0; j < region.City.Districts.Count; j++)
                {
                    WorldPosition worldPosition = region.City.Districts[j].WorldPosition;
                    if (worldPosition.Row >= upperHexaRow && worldPosition.Row < upperHexaRow + rowHexaCount && worldPosition.Column >= upperHexaColumn && worldPosition.Column < upperHexaColumn + columnHexaCount)
                    {
                        Vector3 offsetFromPatch2D = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column) - absoluteWorldPosition2D;
                        this.SpawnOnePrefab(worldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.CityExploitationHexaData, offsetFromPatch2D, worldPosition.Row, worldPosition.Column, meshBlock, iconMeshBlock, worldViewTechnique, 0, 0);
                    }
                }
            }
        }
        // An empty block is handed back to the holder. A non-empty block is closed, sorted and
        // registered with the patch.
        if (meshBlock != null)
        {
            if (meshBlock.Empty)
            {
                worldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(meshBlock);
            }
            else
            {
                meshBlock.CloseAndSort();
                base.AddInstanciedMeshBlock(meshBlock, true);
            }
        }
        if (iconMeshBlock != null)
        {
            if  (iconMeshBlock.Empty)
            {
                worldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(iconMeshBlock);
            }
            else
            {
                iconMeshBlock.CloseAndSort();
                base.AddInstanciedMeshBlock(iconMeshBlock, true);
            }
        }
        // The base regeneration runs only after all markers have been spawned.
        yield return base.OnRegenerate();
    }

    /// <summary>
    /// Overwrites slot 0 of the sorted position array and evaluates that one tile, so the values
    /// for tile 0 start at index 0 of the value cache.
    /// </summary>
    protected void SpawnDecorationFromTerrainFids(Vector3 offset, int worldRow, int worldColumn, InstanciedMeshBlock meshBlock, InstanciedMeshBlock iconMeshBlock, DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        this.cacheForEvaluationPosition[0] = new WorldPosition(worldRow, worldColumn);
        this.worldPositionSimulationEvaluatorService.EvaluateWorldPositions(this.cacheForEvaluationPosition, 1, FidsPatchRenderer.cacheForEvaluationValues, 0);
        for (int i = 0; i < defaultWorldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.FidsIncomePrefabData.Length; i++)
        {
            float resourceValue = FidsPatchRenderer.cacheForEvaluationValues[i];
            int roundedValue = (int)Math.Round(resourceValue);
            if (resourceValue != 0f)
            {
                // The rounded value is offset by 99, clamped at zero and split into two bytes for
                // the icon's custom data. Example: 3 becomes 102, giving low byte 102 and high
                // byte 0. A value of -150 clamps to 0.
                int data = Math.Max(0, roundedValue + 99);
                byte lowByte = (byte)(data & 0xFF);
                byte highByte = (byte)((data & 0xFF00) >> 8);
                this.SpawnOnePrefab((roundedValue <= 0) ? defaultWorldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.NegativeFidsIncomePrefabData[i] : defaultWorldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.FidsIncomePrefabData[i], offset, worldRow, worldColumn, meshBlock, iconMeshBlock, defaultWorldViewTechnique, lowByte, highByte);
            }
        }
    }

    /// <summary>
    /// Evaluates count tiles starting at start in one call. The values land in the static cache in
    /// tile-major order with a stride of the resource-name count.
    /// </summary>
    protected void SpawnDecorationFromTerrainFidsBatched(int start, int count, InstanciedMeshBlock meshBlock, InstanciedMeshBlock iconMeshBlock, DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        this.worldPositionSimulationEvaluatorService.EvaluateWorldPositions(this.cacheForEvaluationPosition, count, FidsPatchRenderer.cacheForEvaluationValues, start);
        int resourceNameCount = this.worldPositionSimulationEvaluatorService.GetWorldPositionResourceNames().Length;
        for (int i = 0; i < count; i++)
        {
            int row = this.cacheForEvaluationPosition[start + i].Row;
            int column = this.cacheForEvaluationPosition[start + i].Column;
            Vector3 offset = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(row, column) - base.WorldPatch.AbsoluteWorldPosition2D;
            for (int j = 0; j < defaultWorldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.FidsIncomePrefabData.Length; j++)
            {
                // Only the first FidsIncomePrefabData.Length resources of each tile's stride are
                // read. Example: with stride 6, tile 2 resource 1 is at index 13.
                float resourceValue = FidsPatchRenderer.cacheForEvaluationValues[i * resourceNameCount + j];
                int roundedValue = (int)Math.Round(resourceValue);
                // Zero values spawn nothing. Values that round to zero or below use the negative
                // prefab table, so 0.3 rounds to 0 and still draws a negative marker.
                if (resourceValue != 0f)
                {
                    int data = Math.Max(0, roundedValue + 99);
                    byte lowByte = (byte)(data & 0xFF);
                    byte highByte = (byte)((data & 0xFF00) >> 8);
                    this.SpawnOnePrefab((roundedValue <= 0) ? defaultWorldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.NegativeFidsIncomePrefabData[j] : defaultWorldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.FidsIncomePrefabData[j], offset, row, column, meshBlock, iconMeshBlock, defaultWorldViewTechnique, lowByte, highByte);
                }
            }
        }
    }

    /// <summary>
    /// Places one marker prefab at a tile. Prefabs whose NotEmpty flag is false are skipped
    /// entirely.
    /// </summary>
    protected void SpawnOnePrefab(DecorationPrefabData prefabData, Vector3 offset, int worldRow, int worldColumn, InstanciedMeshBlock meshBlock, InstanciedMeshBlock iconMeshBlock, DefaultWorldViewTechnique defaultWorldViewTechnique, byte customData0, byte customData1)
    {
        if (!prefabData.NotEmpty)
        {
            return;
        }
        Matrix4x4 rootGameObjectMatrix = prefabData.RootGameObjectMatrix;
        // The patch's OffsetX and OffsetZ shift is applied on top of the tile offset before the
        // prefab's own root matrix.
        Matrix4x4 offsetMatrix = Matrix4x4.TRS(offset + new Vector3((float)base.OffsetX, 0f, (float)base.OffsetZ), Quaternion.identity, Vector3.one);
        rootGameObjectMatrix = offsetMatrix * rootGameObjectMatrix;
        // With instancing, the meshes and icons go into the shared blocks. Any mesh-less part of
        // the prefab is still instantiated as a GameObject, parented to the patch and registered
        // under its tile.
        if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
        {
            Cyrotor.Diagnostics.Assert(meshBlock != null);
            Cyrotor.Diagnostics.Assert(iconMeshBlock != null);
            this.AddMeshFromMeshFilterInInstanciedMeshBlock(meshBlock, prefabData, rootGameObjectMatrix);
            this.AddIconInInstanciedMeshBlock(iconMeshBlock, prefabData, rootGameObjectMatrix, customData0, customData1);
            if (prefabData.GameObjectWithoutMesh != null)
            {
                // The instance is parented first and then given a local position equal to the tile
                // offset, without the OffsetX and OffsetZ shift used for the instanced parts.
                GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(prefabData.GameObjectWithoutMesh);
                gameObject.transform.parent = base.WorldPatch.RootedTransform;
                gameObject.transform.position = Vector3.zero;
                gameObject.transform.localPosition = offset;
                gameObject.transform.localScale = Vector3.one;
                gameObject.transform.forward = new Vector3(1f, 0f, 0f);
                base.AddGameObject(worldRow, worldColumn, gameObject, true, PrimitiveLayerMask.Fids);
                return;
            }
        }
        else if (prefabData.NotEmpty)
        {
            // Without instancing the prefab is attached with its height at the terrain altitude
            // under the offset; the y term subtracts worldPoint.y after worldPoint.y already includes that altitude.
            Vector3 worldPoint = base.WorldPatch.RootedTransform.localToWorldMatrix.MultiplyPoint(offset);
            float altitudeFromAbsoluteWorldPosition = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(new Vector3(worldPoint.x, 0f, worldPoint.z));
            worldPoint.y += altitudeFromAbsoluteWorldPosition;
            GameObject go = UnityEngine.Object.Instantiate<GameObject>(prefabData.GameObject);
            base.AttachGameObjectAt(worldRow, worldColumn, go, offset + new Vector3(0f, altitudeFromAbsoluteWorldPosition - worldPoint.y, 0f), PrimitiveLayerMask.Fids, false);
        }
    }

    /// <summary>
    /// Adds one mesh instance per InstancingMeshInfo. Each position goes through the combined
    /// transform and is then raised by the terrain altitude sampled at its x and z.
    /// </summary>
    protected void AddMeshFromMeshFilterInInstanciedMeshBlock(InstanciedMeshBlock meshBlock, DecorationPrefabData prefabData, Matrix4x4 globalTransform)
    {
        Cyrotor.Diagnostics.Assert(meshBlock != null);
        DefaultWorldViewTechnique defaultWorldViewTechnique = base.WorldViewTechnique as DefaultWorldViewTechnique;
        if (prefabData.InstancingMeshInfos != null && prefabData.InstancingMeshInfos.Length > 0)
        {
            for (int i = 0; i < prefabData.InstancingMeshInfos.Length; i++)
            {
                DecorationPrefabData.InstancingMeshInfo instancingMeshInfo = prefabData.InstancingMeshInfos[i];
                Vector3 point = globalTransform.MultiplyPoint(instancingMeshInfo.Position);
                float altitudeFromAbsoluteWorldPosition = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(new Vector3(point.x, 0f, point.z));
                point.y += altitudeFromAbsoluteWorldPosition;
                // Only the x and z of the transformed direction are kept as the instance's 2D
                // forward.
                Vector3 direction = globalTransform.MultiplyVector(instancingMeshInfo.Direction2D);
                // The transformed (1, Scale, 1) vector carries the matrix's vertical scale. Only
                // its y component is used as the instance scale.
                Vector3 scale = globalTransform.MultiplyVector(new Vector3(1f, instancingMeshInfo.Scale, 1f));
                InstanciedMeshHelpers.AddInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, meshBlock, point, new Vector2(direction.x, direction.z), scale.y, instancingMeshInfo.MeshIndex);
            }
        }
    }

    /// <summary>
    /// Adds one icon instance per InstancingIconInfo, placed on the terrain the same way as the
    /// meshes. Every icon uses a fixed right-facing direction and carries the two custom bytes
    /// built from the resource value.
    /// </summary>
    protected void AddIconInInstanciedMeshBlock(InstanciedMeshBlock iconMeshBlock, DecorationPrefabData prefabData, Matrix4x4 globalTransform, byte customData0, byte customData1)
    {
        Cyrotor.Diagnostics.Assert(iconMeshBlock != null);
        DefaultWorldViewTechnique defaultWorldViewTechnique = base.WorldViewTechnique as DefaultWorldViewTechnique;
        if (prefabData.InstancingIconInfos != null && prefabData.InstancingIconInfos.Length > 0)
        {
            Vector2 direction2D = Vector2.right;
            for (int i = 0; i < prefabData.InstancingIconInfos.Length; i++)
            {
                DecorationPrefabData.InstancingIconInfo instancingIconInfo = prefabData.InstancingIconInfos[i];
                Vector3 point = globalTransform.MultiplyPoint(instancingIconInfo.Position);
                float altitudeFromAbsoluteWorldPosition = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(new Vector3(point.x, 0f, point.z));
                point.y += altitudeFromAbsoluteWorldPosition;
                InstanciedMeshHelpers.AddIconInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, iconMeshBlock, point, direction2D, instancingIconInfo.TexCoord, instancingIconInfo.WorldScale, instancingIconInfo.TextureScale, instancingIconInfo.MeshIndex, customData0, customData1);
            }
        }
    }

    /// <summary>
    /// Collects the distinct region indices under the patch's tiles, in row-major order of first
    /// appearance. It uses the shared static list as scratch: the list must be empty on entry and
    /// is cleared before returning. The Contains check is linear, which stays small because a patch
    /// covers few regions.
    /// </summary>
    private void ExtractCoveredRegionIndex()
    {
        GridMap<short> regionMap = base.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
        int upperHexaColumn = base.WorldPatch.UpperHexaColumn;
        int upperHexaRow = base.WorldPatch.UpperHexaRow;
        Cyrotor.Diagnostics.Assert(FidsPatchRenderer.cacheForCoveredRegionIndex != null);
        Cyrotor.Diagnostics.Assert(FidsPatchRenderer.cacheForCoveredRegionIndex.Count == 0);
        for (int i = 0; i < base.WorldPatch.RowHexaCount; i++)
        {
            int row = i + upperHexaRow;
            for (int j = 0; j < base.WorldPatch.ColumnHexaCount; j++)
            {
                int column = j + upperHexaColumn;
                short regionIndex = regionMap.GetValue(row, column);
                if (!FidsPatchRenderer.cacheForCoveredRegionIndex.Contains(regionIndex))
                {
                    FidsPatchRenderer.cacheForCoveredRegionIndex.Add(regionIndex);
                }
            }
        }
        this.coveredRegionIndex = FidsPatchRenderer.cacheForCoveredRegionIndex.ToArray();
        // One evaluation time per covered region, aligned by index with coveredRegionIndex. Each
        // starts at the default value until OnRegenerate fills it.
        this.coveredRegionEvaluationTime = new EvaluationTime[this.coveredRegionIndex.Length];
        for (int k = 0; k < this.coveredRegionEvaluationTime.Length; k++)
        {
            this.coveredRegionEvaluationTime[k] = default(EvaluationTime);
        }
        FidsPatchRenderer.cacheForCoveredRegionIndex.Clear();
    }

    /// <summary>
    /// A scratch list shared by all instances, held only during ExtractCoveredRegionIndex.
    /// </summary>
    private static List<short> cacheForCoveredRegionIndex;

    /// <summary>
    /// A shared 500-entry output buffer for the evaluator. Its values are valid only until the next
    /// evaluation call by any instance.
    /// </summary>
    private static float[] cacheForEvaluationValues;

    /// <summary>
    /// The patch's tile positions sorted by region index. The batched spawn reads consecutive
    /// slices of this array.
    /// </summary>
    private WorldPosition[] cacheForEvaluationPosition;

    private IWorldPositionSimulationEvaluatorService worldPositionSimulationEvaluatorService;

    /// <summary>
    /// The distinct region indices under this patch. It is null until the first regeneration, or
    /// after Unload.
    /// </summary>
    private short[] coveredRegionIndex;

    private EvaluationTime[] coveredRegionEvaluationTime;

    /// <summary>
    /// The empire and overall update times captured at the last regeneration, compared in
    /// OverrideDirtyFlag.
    /// </summary>
    private EvaluationTime lastEmpireEvaluationTime;

    private EvaluationTime lastOverallEvaluationTime;

    /// <summary>
    /// Orders world positions by the region index stored for them in the game's region grid map.
    /// </summary>
    private class CompareWorldPositionbyRegionIndex : Comparer<WorldPosition>
    {
        public CompareWorldPositionbyRegionIndex(Game game)
        {
            this.regions = (game.World.Atlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>);
        }

        public override int Compare(WorldPosition x, WorldPosition y)
        {
            short xRegionIndex = this.regions.GetValue<short>(x);
            short yRegionIndex = this.regions.GetValue<short>(y);
            return xRegionIndex.CompareTo(yRegionIndex);
        }

        private GridMap<short> regions;
    }
}
