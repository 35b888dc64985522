/*
 * Spawns weather decorations and weather effects over one world patch. At initialization, the
 * patch's hexes are grouped into seven-hex clusters, each a center tile plus its six neighbours,
 * keeping only tiles that weather can affect. Each regeneration reads the encoded weather map for
 * those tiles. Weather icons are added to one shared instanced block, or spawned as GameObjects if
 * instancing is off. Effect GameObjects are added or removed so they match the current weather,
 * per tile or once per cluster depending on the weather type's radius. OverrideDirtyFlag asks for
 * a new regeneration whenever the weather renderer's modification date moves past the one recorded
 * at the last regeneration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using System.Diagnostics.CodeAnalysis;

public class WeatherPatchRenderer : DefaultBatchedPrimitivePatchRenderer
{
    /// <summary>
    /// One seven-hex cluster. It holds the tiles that weather can affect, their precomputed
    /// patch-local positions, and the effect objects currently spawned for each weather type.
    /// </summary>
    private class OneSevenHexaCenter
    {
        /// <summary>
        /// neighbourAndCenterInWater has at most seven entries, since CreateOneSevenHexaCenterIFN
        /// collects the center and six neighbours. Positions are worked out once here, so effects
        /// can be placed later without sampling altitude again.
        /// </summary>
        public OneSevenHexaCenter(WorldPosition worldPosition, WorldPosition[] neighbourAndCenterInWater, Vector3 patchAbsoluteWorldPosition2D, IGlobalPositionningService globalPositionningService, HxTechniqueGraphicData.AllWeatherGraphicData allWeatherGraphicData)
        {
            center = worldPosition;
            this.neighbourAndCenterInWater = neighbourAndCenterInWater;

            // Weather type 0 is counted too, so the per-type table can be indexed directly by
            // weather type.
            int weatherTypeCount = allWeatherGraphicData.MaxWeatherType + 1;
            fxGameObjectsIndexPerWeatherTypeIndex = new int[weatherTypeCount * 2];
            int isCenterForAtLeastWeatherIndex = 0;
            for (int weatherTypeIndex = 0; weatherTypeIndex < weatherTypeCount; ++weatherTypeIndex)
            {
                int weatheRadius = allWeatherGraphicData.WeatherFxRadius(weatherTypeIndex);
                Diagnostics.Assert(weatherTypeIndex == 0 || (weatheRadius > 0 && weatheRadius <= 2));
                // Each weather type has two entries: the first slot it owns in fxGameObjects, then
                // its radius. Radius 1 owns one slot per cluster tile, and any other radius owns a
                // single slot. For example, with seven tiles and radii 0, 1, 2 for types 0, 1, 2,
                // the starts are 0, 1 and 8, and fxGameObjects gets length 9.
                fxGameObjectsIndexPerWeatherTypeIndex[weatherTypeIndex * 2] = isCenterForAtLeastWeatherIndex;
                fxGameObjectsIndexPerWeatherTypeIndex[weatherTypeIndex * 2 + 1] = weatheRadius;
                isCenterForAtLeastWeatherIndex += (weatheRadius == 1) ? this.neighbourAndCenterInWater.Length : 1;
            }
            fxGameObjects = new GameObject[isCenterForAtLeastWeatherIndex];

            // x and z are made relative to the patch, while y is the absolute terrain altitude at
            // that hex.
            Vector3 globalPosition = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column);
            Vector3 localPosition = globalPosition - patchAbsoluteWorldPosition2D;
            float localAltitude = globalPositionningService.GetAltitudeFromAbsoluteWorldPosition(globalPosition);
            Vector3 centerPosition = new Vector3(localPosition.x, localAltitude, localPosition.z);
            centerLocalPos = centerPosition;

            neighbourAndCenterInWaterPosition = new Vector3[this.neighbourAndCenterInWater.Length];
            for (int index = 0; index < this.neighbourAndCenterInWater.Length; ++index)
            {
                WorldPosition otherWorldPosition = this.neighbourAndCenterInWater[index];
                Vector3 otherGlobalPosition = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(otherWorldPosition.Row, otherWorldPosition.Column);
                Vector3 otherLocalPosition = otherGlobalPosition - patchAbsoluteWorldPosition2D;
                float otherLocalAltitude = globalPositionningService.GetAltitudeFromAbsoluteWorldPosition(otherGlobalPosition);
                Vector3 otherPosition = new Vector3(otherLocalPosition.x, otherLocalAltitude, otherLocalPosition.z);
                neighbourAndCenterInWaterPosition[index] = otherPosition;
            }
        }

        /// <summary>
        /// Returns null when neither the center nor any neighbour can be affected by weather.
        /// Otherwise the list starts with the center, if it qualifies, followed by the qualifying
        /// neighbours in direction order 0 to 5.
        /// </summary>
        public static OneSevenHexaCenter CreateOneSevenHexaCenterIFN(WorldPosition worldPosition, IWorldPositionningService worldPositioningService, IWeatherService weatherService, World world, Vector3 patchAbsoluteWorldPosition2D, IGlobalPositionningService globalPositionningService, HxTechniqueGraphicData.AllWeatherGraphicData allWeatherGraphicData)
        {
            // One static list is reused across calls. ToArray hands each cluster its own array, so
            // clearing the list here does not touch earlier clusters.
            if (worldPositionList == null)
            {
                worldPositionList = new List<WorldPosition>();
            }
            else
            {
                worldPositionList.Clear();
            }

            if (weatherService.GetMayAffectedByWeather(worldPosition))
            {
                worldPositionList.Add(worldPosition);
            }

            for (int directionIndex = 0; directionIndex < 6; ++directionIndex)
            {
                WorldPosition neighbourTile = worldPositioningService.GetNeighbourTile(worldPosition, (WorldOrientation)directionIndex, 1);
                // Neighbours outside the map come back as WorldPosition.Invalid and are skipped.
                if (neighbourTile != WorldPosition.Invalid && weatherService.GetMayAffectedByWeather(neighbourTile))
                {
                    worldPositionList.Add(neighbourTile);
                }
            }

            if (worldPositionList.Count > 0)
            {
                return new OneSevenHexaCenter(worldPosition, worldPositionList.ToArray(), patchAbsoluteWorldPosition2D, globalPositionningService, allWeatherGraphicData);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Drops the per-cluster arrays so the cluster no longer holds its positions or effect
        /// objects.
        /// </summary>
        public void Unload()
        {
            neighbourAndCenterInWater = null;
            neighbourAndCenterInWaterPosition = null;
            fxGameObjectsIndexPerWeatherTypeIndex = null;
            fxGameObjects = null;
        }

        /// <summary>
        /// Makes the cluster match the current weather map. The first loop reads up to two weather
        /// types per tile and spawns decorations for the non-zero ones. The second loop adds or
        /// removes effect objects for each type. weatherMapEncoded must hold one Color32 per hex.
        /// </summary>
        public void CheckWeatherAndSpawnFxIFN(Color32[] weatherMapEncoded, bool weatherUseR, bool weatherUseG, int weatherMapEncodedWidth, int weatherMapEncodedHeight, HxTechniqueGraphicData graphicData, PrimitiveLayerMask primitiveLayerMask, ref InstanciedMeshBlock instanciedMeshBlock, WeatherPatchRenderer patchRenderer, IGlobalPositionningService globalPositionningService)
        {
            Diagnostics.Assert(weatherUseR || weatherUseG);
            int presenceWeatherMask = 0;
            InstanciedMeshHolders instanciedMeshHolders = graphicData.InstanciedMeshHolders;
            HxTechniqueGraphicData.AllWeatherGraphicData allWeatherGraphicData = graphicData.AllWeatherGraphicDatas;
            int countNeighbor = neighbourAndCenterInWater.Length;
            // Unlike the constructor, this is the highest type index, not the count, which is why
            // the later loop runs up to it inclusive.
            int weatherTypeCount = allWeatherGraphicData.MaxWeatherType;
            // Weather types are used as bit positions in a 32-bit mask, so they must stay below
            // 32.
            Diagnostics.Assert(weatherTypeCount < 32);
            for (int iNCiw = 0; iNCiw < countNeighbor; ++iNCiw)
            {
                WorldPosition worldPosition = neighbourAndCenterInWater[iNCiw];
                int weatherPixelIndex = WeatherRenderer.GetPixelIndex(worldPosition.Column, worldPosition.Row, weatherMapEncodedWidth, weatherMapEncodedWidth);
                Color32 weatherTypes = weatherMapEncoded[weatherPixelIndex];
                // With only R in use, R is the single weather type. With only G in use, G is. With
                // both, R is the first type and G the second.
                byte weatherType0 = (weatherUseR ? weatherTypes.r : weatherTypes.g);
                byte weatherType1 = (weatherUseG && weatherUseR ? weatherTypes.g : (byte)0);
                // Equal types are reduced to a single one, so the same weather is not spawned
                // twice on one tile. For example, r = 3 and g = 3 gives types 3 and 0.
                if (weatherType1 == weatherType0)
                {
                    weatherType1 = 0;
                }
                Diagnostics.Assert(weatherType0 <= weatherTypeCount);
                Diagnostics.Assert(weatherType1 <= weatherTypeCount);
                // Records every type present anywhere in the cluster for the single-slot effects
                // below. Bit 0 is also set, but it is never read, because the loop below starts at
                // type 1.
                presenceWeatherMask |= (1 << weatherType0);
                presenceWeatherMask |= (1 << weatherType1);

                // These static caches hold seven entries, matching the largest cluster. They are
                // filled here and read by the second loop of this same call, so the two loops must
                // stay in this order.
                weatherTypeCache0[iNCiw] = weatherType0;
                weatherTypeCache1[iNCiw] = weatherType1;
                if (weatherType0 != 0)
                {
                    this.SpawnContent(weatherType0, worldPosition.Row, worldPosition.Column, allWeatherGraphicData, primitiveLayerMask, ref instanciedMeshBlock, patchRenderer, instanciedMeshHolders, globalPositionningService);
                }
                if (weatherType1 != 0)
                {
                    this.SpawnContent(weatherType1, worldPosition.Row, worldPosition.Column, allWeatherGraphicData, primitiveLayerMask, ref instanciedMeshBlock, patchRenderer, instanciedMeshHolders, globalPositionningService);
                }
            }

            // Type 0 means no weather, so it never gets an effect.
            for (int weatherIndexCopy = 1; weatherIndexCopy <= weatherTypeCount; ++weatherIndexCopy)
            {
                // Despite their names, the first value is this type's starting slot in
                // fxGameObjects and the second is its radius, as laid out in the constructor.
                int instanciedFxGameObjectsCount = fxGameObjectsIndexPerWeatherTypeIndex[weatherIndexCopy * 2];
                int isCenterForAtLeastWeatherIndex = fxGameObjectsIndexPerWeatherTypeIndex[weatherIndexCopy * 2 + 1];
                // Radius 1 uses one effect per tile, each placed on its own tile.
                if (isCenterForAtLeastWeatherIndex == 1)
                {
                    for (int iNCiw = 0; iNCiw < countNeighbor; ++iNCiw)
                    {
                        int instanciedFxIndex = instanciedFxGameObjectsCount + iNCiw;
                        bool isInstanciedFxPresent = fxGameObjects[instanciedFxIndex] != null;
                        bool isPresentInWeather = weatherTypeCache0[iNCiw] == weatherIndexCopy || weatherTypeCache1[iNCiw] == weatherIndexCopy;
                        // Only a change of state does any work, so an effect that is already
                        // spawned stays as it is while its weather lasts.
                        if (isInstanciedFxPresent != isPresentInWeather)
                        {
                            if (isPresentInWeather)
                            {
                                GameObject fxGameObject = allWeatherGraphicData.GetOrCreateFx(weatherIndexCopy);
                                if (fxGameObject != null)
                                {
                                    WorldPosition worldPosition = neighbourAndCenterInWater[iNCiw];
                                    fxGameObject.transform.parent = patchRenderer.WorldPatch.RootedTransform;
                                    fxGameObject.transform.localPosition = neighbourAndCenterInWaterPosition[iNCiw];
                                    patchRenderer.AddGameObject(worldPosition.Row, worldPosition.Column, fxGameObject, false, PrimitiveLayerMask.WeatherFx);
                                }
                                // If GetOrCreateFx returns null, the slot stays empty and the next
                                // regeneration tries again.
                                fxGameObjects[instanciedFxIndex] = fxGameObject;
                            }
                            else
                            {
                                GameObject fxGameObject = fxGameObjects[instanciedFxIndex];
                                patchRenderer.RemoveGameObject(fxGameObject, false);
                                // Once detached from the patch, the object goes back to the
                                // weather graphic data it came from.
                                allWeatherGraphicData.ReleaseOrKeepFx(fxGameObject, weatherIndexCopy);
                                fxGameObjects[instanciedFxIndex] = null;
                            }
                        }
                    }
                }
                else
                {
                    // Any other radius means one effect at the cluster center, present while any
                    // tile of the cluster has that weather.
                    Diagnostics.Assert(isCenterForAtLeastWeatherIndex == 2);
                    bool isInstanciedFxPresent = fxGameObjects[instanciedFxGameObjectsCount] != null;
                    bool isPresentInWeather = (presenceWeatherMask & (1 << weatherIndexCopy)) != 0;
                    if (isInstanciedFxPresent != isPresentInWeather)
                    {
                        if (isPresentInWeather)
                        {
                            GameObject fxGameObject = allWeatherGraphicData.GetOrCreateFx(weatherIndexCopy);
                            if (fxGameObject != null)
                            {
                                fxGameObject.transform.parent = patchRenderer.WorldPatch.RootedTransform;
                                fxGameObject.transform.localPosition = centerLocalPos;
                                patchRenderer.AddGameObject(center.Row, center.Column, fxGameObject, false, PrimitiveLayerMask.WeatherFx);
                            }
                            fxGameObjects[instanciedFxGameObjectsCount] = fxGameObject;
                        }
                        else
                        {
                            GameObject fxGameObject = fxGameObjects[instanciedFxGameObjectsCount];
                            patchRenderer.RemoveGameObject(fxGameObject, false);
                            allWeatherGraphicData.ReleaseOrKeepFx(fxGameObject, weatherIndexCopy);
                            fxGameObjects[instanciedFxGameObjectsCount] = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one tile's decoration for one weather type. Instanced icons go into the shared
        /// block, or a GameObject is spawned when instancing is off. An empty prefab variant adds
        /// nothing.
        /// </summary>
        private void SpawnContent(
            int weatherIndex,
            int worldRow,
            int worldColumn,
            HxTechniqueGraphicData.AllWeatherGraphicData graphicData,
            PrimitiveLayerMask primitiveLayerMask,
            ref InstanciedMeshBlock instanciedMeshBlock,
            WeatherPatchRenderer patchRenderer,
            InstanciedMeshHolders instanciedMeshHolders,
            IGlobalPositionningService globalPositionningService)
        {
            Diagnostics.Assert(graphicData != null);

            // The variant comes from a value derived from the tile's column and row, so a given
            // tile picks the same decoration on every regeneration.
            int randomValue = GetRandomValueFromWorldPos(worldColumn, worldRow);
            DecorationPrefabData decorationPrefabData = graphicData.GetWeatherDecorationPrefabData(weatherIndex, randomValue);
            if (!decorationPrefabData.NotEmpty)
            {
                return;
            }

            Vector3 absoluteWorldPosition2D = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(worldRow, worldColumn);
            Vector3 localnWorldPosition = absoluteWorldPosition2D - patchRenderer.WorldPatch.AbsoluteWorldPosition2D;

            // Handle decoration prefabs.
            if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
            {
                // The placement matrix is built from the same random value and the patch-local
                // tile position.
                Matrix4x4 transposeMatrix = patchRenderer.GetGlobalTransformMatrix(randomValue, decorationPrefabData, Matrix4x4.identity, localnWorldPosition, 0f);

                // The block is created on the first call that reaches here, even if this prefab
                // has no icons. OnRegenerate releases it afterwards if nothing was added.
                if (instanciedMeshBlock == null)
                {
                    instanciedMeshBlock = instanciedMeshHolders.GetOrCreateInstanciedMeshBlock(/*visibility index*/0, (ulong)primitiveLayerMask, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
                }

                if (decorationPrefabData.InstancingIconInfos != null && decorationPrefabData.InstancingIconInfos.Length > 0)
                {
                    Diagnostics.Assert(instanciedMeshBlock != null);
                    Vector2 globalDir2D = Vector2.right;
                    for (int index = 0; index < decorationPrefabData.InstancingIconInfos.Length; ++index)
                    {
                        DecorationPrefabData.InstancingIconInfo instancingIconInfo = decorationPrefabData.InstancingIconInfos[index];
                        Vector3 globalPosition = transposeMatrix.MultiplyPoint(instancingIconInfo.Position);
                        // Here the height is replaced by the terrain altitude rather than added to
                        // it, so an icon's own vertical offset is dropped.
                        globalPosition.y = globalPositionningService.GetAltitudeFromAbsoluteWorldPosition(new Vector3(globalPosition.x, 0f, globalPosition.z));
                        InstanciedMeshHelpers.AddIconInstance(instanciedMeshHolders, instanciedMeshBlock, globalPosition, globalDir2D, instancingIconInfo.TexCoord, instancingIconInfo.WorldScale, instancingIconInfo.TextureScale, instancingIconInfo.MeshIndex, 0, 0);
                    }
                }
            }
            else
            {
                // Create fx for prefab data.
                if (decorationPrefabData.NotEmpty)
                {
                    // The GameObject is attached at ground level, with a height of zero relative
                    // to the patch.
                    float ralativeAlti = 0f;
                    Vector3 globalPosition = new Vector3(localnWorldPosition.x, ralativeAlti, localnWorldPosition.z);
                    GameObject go = UnityEngine.Object.Instantiate(decorationPrefabData.GameObject);
                    go.transform.localRotation = Quaternion.identity;
                    patchRenderer.AttachGameObjectAt(worldRow, worldColumn, go, globalPosition, primitiveLayerMask, false);
                }
            }
        }

        private WorldPosition[] neighbourAndCenterInWater;
        private Vector3[] neighbourAndCenterInWaterPosition;
        private WorldPosition center;
        private Vector3 centerLocalPos;
        /// <summary>
        /// Two entries per weather type: the first slot index in fxGameObjects, then the radius.
        /// </summary>
        private int[] fxGameObjectsIndexPerWeatherTypeIndex;
        private GameObject[] fxGameObjects;
        /// <summary>
        /// Shared by every cluster and only used as scratch space while CreateOneSevenHexaCenterIFN
        /// runs.
        /// </summary>
        private static List<WorldPosition> worldPositionList = null;

        /// <summary>
        /// Shared by all clusters and only valid during a single CheckWeatherAndSpawnFxIFN call.
        /// </summary>
        private static byte[] weatherTypeCache0 = new byte[7];
        private static byte[] weatherTypeCache1 = new byte[7];
    }

    private OneSevenHexaCenter[] oneSevenHexaCenters;
    private bool disabled;
    /// <summary>
    /// The weather renderer's OverallModificationDate at the last regeneration, compared in
    /// OverrideDirtyFlag.
    /// </summary>
    private int lastRegenerateTurn;
    private IWeatherRendererService weatherRendererService;

    public WeatherPatchRenderer()
        : base(206158430208UL)
    {
        this.combinedMeshPrimitiveLayerMask = PrimitiveLayerMask.WeatherIcons;
    }

    /// <summary>
    /// Builds the clusters for this patch. The renderer is disabled if there is no weather graphic
    /// data or if no cluster contains a tile that weather can affect.
    /// </summary>
    public override void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        base.Initialize(parent, technique);

        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;

        HxTechniqueGraphicData.AllWeatherGraphicData allWeatherGraphicData = defaultWorldViewTechnique.HxTechniqueGraphicData.AllWeatherGraphicDatas;
        if (allWeatherGraphicData == null)
        {
            this.disabled = true;
            return;
        }

        IGameService gameService = Services.GetService<IGameService>();
        IWeatherService weatherService = gameService.Game.Services.GetService<IWeatherService>();
        IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(worldPositionningService != null);
        IGlobalPositionningService globalPositionningService = this.WorldViewTechnique.GetService<IGlobalPositionningService>();
        Diagnostics.Assert(globalPositionningService != null);

        // The loops below treat these values as the lowest row and column of the patch and count
        // upwards from them.
        int columnLower = this.WorldPatch.UpperHexaColumn;
        int rowLower = this.WorldPatch.UpperHexaRow;

        this.weatherRendererService = this.WorldViewTechnique.GetService<IWeatherRendererService>();
        Diagnostics.Assert(this.weatherRendererService != null);

        int rowUpper = rowLower + this.WorldPatch.RowHexaCount;
        int columnUpper = columnLower + this.WorldPatch.ColumnHexaCount;
        Vector3 patchAbsoluteWorldPosition2D = this.WorldPatch.AbsoluteWorldPosition2D;
        List<OneSevenHexaCenter> oneSevenHexaCenterList = new List<OneSevenHexaCenter>();
        for (int rowIndex = rowLower; rowIndex < rowUpper; ++rowIndex)
        {
            // Cluster centers repeat every 7 columns along a row, starting at a per-row column, so
            // the starting column shifts from one row to the next.
            int firstCenter = GetLowestColumnSevenHexaCenterInPatch(rowIndex, columnLower);
            Diagnostics.Assert(firstCenter >= columnLower);
            for (int columnIndex = firstCenter; columnIndex < columnUpper; columnIndex += 7)
            {
                WorldPosition worldPosition = new WorldPosition(rowIndex, columnIndex);
                OneSevenHexaCenter oneSevenHexaCenterIFN = OneSevenHexaCenter.CreateOneSevenHexaCenterIFN(worldPosition, worldPositionningService, weatherService, this.WorldViewTechnique.WorldController.World, patchAbsoluteWorldPosition2D, globalPositionningService, allWeatherGraphicData);
                if (oneSevenHexaCenterIFN != null)
                {
                    oneSevenHexaCenterList.Add(oneSevenHexaCenterIFN);
                }
            }
        }

        if (oneSevenHexaCenterList.Count > 0)
        {
            this.oneSevenHexaCenters = oneSevenHexaCenterList.ToArray();
        }
        else
        {
            this.disabled = true;
        }
    }

    /// <summary>
    /// Each cluster is unloaded and cleared before the base renderer unloads.
    /// </summary>
    public override void Unload()
    {
        this.weatherRendererService = null;
        if (this.oneSevenHexaCenters != null)
        {
            for (int oneSevenIndex = this.oneSevenHexaCenters.Length, index = 0; index < oneSevenIndex; ++index)
            {
                this.oneSevenHexaCenters[index].Unload();
                this.oneSevenHexaCenters[index] = null;
            }
            this.oneSevenHexaCenters = null;
        }
        base.Unload();
    }

    /// <summary>
    /// Dirty when an explored patch with clusters has seen a weather change since the last
    /// regeneration, when exploration changed, or when the base renderer asks.
    /// </summary>
    public override bool OverrideDirtyFlag(bool parPatchExplored, bool patchExplorationChanged, bool patchVisibilityChanged, bool patchTerrainTypeChanged)
    {
        bool valueToReturn = false;
        if (!this.disabled)
        {
            valueToReturn |= parPatchExplored && this.oneSevenHexaCenters != null && this.lastRegenerateTurn != this.weatherRendererService.OverallModificationDate;
            valueToReturn |= patchExplorationChanged;
        }
        valueToReturn |= base.OverrideDirtyFlag(parPatchExplored, patchExplorationChanged, patchVisibilityChanged, patchTerrainTypeChanged);
        return valueToReturn;
    }

    /// <summary>
    /// One icon block is shared by all clusters in the patch. After the loop it is released if it
    /// stayed empty, or closed, sorted and handed to the base renderer. The routine runs in a
    /// single step, then yields once.
    /// </summary>
    protected override IEnumerator OnRegenerate()
    {
        int hexaCenterCount = (this.oneSevenHexaCenters == null ? 0 : this.oneSevenHexaCenters.Length);
        if (!this.disabled && hexaCenterCount > 0)
        {
            InstanciedMeshBlock instanciedMeshBlockIcon = null;
            DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
            Color32[] weatherMapEncoded = this.weatherRendererService.ColorBuffer;
            // A weight above 0.5 in x or y marks the R or G channel as carrying weather.
            Vector2 weatherColorWeight = this.weatherRendererService.ColorWeight;
            int width = this.weatherRendererService.Width;
            int height = this.weatherRendererService.Height;
            for (int i = 0; i < hexaCenterCount; ++i)
            {
                this.oneSevenHexaCenters[i].CheckWeatherAndSpawnFxIFN(weatherMapEncoded, weatherColorWeight.x > 0.5f, weatherColorWeight.y > 0.5f, width, height, defaultWorldViewTechnique.HxTechniqueGraphicData, PrimitiveLayerMask.WeatherIcons, ref instanciedMeshBlockIcon, this, this.GlobalPositionningService);
            }
            // Recording the date here stops OverrideDirtyFlag from flagging the patch again until
            // the weather changes.
            lastRegenerateTurn = this.weatherRendererService.OverallModificationDate;
            if (instanciedMeshBlockIcon != null)
            {
                if (instanciedMeshBlockIcon.Empty)
                {
                    defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(instanciedMeshBlockIcon);
                }
                else
                {
                    instanciedMeshBlockIcon.CloseAndSort();
                    base.AddInstanciedMeshBlock(instanciedMeshBlockIcon, true);
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Returns the column of the first cluster center in a row, before wrapping into a patch. Rows
    /// 0 to 4 give 0, 2, 5, 0 and 3.
    /// </summary>
    private static int GetLowestColumnSevenHexaCenter(int rowIndex)
    {
        int columnIndex = 2 * rowIndex + rowIndex / 2;
        columnIndex = (columnIndex % 7);
        return columnIndex;
    }

    /// <summary>
    /// Returns the smallest column that is at least lowestColumn and lies on this row's 7-column
    /// center pattern. For example, row 1 has base 2, and with lowestColumn 10 the result is 16.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1407:ArithmeticExpressionsMustDeclarePrecedence", Justification = "Trop de math ici.")]
    private static int GetLowestColumnSevenHexaCenterInPatch(int rowIndex, int lowestColumn)
    {
        int localLowestColumn = GetLowestColumnSevenHexaCenter(rowIndex);
        int toRightColumn = lowestColumn - localLowestColumn;
        int equalOrBiggestColumnIndex = 0;

        // The base is on the left of lowestColumn. It is stepped up by whole multiples of 7, then
        // by one more step if that still falls short. With base 2 and lowestColumn 10, 2 + 7 = 9
        // is below 10, so the result is 16.
        if (toRightColumn > 0)
        {
            equalOrBiggestColumnIndex = localLowestColumn + ((toRightColumn / 7) * 7);
            Diagnostics.Assert(equalOrBiggestColumnIndex <= lowestColumn);
            if (equalOrBiggestColumnIndex < lowestColumn)
            {
                equalOrBiggestColumnIndex += 7;
            }
        }
        else
        {
            // The base is at or right of lowestColumn. Pulling it down by 7 is only done if the
            // result still stays at or above lowestColumn. For example, base 5 with lowestColumn 0
            // stays 5.
            equalOrBiggestColumnIndex = localLowestColumn - ((toRightColumn / 7) * 7);
            Diagnostics.Assert(equalOrBiggestColumnIndex >= lowestColumn);
            if (equalOrBiggestColumnIndex - 7 >= lowestColumn)
            {
                equalOrBiggestColumnIndex -= 7;
            }
        }
        Diagnostics.Assert(equalOrBiggestColumnIndex >= 0);
        return equalOrBiggestColumnIndex;
    }
}
