/*
 * Builds the decoration layer of one world patch: vegetation, edge-of-the-world props, their icon
 * sprites and road pieces. These go into instanced mesh blocks, or are instantiated as game
 * objects when instancing is disabled. OnRegenerate runs as a coroutine. It first stamps every
 * road crossing the patch into a borrowed working array of road bits, then walks the patch hexa by
 * hexa, placing road pieces with SpawnRoadIFN before terrain decorations with
 * SpawnDecorationFromTerrainType. Both paths go through AddOptionDependantPrefabData, which writes
 * mesh and icon instances and filters each candidate through one of the two acceptance helper
 * structs. OverrideDirtyFlag compares road revisions and settings cached by the last OnRegenerate
 * to decide when the patch must be rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class HxVegetationPatchRenderer : DefaultBatchedPrimitivePatchRenderer {
   public HxVegetationPatchRenderer() : base(24ul) {

      // Tags the combined mesh output of the base renderer with the vegetation primitive layer.
      this.combinedMeshPrimitiveLayerMask = PrimitiveLayerMask.Vegetation;
   }

   public static StaticString DefaultTerrainTypeName = new StaticString("Undefined");

   /// <summary>
   /// Fetched lazily by the first OnRegenerate. While it is still null, OverrideDirtyFlag skips all
   /// road revision checks.
   /// </summary>
   private RoadRenderer roadRenderer = null;
   /// <summary>
   /// The road renderer's global revision as last seen. OverrideDirtyFlag only looks up this
   /// patch's own road revision when this global value has moved.
   /// </summary>
   private int roadRendererGlobalRevision = 0;
   /// <summary>
   /// This patch's road revision captured by the last OnRegenerate. OverrideDirtyFlag reads it but
   /// does not change it, so only a rebuild moves it forward.
   /// </summary>
   private int thisPatchRevision = 0;
   private bool disableRoadPacking = false;
   /// <summary>
   /// Snapshots of the four CustomTemporary graphics settings taken in OnRegenerate.
   /// OverrideDirtyFlag compares the live settings against these so that toggling any of them
   /// rebuilds the patch.
   /// </summary>
   private bool tmpBool0;
   private bool tmpBool1;
   private bool tmpBool2;
   private bool tmpBool3;

   /// <summary>
   /// Returns true when this patch must regenerate. That happens when its own roads changed, its
   /// terrain type changed, one of the four temporary settings differs from the last rebuild, or
   /// the base class asks for it. Because bool |= does not short-circuit, the base method is called
   /// on every pass, even when a road change was already found.
   /// </summary>
   public override bool OverrideDirtyFlag(bool parPatchExplored, bool patchExplorationChanged, bool patchVisibilityChanged, bool patchTerrainTypeChanged) {
      bool parDirtyFlags = true;
      bool roadRendererRevisionChanged = false;

      if (roadRenderer != null) {
         int tempRoadRendererGlobalRevision = roadRenderer.Revision;

         // The cheap global revision check gates the per-patch lookup. When nothing changed
         // anywhere, no patch info is read.
         if (tempRoadRendererGlobalRevision != this.roadRendererGlobalRevision) {
            // The global revision is stored even if this patch's roads turn out unchanged. A later
            // call then skips the lookup until the global revision moves again.
            this.roadRendererGlobalRevision = tempRoadRendererGlobalRevision;

            int index = roadRenderer.PatchIndex(this.WorldPatch.RowIndex, this.WorldPatch.ColumnIndex);
            int revision = roadRenderer.PatchInfos[index].Revision;

            // Only dirty this patch renderer when roads in the patch are dirty:
            roadRendererRevisionChanged |= (revision != this.thisPatchRevision);
         }
      }

      // A terrain type change forces a rebuild regardless of roads.
      roadRendererRevisionChanged |= patchTerrainTypeChanged;

      // DEBUG !!!
      if (tmpBool0 != GameManager.Preferences.GameGraphicSettings.CustomTemporary0 ||
         tmpBool1 != GameManager.Preferences.GameGraphicSettings.CustomTemporary1 ||
         tmpBool2 != GameManager.Preferences.GameGraphicSettings.CustomTemporary2 ||
         tmpBool3 != GameManager.Preferences.GameGraphicSettings.CustomTemporary3) {
         // parDirtyFlags is always true here, so any mismatch between a live setting and its
         // snapshot marks the patch dirty.
         roadRendererRevisionChanged |= parDirtyFlags;
      }

      // The base renderer's own dirty conditions are merged in last.
      roadRendererRevisionChanged |= base.OverrideDirtyFlag(parPatchExplored, patchExplorationChanged, patchVisibilityChanged, patchTerrainTypeChanged);
      return roadRendererRevisionChanged;
   }
   /// <summary>
   /// Coroutine that rebuilds every decoration of the patch and yields once per row, spreading the
   /// work across frames. It returns early without running the base regeneration when the terrain
   /// type mapping database or the anomaly definition table is empty. Before any placement it
   /// snapshots the settings and road revisions that OverrideDirtyFlag later compares against.
   /// </summary>
   protected override IEnumerator OnRegenerate() {
      Diagnostics.Assert(this.WorldViewTechnique != null);
      Diagnostics.Assert(this.WorldViewTechnique.WorldController != null);
      Diagnostics.Assert(this.WorldViewTechnique.WorldController.World != null);
      Diagnostics.Assert(this.WorldViewTechnique.WorldController.WorldAtlas != null);

      this.disableRoadPacking = GameManager.Preferences.GameGraphicSettings.DisableRoadPacking;

      // These snapshots must match what OverrideDirtyFlag reads. Otherwise every dirty check after
      // this rebuild would report a change.
      this.tmpBool0 = GameManager.Preferences.GameGraphicSettings.CustomTemporary0;
      this.tmpBool1 = GameManager.Preferences.GameGraphicSettings.CustomTemporary1;
      this.tmpBool2 = GameManager.Preferences.GameGraphicSettings.CustomTemporary2;
      this.tmpBool3 = GameManager.Preferences.GameGraphicSettings.CustomTemporary3;

      DefaultWorldViewTechnique worldViewTechniqueEx = this.WorldViewTechnique as DefaultWorldViewTechnique;

      // The road service is looked up once and kept for the lifetime of this renderer.
      if (this.roadRenderer == null) {
         this.roadRenderer = worldViewTechniqueEx.GetService<RoadRenderer>();
         Diagnostics.Assert(this.roadRenderer != null);

         if (this.roadRenderer == null) {
            Diagnostics.LogError("RoadRenderer == null!");
         }
      }

      Diagnostics.Assert(this.roadRenderer.Ready);

      // Records both revisions now, so changes made while this coroutine runs make the next dirty
      // check fire.
      this.roadRendererGlobalRevision = roadRenderer.Revision;

      int patchIndex = roadRenderer.PatchIndex(this.WorldPatch.RowIndex, this.WorldPatch.ColumnIndex);
      this.thisPatchRevision = roadRenderer.PatchInfos[patchIndex].Revision;

      IDatabase<TerrainTypeMapping> terrainTypeMappingDatabase = Databases.GetDatabase<global::TerrainTypeMapping>(true);
      // Without any terrain type mapping nothing can be placed, so the rebuild stops before
      // touching the road working array.
      if (terrainTypeMappingDatabase.GetValues().Length == 0) {
         yield break;
      }

      AbstractTerrainPatchRenderer patchRenderer = null;
      if (this.WorldPatch != null) {
         this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer);
      }

      List<AbstractTerrainPatchRenderer.Protection> protectionList = new List<AbstractTerrainPatchRenderer.Protection>();

      int worldPatchWorldHexaCol = this.WorldPatch.UpperHexaColumn;
      int worldPatchWorldHexaRow = this.WorldPatch.UpperHexaRow;

      // Per-hexa input maps from the world atlas. Terrain and anomaly maps hold one byte per hexa,
      // the height map holds signed levels, and the region map holds region indices.
      Cyrotor.Utilities.Maps.GridMap<byte> terrainTypeMap = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Terrain) as Cyrotor.Utilities.Maps.GridMap<byte>;
      Cyrotor.Utilities.Maps.GridMap<byte> anomaliesTypeMap = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Anomalies) as Cyrotor.Utilities.Maps.GridMap<byte>;
      Cyrotor.Utilities.Maps.Map<AnomalyTypeDefinition> anomaliesTypeDefinitions = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Tables.Anomalies) as Cyrotor.Utilities.Maps.Map<AnomalyTypeDefinition>;
      Cyrotor.Utilities.Maps.GridMap<byte> roadMap = null;
      Cyrotor.Utilities.Maps.GridMap<sbyte> heightMap = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Height) as Cyrotor.Utilities.Maps.GridMap<sbyte>;
      Cyrotor.Utilities.Maps.GridMap<short> regionMap = this.WorldViewTechnique.WorldController.RegionMap;
      bool displayDebugRoad = GameManager.Preferences.GameGraphicSettings.DisplayDebugRoad;
      // The debug road map is fetched only when the debug setting is on. Nothing below reads it.
      if (displayDebugRoad) {
         roadMap = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Debug0) as Cyrotor.Utilities.Maps.GridMap<byte>;
      }
      // An empty anomaly definition table also ends the rebuild early, before the working array is
      // borrowed.
      if (anomaliesTypeDefinitions == null || anomaliesTypeDefinitions.Data == null || anomaliesTypeDefinitions.Data.Length == 0) {
         yield break;
      }
      // The four blocks start null and are created on first use inside
      // AddOptionDependantPrefabData through ref parameters. Every later hexa then appends to the
      // same blocks.
      InstanciedMeshBlock vegetationMeshBlock = null;
      InstanciedMeshBlock edgesOfTheWorldMeshBlock = null;
      InstanciedMeshBlock iconMeshBlock = null;
      InstanciedMeshBlock edgesOfTheWorldIconMeshBlock = null;

      // One helper value is reused for all hexas, and its per-hexa fields are reset at the top of
      // each iteration. Turning a struct method into a delegate captures a boxed copy, so each
      // field must be set before instanceHelper.AcceptObject is passed on.
      AcceptVegetationObjectHelper instanceHelper = new AcceptVegetationObjectHelper(this.GlobalPositionningService);

      Diagnostics.Assert(worldViewTechniqueEx.WorldData.GenerationDatas != null);
      Diagnostics.Assert(worldViewTechniqueEx.WorldData.GenerationDatas.HeightPerLevel > 0.0f);
      // Converts height levels into world altitude for the per-terrain altitude window computed in
      // the hexa loop.
      float terrainHeightPerLevel = worldViewTechniqueEx.WorldData.GenerationDatas.HeightPerLevel;

      Diagnostics.Assert(this.roadRenderer != null);
      // The working array belongs to the road renderer and is handed back with
      // ReleasePatchWorkingArray after the loop. It may be longer than this patch needs.
      int[] patchRoadWorkingArray = this.roadRenderer.GetOrCreatePatchWorkingArray();
      Diagnostics.Assert(patchRoadWorkingArray != null);

      // The patch plus a one-hexa border on every side, so neighbours of edge hexas can be looked
      // up. For example, an 8 by 8 patch uses a 10 by 10 grid, which is 100 cells.
      int hexaCount = (this.WorldPatch.ColumnHexaCount + 2) * (this.WorldPatch.RowHexaCount + 2);
      Diagnostics.Assert(patchRoadWorkingArray.Length >= hexaCount);

      // Clear working array here only:
      for (int i = 0; i < hexaCount; i++) {
         // Only the part this patch uses is zeroed. Stale bits from a previous user would
         // otherwise connect roads that don't exist.
         patchRoadWorkingArray[i] = 0;
      }

      int patchInfoIndex = this.roadRenderer.PatchIndex(this.WorldPatch.RowIndex, this.WorldPatch.ColumnIndex);
      RoadRenderer.PatchInfo patchInfo = this.roadRenderer.PatchInfos[patchInfoIndex];
      // Each road in the patch gets its own bit of an int. Keeping the count under 31 keeps 1 << i
      // inside the positive range.
      Diagnostics.Assert(patchInfo.Roads.Count < 31);

      // Step one, mark all crossed hexa:
      int upperHexaRow = this.WorldPatch.UpperHexaRow - 1;
      // The origin is shifted one hexa up and left, so local index 0 is the border row or column
      // just outside the patch.
      int upperHexaColumn = this.WorldPatch.UpperHexaColumn - 1;
      int rowHexaCount = this.WorldPatch.RowHexaCount + 2;
      int columnHexaCount = this.WorldPatch.ColumnHexaCount + 2;
      int worldWidth = this.WorldViewTechnique.WorldController.WorldMapWidth;

      // For example, a hexa crossed by roads 0 and 2 ends up with mask 1 | 4 = 5. Road positions
      // outside the bordered grid are ignored.
      for (int i = 0, c0 = patchInfo.Roads.Count; i < c0; ++i) {
         int roadMask = 1 << i;
         Road road = patchInfo.Roads[i];
         for (int j = 0, c1 = road.WorldPositions.Length; j < c1; ++j) {
            WorldPosition worldPosition = road.WorldPositions[j];
            // Row and column become local to the bordered grid. Rows do not wrap, so an
            // out-of-range row is simply dropped by the bounds test below.
            int localHexaRow = worldPosition.Row - upperHexaRow; // [0..RowHexaCount + 1]
            int localHexaColumn = worldPosition.Column - upperHexaColumn; // [0..ColumnHexaCount + 1]

            // Handle wrapped columns of the world:
            if (localHexaColumn == worldWidth) {
               // For a patch at world column 0 the origin is -1, so a road on the last world
               // column (width 80, column 79) gives 79 - (-1) = 80, which is mapped to the left
               // border column 0.
               localHexaColumn = 0;
            } else if (localHexaColumn == columnHexaCount - 1 - worldWidth) {
               // For a patch touching the right edge, a road on world column 0 gives
               // columnHexaCount - 1 - worldWidth, which is mapped to the right border column.
               localHexaColumn = columnHexaCount - 1;
            }

            if (localHexaRow >= 0 && localHexaRow < rowHexaCount && localHexaColumn >= 0 && localHexaColumn < columnHexaCount) {
               // Row-major index into the bordered grid. SpawnRoadIFN uses the same layout to read
               // it back.
               int index = localHexaColumn + localHexaRow * columnHexaCount;
               patchRoadWorkingArray[index] |= roadMask;
            }
         }
      }

      // lastRegionIndex and roadLevel are carried across hexas by ref, so SpawnRoadIFN only
      // rescans a city when the region changes between consecutive hexas.
      short lastRegionIndex = -1;
      int roadLevel = 0;

      for (int row = 0; row < this.WorldPatch.RowHexaCount; ++row) {
         int globalRow = row + worldPatchWorldHexaRow;

         for (int col = 0; col < this.WorldPatch.ColumnHexaCount; ++col) {
            int globalCol = col + worldPatchWorldHexaCol;

            // Per-hexa filter state is reset first, so protection from the previous hexa does not
            // leak into this one.
            instanceHelper.ProtectionRadius = 0.0f;
            instanceHelper.RemoveFrontObject = false;

            sbyte height = heightMap.GetValue(globalRow, globalCol);


            int anomalyType = anomaliesTypeMap.GetValue(globalRow, globalCol);
            StaticString anomalyTypeName = StaticString.Empty;
            // Any anomaly type present in the definition table clears objects within 0.5 of the
            // hexa centre and enables the front-object cull.
            if (anomaliesTypeDefinitions.Data.TryGetValue(anomalyType, ref anomalyTypeName)) {
               instanceHelper.ProtectionRadius = 0.5f;
               instanceHelper.RemoveFrontObject = true;
            }


            int terrainType = terrainTypeMap.GetValue(globalRow, globalCol);

            int perimeterMask = 0;

            // The top row has no row + 1, so its perimeter mask stays zero.
            if (globalRow + 1 < heightMap.Height) {
               // Adding the map width before the modulo keeps column 0 non-negative. The row
               // parity picks which two columns of the next row touch this hexa.
               int neighbourCol = globalCol - 1 + globalRow % 2 + heightMap.Width;
               sbyte heightNE = heightMap.GetValue(globalRow + 1, neighbourCol % heightMap.Width);
               sbyte heightNW = heightMap.GetValue(globalRow + 1, (neighbourCol + 1) % heightMap.Width);
               // A bit is set when this hexa is at least two levels above that neighbour. For
               // example, height 5 against 3 gives 4 >= 5 false, so the bit is set; against 4 it
               // gives 5 >= 5, so the bit stays clear. Only bits 0x01 and 0x02 are ever produced
               // here.
               perimeterMask |= (heightNE + 1) >= height ? 0x00 : 0x02;
               perimeterMask |= (heightNW + 1) >= height ? 0x00 : 0x1;
            }

            // Asks the terrain patch renderer for protected areas at this hexa. The list is reused
            // and cleared after each use.
            patchRenderer.FillProtection(new WorldPosition(globalRow, globalCol), protectionList);

            if (protectionList.Count > 0) {
               // When protection exists, the first entry's radius replaces the anomaly radius set
               // above.
               instanceHelper.ProtectionRadius = protectionList[0].Value;
               instanceHelper.RemoveFrontObject = true;
               protectionList.Clear();
            }

            int neighbourMask = 0;
            // The terrain type byte selects the per-terrain graphic settings: pick masks, height
            // tolerance, road type index and decoration prefabs.
            HxTechniqueGraphicData.OneTerrainTypeGraphicData oneTerrainTypeGraphicData = worldViewTechniqueEx.HxTechniqueGraphicData.GetOneTerrainTypeGraphicDataFromGeometryIndex(terrainType);

            instanceHelper.PickMask = oneTerrainTypeGraphicData.PickMask;
            instanceHelper.IncludePickMask = oneTerrainTypeGraphicData.IncludePickMask;
            // The altitude window is the hexa height plus or minus the tolerance, in levels,
            // converted to world units. For example, height 3, tolerance 1 and 0.5 per level give
            // a window of 1.0 to 2.0.
            instanceHelper.MinAltitude = (height - oneTerrainTypeGraphicData.PickHeightTolerance) * terrainHeightPerLevel;
            instanceHelper.MaxAltitude = (height + oneTerrainTypeGraphicData.PickHeightTolerance) * terrainHeightPerLevel;

            // Roads are placed before decorations because the neighbour mask they return is needed
            // to keep vegetation off road segments.
            this.SpawnRoadIFN(globalRow, globalCol, out neighbourMask,
               worldViewTechniqueEx.HxTechniqueGraphicData.RoadLevelPerRoadType,
               oneTerrainTypeGraphicData.RoadIndex,
               ref lastRegionIndex, ref roadLevel, patchRoadWorkingArray,
               regionMap, heightMap, this.WorldViewTechnique.WorldController.World,
               ref vegetationMeshBlock, ref iconMeshBlock, worldViewTechniqueEx);


            // The connected road directions and the cliff edges feed the acceptance filter used
            // for this hexa's decorations.
            instanceHelper.RoadMask = neighbourMask;
            instanceHelper.PerimetreMask = perimeterMask;

            this.SpawnDecorationFromTerrainType(
               oneTerrainTypeGraphicData, globalRow, globalCol,
               instanceHelper.AcceptObject,
               ref vegetationMeshBlock, ref edgesOfTheWorldMeshBlock,
               ref iconMeshBlock, ref edgesOfTheWorldIconMeshBlock, worldViewTechniqueEx);

         }
         // Yields after each full row, so a large patch is built over several frames.
         yield return null;
      }

      // Handed back only after the last SpawnRoadIFN call, which still reads the array.
      this.roadRenderer.ReleasePatchWorkingArray(patchRoadWorkingArray);

      // Blocks that received no instance go back to the shared holders; non-empty ones are closed,
      // sorted and attached to this renderer. The same rule is applied to all four blocks.
      if (vegetationMeshBlock != null) {
         if (vegetationMeshBlock.Empty) {
            worldViewTechniqueEx.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(vegetationMeshBlock);
         } else {
            vegetationMeshBlock.CloseAndSort();
            this.AddInstanciedMeshBlock(vegetationMeshBlock, true);
         }
      }

      if (edgesOfTheWorldMeshBlock != null) {
         if (edgesOfTheWorldMeshBlock.Empty) {
            worldViewTechniqueEx.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(edgesOfTheWorldMeshBlock);
         } else {
            edgesOfTheWorldMeshBlock.CloseAndSort();
            this.AddInstanciedMeshBlock(edgesOfTheWorldMeshBlock, true);
         }
      }

      if (iconMeshBlock != null) {
         if (iconMeshBlock.Empty) {
            worldViewTechniqueEx.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(iconMeshBlock);
         } else {
            iconMeshBlock.CloseAndSort();
            this.AddInstanciedMeshBlock(iconMeshBlock, true);
         }
      }

      if (edgesOfTheWorldIconMeshBlock != null) {
         if (edgesOfTheWorldIconMeshBlock.Empty) {
            worldViewTechniqueEx.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(edgesOfTheWorldIconMeshBlock);
         } else {
            edgesOfTheWorldIconMeshBlock.CloseAndSort();
            this.AddInstanciedMeshBlock(edgesOfTheWorldIconMeshBlock, true);
         }
      }

      yield return base.OnRegenerate();

   }

   /// <summary>
   /// Places the vegetation and edge-of-the-world prefabs chosen for one hexa. Both choices use one
   /// position-derived random value, so a given hexa yields the same prefab on every rebuild.
   /// Vegetation goes to the vegetation and vegetation-icon blocks; edge-of-the-world meshes and
   /// icons are both tagged EdgesOfTheWorld but kept in separate blocks.
   /// </summary>
   protected void SpawnDecorationFromTerrainType(HxTechniqueGraphicData.OneTerrainTypeGraphicData oneTerrainTypeGraphicData,
      int worldRow, int worldColumn, DefaultBatchedPrimitivePatchRenderer.AcceptObjectDelegate acceptObjectDelegate,
      ref InstanciedMeshBlock vegetationMeshBlock, ref InstanciedMeshBlock edgesOfTheWorldMeshBlock, ref InstanciedMeshBlock iconMeshBlock, ref InstanciedMeshBlock edgesOfTheWorldIconMeshBlock, DefaultWorldViewTechnique defaultWorldViewTechnique) {
      if (oneTerrainTypeGraphicData == null) {
         return;
      }

      // Note the column, row argument order. SpawnRoadIFN passes the same order, so both draw the
      // same value for a hexa.
      int randomData = GetRandomValueFromWorldPos(worldColumn, worldRow);

      // Handle vegetation:
      DecorationPrefabData vegetationPrefabData = oneTerrainTypeGraphicData.GetVegetationPrefabData(randomData);

      // Handle edge of the world:
      DecorationPrefabData edgesOfTheWorldPrefabData = oneTerrainTypeGraphicData.GetEdgesOfTheWorldPrefabData(randomData);

      // Decorations are unrotated. The acceptance delegate built for this hexa decides which
      // individual instances survive.
      if (vegetationPrefabData.NotEmpty) {
         this.AddOptionDependantPrefabData(0.0f, worldRow, worldColumn, randomData,
            vegetationPrefabData, acceptObjectDelegate,
            PrimitiveLayerMask.Vegetation, ref vegetationMeshBlock, PrimitiveLayerMask.VegetationIcons, ref iconMeshBlock, defaultWorldViewTechnique,
            oneTerrainTypeGraphicData.PickMask, oneTerrainTypeGraphicData.IncludePickMask);
      }

      if (edgesOfTheWorldPrefabData.NotEmpty) {
         this.AddOptionDependantPrefabData(0.0f, worldRow, worldColumn, randomData,
            edgesOfTheWorldPrefabData, acceptObjectDelegate,
            PrimitiveLayerMask.EdgesOfTheWorld, ref edgesOfTheWorldMeshBlock, PrimitiveLayerMask.EdgesOfTheWorld, ref edgesOfTheWorldIconMeshBlock, defaultWorldViewTechnique,
            oneTerrainTypeGraphicData.PickMask, oneTerrainTypeGraphicData.IncludePickMask);
      }

   }


   /// <summary>
   /// Places the road piece for one hexa whose cell in the working array has any road bit set;
   /// other hexas return with neighbourMask 0. Bit i of neighbourMask is set when neighbour i
   /// shares a road bit and lies within one height level. That mask then picks a straight, curved,
   /// half, crossroad or roundabout prefab, rotated to match. lastHexaRegionIndex and roadLevel are
   /// a cache carried across calls by the caller.
   /// </summary>
   protected void SpawnRoadIFN(int worldRow, int worldColumn, out int neighbourMask, int roadLevelPerRoadType, int roadTypeIndex,
      ref short lastHexaRegionIndex, ref int roadLevel, int[] patchRoadWorkingArray,
      Cyrotor.Utilities.Maps.GridMap<short> regionMap, Cyrotor.Utilities.Maps.GridMap<sbyte> heightMap, World world, ref InstanciedMeshBlock meshBlock, ref InstanciedMeshBlock iconMeshBlock,
      DefaultWorldViewTechnique defaultWorldViewTechnique) {

      Diagnostics.Assert(patchRoadWorkingArray != null);
      Diagnostics.Assert(patchRoadWorkingArray.Length >= (this.WorldPatch.ColumnHexaCount + 2) * (this.WorldPatch.RowHexaCount + 2));

      // The out value must be set before any early exit, since the caller feeds it into the
      // vegetation filter.
      neighbourMask = 0;

      // Idx = [0..RowHexaCount + 1, 0..ColumnHexaCount + 1] (inclusive)
      int patchUpperRow = this.WorldPatch.UpperHexaRow - 1;
      int patchUpperColumn = this.WorldPatch.UpperHexaColumn - 1;
      int localRow = worldRow - patchUpperRow; // [0..RowHexaCount + 1]
      int localColumn = worldColumn - patchUpperColumn; // [0..ColumnHexaCount + 1]
      // Same bordered row-major layout as the stamping loop in OnRegenerate.
      int mask = patchRoadWorkingArray[localColumn + localRow * (this.WorldPatch.ColumnHexaCount + 2)];

      if (mask != 0) {
         short hexaRegionIndex = regionMap.GetValue(worldRow, worldColumn);
         // The city scan runs only when the region differs from the previous road hexa's region.
         // Otherwise the cached roadLevel is reused.
         if (hexaRegionIndex != lastHexaRegionIndex) {
            Region hexaRegion = world.Regions[hexaRegionIndex];
            roadLevel = 0;

            if (hexaRegion.City != null) {
               for (int j = 0; j < hexaRegion.City.CityImprovements.Count; j++) {
                  // A city with this improvement upgrades its region's roads to level 1; every
                  // other region, including one without a city, stays at level 0.
                  if (hexaRegion.City.CityImprovements[j].CityImprovementDefinition.Name == "CityImprovementRoads") {
                     roadLevel = 1;
                     break;
                  }
               }
            }
            lastHexaRegionIndex = hexaRegionIndex;
         }

         // The level must fit inside one road type's run of prefab slots, because it is added to
         // the type's base index below.
         Diagnostics.Assert(roadLevel < roadLevelPerRoadType);

         int terrainHeight = heightMap.GetValue(worldRow, worldColumn);

         int randomData = GetRandomValueFromWorldPos(worldColumn, worldRow);

         for (int index = 0; index < 6; ++index) {

            // Get the neighbour Idx
            WorldPosition worldPosition = WorldPosition.GetNeighbourTile(new WorldPosition(worldRow, worldColumn), (WorldOrientation)index, 1);
            // Converts the raw neighbour into a position constrained to the world. Positions that
            // come back invalid are skipped and leave their bit clear.
            worldPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(worldPosition);

            if (worldPosition.IsValid) {
               sbyte neighbourHeight = heightMap.GetValue(worldPosition.Row, worldPosition.Column);
               // The height difference is measured in levels, so the plus or minus one limit below
               // means at most one level of slope.
               int deltaAltitude = terrainHeight - neighbourHeight;

               // A wrapped column is sent to the opposite border column, matching how the stamping
               // loop stored wrapped roads: left of the grid maps to ColumnHexaCount + 1, right of
               // it maps to 0.
               int localNeighourRow = worldPosition.Row - patchUpperRow;
               int localNeighbourColumn = worldPosition.Column - patchUpperColumn;

               // [0..ColumnHexaCount + 1] (not for row)
               if (localNeighbourColumn < 0) {
                  Diagnostics.Assert(worldPosition.Column == 0);
                  localNeighbourColumn = this.WorldPatch.ColumnHexaCount + 1;
               } else if (localNeighbourColumn > this.WorldPatch.ColumnHexaCount + 1) {
                  localNeighbourColumn = 0;
               }

               Diagnostics.Assert(localNeighourRow >= 0);
               Diagnostics.Assert(localNeighbourColumn >= 0);
               Diagnostics.Assert(localNeighourRow < this.WorldPatch.RowHexaCount + 2);
               Diagnostics.Assert(localNeighbourColumn < this.WorldPatch.ColumnHexaCount + 2);

               // Two hexas connect only if they share at least one road bit. For example, mask 5
               // (roads 0 and 2) and neighbour mask 4 share road 2; with heights 3 and 2, the
               // difference of 1 is accepted.
               int neighbourRoadMask = patchRoadWorkingArray[localNeighbourColumn + localNeighourRow * (this.WorldPatch.ColumnHexaCount + 2)];

               // Only connect if the level difference is acceptable
               if ((neighbourRoadMask & mask) != 0 && deltaAltitude >= -1 && deltaAltitude <= 1) {
                  neighbourMask |= 0x01 << index;
               }
            }
         }
         // Each road type owns roadLevelPerRoadType consecutive slots. For example, type 2 with 2
         // levels per type at level 1 gives index 5.
         int roadDecorationIndex = roadTypeIndex * roadLevelPerRoadType + roadLevel;
         HxTechniqueGraphicData.RoadGraphicData packedRoadGraphicData = null;

         if (packedRoadGraphicData == null) {
            packedRoadGraphicData = defaultWorldViewTechnique.HxTechniqueGraphicData.PackedRoadGraphicDatas[roadDecorationIndex];
         }
         // Both masks combine the water and hole bits, so bridge pieces may rest over water or
         // holes.
         int pickMask = Hx.Geometry.WorldMeshes.EncodingValues.PickMaskWater | Hx.Geometry.WorldMeshes.EncodingValues.PickMaskHole;
         int includePickMask = Hx.Geometry.WorldMeshes.EncodingValues.PickMaskWater | Hx.Geometry.WorldMeshes.EncodingValues.PickMaskHole;
         bool found = false;

         // Road pieces read their altitude from a radius-based probe rather than the vegetation
         // filter, so they are never culled by protection or cliff tests.
         AcceptBridgeObjectHelper acceptBridgeObjectHelper = new AcceptBridgeObjectHelper(this.GlobalPositionningService);
         acceptBridgeObjectHelper.PickMask = includePickMask;
         acceptBridgeObjectHelper.Radius = 0.07f; // baby feet dist from center

         for (int neighbour = 0; neighbour < 6; ++neighbour) {
            // To rotate based on angle
            float rotation = 180 - 60.0f * neighbour;
            // Each neighbour is tried as the reference direction. The rotation for neighbour k is
            // 180 - 60k degrees, so neighbour 0 gives 180 and neighbour 2 gives 60. For example,
            // bits 1 and 3 (mask 10) fail every pattern for neighbour 0 and match the 120 curve at
            // neighbour 1, giving rotation 120. If the matched prefab is empty, the search goes on
            // with the next reference direction.
            if (neighbourMask == (0x1 << neighbour)) {
               // Handle Half road
               DecorationPrefabData decorationPrefabData = packedRoadGraphicData.HalfRoad;
               if (decorationPrefabData.NotEmpty) {
                  this.AddOptionDependantPrefabData(rotation, worldRow, worldColumn, randomData,
                     decorationPrefabData, acceptBridgeObjectHelper.AcceptObject,
                     PrimitiveLayerMask.Vegetation, ref meshBlock, PrimitiveLayerMask.VegetationIcons, ref iconMeshBlock, defaultWorldViewTechnique,
                     includePickMask, pickMask);
                  found = true;
                  break;
               }
            } else if (neighbourMask == ((0x1 << neighbour) | (0x1 << ((neighbour + 3) % 6)))) {
               // Road at 180
               DecorationPrefabData decorationPrefabData = packedRoadGraphicData.Road180;
               if (decorationPrefabData.NotEmpty) {
                  this.AddOptionDependantPrefabData(rotation, worldRow, worldColumn, randomData,
                     decorationPrefabData, acceptBridgeObjectHelper.AcceptObject,
                     PrimitiveLayerMask.Vegetation, ref meshBlock, PrimitiveLayerMask.VegetationIcons, ref iconMeshBlock, defaultWorldViewTechnique,
                     includePickMask, pickMask);
                  found = true;
                  break;
               }
            } else if (neighbourMask == ((0x1 << neighbour) | (0x1 << ((neighbour + 2) % 6)))) {
               // Road at 120
               DecorationPrefabData decorationPrefabData = packedRoadGraphicData.Road120;
               if (decorationPrefabData.NotEmpty) {
                  this.AddOptionDependantPrefabData(rotation, worldRow, worldColumn, randomData,
                     decorationPrefabData, acceptBridgeObjectHelper.AcceptObject,
                     PrimitiveLayerMask.Vegetation, ref meshBlock, PrimitiveLayerMask.VegetationIcons, ref iconMeshBlock, defaultWorldViewTechnique,
                     includePickMask, pickMask);
                  found = true;
                  break;
               }
            } else if (neighbourMask == ((0x1 << neighbour) | (0x1 << ((neighbour + 1) % 6)))) {
               // Road at 60
               DecorationPrefabData decorationPrefabData = packedRoadGraphicData.Road60;
               if (decorationPrefabData.NotEmpty) {
                  this.AddOptionDependantPrefabData(rotation, worldRow, worldColumn, randomData,
                     decorationPrefabData, acceptBridgeObjectHelper.AcceptObject,
                     PrimitiveLayerMask.Vegetation, ref meshBlock, PrimitiveLayerMask.VegetationIcons, ref iconMeshBlock, defaultWorldViewTechnique,
                     includePickMask, pickMask);
                  found = true;
                  break;
               }
            } else if (neighbourMask == ((0x1 << neighbour) | (0x1 << ((neighbour + 2) % 6)) | (0x1 << ((neighbour + 4) % 6)))) {
               // Crossroad at 120:240
               DecorationPrefabData decorationPrefabData = packedRoadGraphicData.Cross120And240;
               if (decorationPrefabData.NotEmpty) {
                  this.AddOptionDependantPrefabData(rotation, worldRow, worldColumn, randomData,
                     decorationPrefabData, acceptBridgeObjectHelper.AcceptObject,
                     PrimitiveLayerMask.Vegetation, ref meshBlock, PrimitiveLayerMask.VegetationIcons, ref iconMeshBlock, defaultWorldViewTechnique,
                     includePickMask, pickMask);
                  found = true;
                  break;
               }
            } else if (neighbourMask == ((0x1 << neighbour) | (0x1 << ((neighbour + 2) % 6)) | (0x1 << ((neighbour + 3) % 6)))) {
               // Crossroad at 120:180
               DecorationPrefabData decorationPrefabData = packedRoadGraphicData.Cross120And180;
               if (decorationPrefabData.NotEmpty) {
                  this.AddOptionDependantPrefabData(rotation, worldRow, worldColumn, randomData,
                     decorationPrefabData, acceptBridgeObjectHelper.AcceptObject,
                     PrimitiveLayerMask.Vegetation, ref meshBlock, PrimitiveLayerMask.VegetationIcons, ref iconMeshBlock, defaultWorldViewTechnique,
                     includePickMask, pickMask);
                  found = true;
                  break;
               }
            } else if (neighbourMask == ((0x1 << neighbour) | (0x1 << ((neighbour + 3) % 6)) | (0x1 << ((neighbour + 4) % 6)))) {
               // Crossroad at 180:240
               DecorationPrefabData decorationPrefabData = packedRoadGraphicData.Cross180And240;
               if (decorationPrefabData.NotEmpty) {
                  this.AddOptionDependantPrefabData(rotation, worldRow, worldColumn, randomData,
                     decorationPrefabData, acceptBridgeObjectHelper.AcceptObject,
                     PrimitiveLayerMask.Vegetation, ref meshBlock, PrimitiveLayerMask.VegetationIcons, ref iconMeshBlock, defaultWorldViewTechnique,
                     includePickMask, pickMask);
                  found = true;
                  break;
               }
            }
         }
         // Reached when no single pattern matched with a non-empty prefab. That covers four or
         // more connections, a mask of 0, and shapes whose prefabs are empty. The roundabout is
         // drawn unrotated, with a half road for each connected direction; with a mask of 0 only
         // the roundabout appears.
         if (!found) {
            // Take the round about:
            DecorationPrefabData decorationPrefabData = packedRoadGraphicData.RoundAbout;
            this.AddOptionDependantPrefabData(0.0f, worldRow, worldColumn, randomData,
               decorationPrefabData, acceptBridgeObjectHelper.AcceptObject,
               PrimitiveLayerMask.Vegetation, ref meshBlock, PrimitiveLayerMask.VegetationIcons, ref iconMeshBlock, defaultWorldViewTechnique,
               includePickMask, pickMask);
            for (int neighbour = 0; neighbour < 6; ++neighbour) {
               // To rotate based on angle
               float rotation = 180 - 60.0f * neighbour;
               if ((neighbourMask & (0x1 << neighbour)) != 0) {
                  decorationPrefabData = packedRoadGraphicData.HalfRoad;

                  this.AddOptionDependantPrefabData(rotation, worldRow, worldColumn, randomData,
                     decorationPrefabData, acceptBridgeObjectHelper.AcceptObject,
                     PrimitiveLayerMask.Vegetation, ref meshBlock, PrimitiveLayerMask.VegetationIcons, ref iconMeshBlock, defaultWorldViewTechnique,
                     includePickMask, pickMask);
               }
            }
         }
      }

   }

   /// <summary>
   /// Adds one prefab at a hexa with a yaw rotation in degrees. The mesh and icon blocks are
   /// created lazily through the ref parameters and reused by later calls. Without instancing, a
   /// full copy of the prefab's game object is instantiated and attached instead. An empty prefab
   /// adds nothing and creates no block.
   /// </summary>
   protected void AddOptionDependantPrefabData(float rotation, int worldRow, int worldColumn, int randomData, DecorationPrefabData prefabData,
      DefaultBatchedPrimitivePatchRenderer.AcceptObjectDelegate acceptObjectDelegate, PrimitiveLayerMask meshLayerMask, ref InstanciedMeshBlock meshBlock, PrimitiveLayerMask iconMeshBlockLayerMask, ref InstanciedMeshBlock iconMeshBlock, DefaultWorldViewTechnique defaultWorldViewTechnique,
      int pickMask, int includePickMask) {

      if (!prefabData.NotEmpty) {
         return;
      }

      // The instance position is made relative to the patch origin, because the blocks and
      // attached objects are stored in patch space.
      Vector3 worldPosition = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(worldRow, worldColumn);
      Vector3 posInPatch = worldPosition - this.WorldPatch.AbsoluteWorldPosition2D;

      if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing) {
         // Both blocks are created together, even if the prefab has no icons. OnRegenerate later
         // returns any block that stayed empty.
         if (meshBlock == null) {
            meshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)meshLayerMask, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
         }
         if (iconMeshBlock == null) {
            iconMeshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)iconMeshBlockLayerMask, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
         }
         Diagnostics.Assert(meshBlock != null);
         Diagnostics.Assert(iconMeshBlock != null);

         // The random value lets the transform vary per hexa while staying the same across
         // rebuilds.
         Matrix4x4 globalTransform = this.GetGlobalTransformMatrix(randomData, prefabData, Matrix4x4.identity, posInPatch, rotation);

         // Meshes are filtered by the caller's acceptance delegate.
         AddMeshFromMeshFilterInInstanciedMeshBlock(meshBlock, prefabData, globalTransform, acceptObjectDelegate, pickMask, includePickMask);

         // Icons get no delegate, so they only follow the ground probe with pickMask; int.MaxValue
         // is passed as the include mask.
         AddIconInInstanciedMeshBlock(iconMeshBlock, prefabData, globalTransform, null, pickMask, int.MaxValue);

         // Parts of a prefab that have no mesh still need a real object, placed at the ground
         // altitude under the hexa centre. A zero rotation is passed as Vector3.zero.
         if (prefabData.GameObjectWithoutMesh != null) {
            float worldAltitude = this.GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(worldPosition);
            Vector3 worldPositionInPatch = new Vector3(posInPatch.x, worldAltitude, posInPatch.z);
            this.AddGameObjectWithoutMeshIFN(worldRow, worldColumn, rotation == 0 ? Vector3.zero : new Vector3(0.0f, rotation, 0.0f), prefabData, worldPositionInPatch, meshLayerMask);
         }
      } else {
         if (prefabData.NotEmpty) {
            // Temporary instantiate the decoration gameObject:
            float worldAltitude = this.GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(worldPosition);
            Vector3 worldPositionInPatch = new Vector3(posInPatch.x, worldAltitude, posInPatch.z);

            // A rotation of 0 gives the identity quaternion, so unrotated decorations keep the
            // prefab's orientation.
            GameObject gameObject = GameObject.Instantiate(prefabData.GameObject);
            gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, rotation, 0));

            this.AttachGameObjectAt(worldRow, worldColumn, gameObject, worldPositionInPatch, meshLayerMask, false);
         }
      }
   }

   /// <summary>
   /// Adds one instance per instancing mesh entry of the prefab, each moved by the global transform
   /// and lifted to the ground altitude. Each entry is kept only if the acceptance delegate accepts
   /// it or, when no delegate is given, the ground probe succeeds and its info shares a bit with
   /// includePickMask.
   /// </summary>
   protected void AddMeshFromMeshFilterInInstanciedMeshBlock(InstanciedMeshBlock meshBlock, DecorationPrefabData prefabData, Matrix4x4 globalTransform, AcceptObjectDelegate acceptObjectDelegate, int pickMask, int includePickMask) {
      Diagnostics.Assert(meshBlock != null);

      DefaultWorldViewTechnique worldViewTechniqueEx = this.WorldViewTechnique as DefaultWorldViewTechnique;

      // A prefab with no instancing meshes adds nothing here.
      if (prefabData.InstancingMeshInfos != null && prefabData.InstancingMeshInfos.Length > 0) {
         for (int i = 0; i < prefabData.InstancingMeshInfos.Length; ++i) {
            DecorationPrefabData.InstancingMeshInfo instancingMeshInfo = prefabData.InstancingMeshInfos[i];

            // The probe position is the transformed local offset of this entry, so each sub-mesh
            // is tested where it will actually stand.
            Vector3 worldPosition = globalTransform.MultiplyPoint(instancingMeshInfo.Position);
            float worldAltitude = 0.0f;

            if (acceptObjectDelegate != null) {
               if (!acceptObjectDelegate.Invoke(globalTransform, instancingMeshInfo.Position, worldPosition, out worldAltitude)) {
                  continue;
               }
            } else {
               // Fallback acceptance: the pick at this position must succeed and report at least
               // one bit in includePickMask.
               int info = 0;
               bool succeed = this.GlobalPositionningService.GetWorldInfoFromAbsoluteWorldPosition(worldPosition, pickMask, false, ref worldAltitude, ref info);
               if (!succeed) {
                  continue;
               }

               if ((info & includePickMask) == 0) {
                  continue;
               }
            }

            // The accepted altitude is added to the transformed height, so any vertical offset
            // baked into the prefab is kept.
            worldPosition.y = worldPosition.y + worldAltitude;

            // MultiplyVector applies rotation and scale without translation, so the stored
            // direction turns with the prefab.
            Vector3 worldDirection = globalTransform.MultiplyVector(instancingMeshInfo.Direction2D);
            // Only the y component is used as the uniform instance scale. It combines the entry's
            // scale with the transform's vertical scale.
            Vector3 globalScale = globalTransform.MultiplyVector(new Vector3(1.0f, instancingMeshInfo.Scale, 1.0f));

            InstanciedMeshHelpers.AddInstance(worldViewTechniqueEx.HxTechniqueGraphicData.InstanciedMeshHolders, meshBlock,
               worldPosition, new Vector2(worldDirection.x, worldDirection.z), globalScale.y, instancingMeshInfo.MeshIndex);
         }
      }
   }

   /// <summary>
   /// Adds one billboard icon per instancing icon entry of the prefab. The position comes from the
   /// global transform, and the altitude comes from the delegate or, without one, from a ground
   /// probe at the icon's x and z with the height zeroed.
   /// </summary>
   protected void AddIconInInstanciedMeshBlock(InstanciedMeshBlock iconMeshBlock, DecorationPrefabData prefabData, Matrix4x4 globalTransform, AcceptObjectDelegate acceptObjectDelegate, int pickMask, int includePickMask) {
      Diagnostics.Assert(iconMeshBlock != null);

      DefaultWorldViewTechnique worldViewTechniqueEx = this.WorldViewTechnique as DefaultWorldViewTechnique;

      if (prefabData.InstancingIconInfos != null && prefabData.InstancingIconInfos.Length > 0) {
         // Every icon shares the same fixed direction; unlike meshes, icons do not turn with the
         // prefab.
         Vector2 worldDirection = Vector2.right;
         for (int i = 0; i < prefabData.InstancingIconInfos.Length; ++i) {
            DecorationPrefabData.InstancingIconInfo instancingIconInfo = prefabData.InstancingIconInfos[i];

            Vector3 worldPosition = globalTransform.MultiplyPoint(instancingIconInfo.Position);
            float worldAltitude = 0.0f;

            // When the delegate rejects an entry, only that icon is skipped; the rest are still
            // added.
            if (acceptObjectDelegate != null) {
               if (!acceptObjectDelegate.Invoke(globalTransform, instancingIconInfo.Position, worldPosition, out worldAltitude)) {
                  continue;
               }
            } else {
               int info = 0;
               bool succeed = this.GlobalPositionningService.GetWorldInfoFromAbsoluteWorldPosition(new Vector3(worldPosition.x, 0.0f, worldPosition.z), pickMask, false, ref worldAltitude, ref info);
            }

            // The probed altitude is added to the transformed height, just as for meshes.
            worldPosition.y = worldPosition.y + worldAltitude;

            InstanciedMeshHelpers.AddIconInstance(worldViewTechniqueEx.HxTechniqueGraphicData.InstanciedMeshHolders, iconMeshBlock, worldPosition, worldDirection,
               instancingIconInfo.TexCoord, instancingIconInfo.WorldScale, instancingIconInfo.TextureScale, instancingIconInfo.MeshIndex, 0, 0);
         }
      }
   }

   /// <summary>
   /// Per-hexa acceptance filter for vegetation and edge-of-the-world instances. OnRegenerate fills
   /// it for each hexa. Its AcceptObject rejects instances inside the protection radius, close to a
   /// connected road direction, in the front wedge when enabled, or off the allowed pick mask or
   /// altitude window, and it narrows that window near cliff edges.
   /// </summary>
   private struct AcceptVegetationObjectHelper {
      public IGlobalPositionningService GlobalPositionningService;
      public float ProtectionRadius;
      public bool RemoveFrontObject;
      public float MinAltitude;
      public float MaxAltitude;
      public int RoadMask;
      public int PerimetreMask;
      public int PickMask;
      public int IncludePickMask;

      /// <summary>
      /// The defaults accept everything: no protection, no road or perimeter mask, all pick bits,
      /// and an unbounded altitude window.
      /// </summary>
      public AcceptVegetationObjectHelper(IGlobalPositionningService globalPositionningService) {
         this.GlobalPositionningService = globalPositionningService;
         this.ProtectionRadius = 0.0f;
         this.RemoveFrontObject = false;
         this.RoadMask = 0;
         this.PerimetreMask = 0;
         this.PickMask = int.MaxValue;
         this.IncludePickMask = int.MaxValue;
         this.MinAltitude = float.MinValue;
         this.MaxAltitude = float.MaxValue;
      }

      /// <summary>
      /// Returns whether one instance may be placed and, if so, its ground altitude. translation is
      /// the instance offset in prefab space, and absoluteWorldPosition is where it lands. The
      /// checks run from cheapest to the world probe, and each rejection sets resultAltitude to
      /// zero.
      /// </summary>
      public bool AcceptObject(Matrix4x4 containerLocalToWorldMatrix, Vector3 translation, Vector3 absoluteWorldPosition, out float resultAltitude) {
         // MultiplyVector drops the translation, giving the instance offset from the hexa centre
         // in world-aligned axes. Only x and z are used below.
         Vector4 instanceLocalPositionInWorldAlignedPatch = containerLocalToWorldMatrix.MultiplyVector(translation);

         // Compares squared lengths, so no square root is needed. For example, radius 0.5 and
         // offset (0.3, 0, 0.3) give 0.18 < 0.25, so the instance is rejected.
         if (translation.sqrMagnitude < this.ProtectionRadius * this.ProtectionRadius) {
            // This instance is inside the protection radius
            resultAltitude = 0.0f;
            return false;
         }

         // Bit i of the road mask stands for a unit segment from the hexa centre. The segment
         // starts at (1, 0) and turns by 60 degrees per step.
         if (this.RoadMask != 0) {
            // n0 and n1 are the rows of a 60 degree rotation matrix, so the two dot products below
            // rotate dir by 60 degrees.
            Hx.Geometry.Vector2 n0 = new Hx.Geometry.Vector2(+0.5f, -0.8660254f);
            Hx.Geometry.Vector2 n1 = new Hx.Geometry.Vector2(-n0.Y, +n0.X);
            // Iterate on all the protection hexa:
            Hx.Geometry.Vector2 dir = new Hx.Geometry.Vector2(1.0f, 0.0f);

            Hx.Geometry.Vector2 p = new Hx.Geometry.Vector2(instanceLocalPositionInWorldAlignedPatch.x, instanceLocalPositionInWorldAlignedPatch.z);

            for (int index = 0; index < 6; ++index) {

               // Add a new direction:
               Hx.Geometry.Vector2 q = new Hx.Geometry.Vector2(Hx.Geometry.Vector2.Dot(dir, n0), Hx.Geometry.Vector2.Dot(dir, n1));

               if ((0x01 << index & this.RoadMask) != 0) {
                  // Instances closer than 0.2 to a connected road segment are rejected. For
                  // example, (0.5, 0.1) lies 0.1 from the segment at bit 0.
                  float distance = Hx.Geometry.MathHelper.DistancePointSegment(p, Hx.Geometry.Vector2.Zero, dir);
                  if (distance < 0.2) {
                     resultAltitude = 0.0f;
                     return false;
                  }
               }

               // The next direction is computed before the bit test, so the rotation advances even
               // for directions without a road.
               dir = q;
            }
         }

         float localMinAltitude = this.MinAltitude;
         float localMaxAltitude = this.MaxAltitude;

         // Each perimeter bit marks one hexagon edge whose neighbour is at least two levels lower.
         // OnRegenerate only sets bits 0 and 1, which are the first two edges walked here.
         if (this.PerimetreMask != 0) {
            // This mask is computed in the local (instance) patch space.
            // so we just need to consider the raw position of this new hexa:
            Hx.Geometry.Vector2 n0 = new Hx.Geometry.Vector2(+0.5f, -0.8660254f);
            Hx.Geometry.Vector2 n1 = new Hx.Geometry.Vector2(-n0.Y, +n0.X);
            // p1 starts at the hexagon corner at 30 degrees with radius 1. Each step rotates it by
            // 60 degrees, so p1 to p2 walks the hexagon edges in turn.
            Hx.Geometry.Vector2 p1 = new Hx.Geometry.Vector2(0.8660254f, +0.5f);
            float probeRadius = 0.3f;
            // n2 points at the middle of the current edge with length 0.3 and rotates with the
            // edges. It is the offset used for the altitude probe.
            Hx.Geometry.Vector2 n2 = new Hx.Geometry.Vector2(0.5f, 0.8660254f) * probeRadius;
            Hx.Geometry.Vector2 containerPosition = new Hx.Geometry.Vector2(instanceLocalPositionInWorldAlignedPatch.x, instanceLocalPositionInWorldAlignedPatch.z);
            for (int index = 0; index < 6; ++index) {
               // Add a new direction:
               Hx.Geometry.Vector2 p2 = new Hx.Geometry.Vector2(Hx.Geometry.Vector2.Dot(p1, n0), Hx.Geometry.Vector2.Dot(p1, n1));

               if ((0x01 << index & this.PerimetreMask) != 0) {
                  // Only instances within 0.347 of a flagged edge have their window narrowed; all
                  // others keep the hexa's window.
                  float distance = Hx.Geometry.MathHelper.DistancePointSegment(containerPosition, p1, p2);
                  float minDst = 0.347f;
                  if (distance < minDst) {
                     float topProbeAltitude = 0.0f;
                     int topProbeInfo = 0;
                     // The probe is taken 0.3 from the instance toward the flagged edge, with the
                     // height zeroed.
                     Vector3 newInstanceLocalPosition = new Vector3(absoluteWorldPosition.x + n2.X, 0.0f, absoluteWorldPosition.z + n2.Y);
                     bool topProbeSucceed = this.GlobalPositionningService.GetWorldInfoFromAbsoluteWorldPosition(newInstanceLocalPosition, this.PickMask, false, ref topProbeAltitude, ref topProbeInfo);
                     if (topProbeSucceed) {
                        // The window shrinks to within 0.01 of the probed altitude. Several
                        // flagged edges each narrow it further; a failed probe leaves it
                        // unchanged.
                        localMinAltitude = Math.Max(localMinAltitude, topProbeAltitude - 0.01f);
                        localMaxAltitude = Math.Min(localMaxAltitude, topProbeAltitude + 0.01f);
                     }
                  }
               }
               // n2 and p1 advance on every step, whether or not this edge was flagged, so they
               // stay aligned with the loop index.
               n2 = new Hx.Geometry.Vector2(Hx.Geometry.Vector2.Dot(n2, n0), Hx.Geometry.Vector2.Dot(n2, n1));
               p1 = p2;
            }
         }

         // Try to remove objects placed in front of mountains for example:
         if (this.RemoveFrontObject && instanceLocalPositionInWorldAlignedPatch.z < -Math.Abs(instanceLocalPositionInWorldAlignedPatch.x)) {
            // The front wedge is where z is below -|x|, a 90 degree sector toward negative z. For
            // example, (0.1, -0.3) gives -0.3 < -0.1, so the instance is rejected.
            resultAltitude = 0.0f;
            return false;
         }

         int info = 0;
         resultAltitude = 0.0f;
         // The final ground probe decides placement: it must succeed, share a bit with
         // IncludePickMask and land inside the window narrowed above.
         bool succeed = this.GlobalPositionningService.GetWorldInfoFromAbsoluteWorldPosition(new Vector3(absoluteWorldPosition.x, 0.0f, absoluteWorldPosition.z), this.PickMask, false, ref resultAltitude, ref info);
         if (!succeed) {
            return false;
         }

         if ((info & this.IncludePickMask) == 0) {
            return false;
         }

         // Both bounds are inclusive. With the default window, only the pick checks can reject an
         // instance here.
         if (resultAltitude < localMinAltitude) {
            return false;
         }

         if (resultAltitude > localMaxAltitude) {
            return false;
         }

         return true;
      }
   }

   /// <summary>
   /// Acceptance filter for road pieces. It never rejects by position and only asks for a ground
   /// altitude averaged or sampled over a small radius, so road pieces can span water or holes as
   /// the pick mask allows.
   /// </summary>
   private struct AcceptBridgeObjectHelper {
      public IGlobalPositionningService GlobalPositionningService;
      public float Radius;
      public int PickMask;

      /// <summary>
      /// The radius starts at zero and the pick mask at all bits. SpawnRoadIFN sets both before
      /// use.
      /// </summary>
      public AcceptBridgeObjectHelper(IGlobalPositionningService globalPositionningService) {
         this.GlobalPositionningService = globalPositionningService;
         this.Radius = 0.0f;
         this.PickMask = int.MaxValue;
      }

      /// <summary>
      /// Accepts whenever the radius probe at the instance's x and z succeeds; the probe's altitude
      /// becomes resultAltitude, which stays zero on failure.
      /// </summary>
      public bool AcceptObject(Matrix4x4 containerLocalToWorldMatrix, Vector3 translation, Vector3 absoluteWorldPosition, out float resultAltitude) {
         resultAltitude = 0.0f;
         bool succeed = this.GlobalPositionningService.GetAltitudeWithRadiusFromAbsoluteWorldPosition(new Vector3(absoluteWorldPosition.x, 0.0f, absoluteWorldPosition.z), this.PickMask, this.Radius, ref resultAltitude);
         if (!succeed) {
            return false;
         }
         return true;
      }
   }
}
